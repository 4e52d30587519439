using Newtonsoft.Json.Linq;
using TalviBex.Server;

namespace TalviBex.Tests;

public class PaymentTests
{
    /// <summary>
    /// Casey starts a new record for Pat Payer and reaches the donation question. The script keeps its
    /// contact info and donation questions only, uses the given payment processor, and takes the given products.
    /// A locale (such as de_DE.UTF-8, whose decimal separator is a comma) sets the phone's language and region.
    /// </summary>
    private static Phone AtDonation(int processor = 7, string locale = null, params JObject[] products)
    {
        var system = Environment.GetEnvironmentVariable("LC_ALL");
        Environment.SetEnvironmentVariable("LC_ALL", locale ?? system);
        var phone = new Phone();
        Environment.SetEnvironmentVariable("LC_ALL", system);
        lock (phone.State)
        {
            var script = phone.State.Petitions[12];
            script["PaymentProcessorId"] = processor;
            foreach (var product in products) ((JArray)script["Products"]).Add(product);
            script["Questions"] = new JArray(script["Questions"].Where(q => (int)q["Id"] <= 113 || (string)q["Type"] == "Donation"));
        }
        phone.LogIn();
        phone.Do("tap NEW RECORD", "type FirstName_Entry Pat", "type LastName_Entry Payer", "type Address_Entry 12 Elm St");
        Assert.Contains("label: Would you like to chip in to the campaign?", phone.Do("tap NEXT"));
        return phone;
    }

    private static Submission Sent(Phone phone)
    {
        lock (phone.State) return phone.State.Answers.Single();
    }

    private static List<Sale> Sales(Phone phone)
    {
        lock (phone.State) return phone.State.Sales.ToList();
    }

    /// <summary>Stripe (9) takes no e-checks. Monthly gifts have no other amount, and cash takes one-time gifts only.</summary>
    [Fact]
    public void DonationChecksItsChoicesAndCashSubmitsWithoutASale()
    {
        using var phone = AtDonation(9);
        Assert.Contains("[toast] Please select a donation amount", phone.Do("tap NEXT"));
        phone.Do("tap $ 10");
        Assert.Contains("[toast] Please select a payment type", phone.Do("tap NEXT"));
        Assert.Contains("[toast] Payment processor doesn't support ACH.", phone.Do("tap E-Check", "tap NEXT"));
        Assert.DoesNotContain("Other Amount", phone.Do("tap MONTHLY"));
        Assert.Contains("item TileGroup: * ONE-TIME", phone.Do("tap Cash"));
        phone.Do("type Other Amount 12,x");
        Assert.Contains("[toast] Other Amount is incorrectly formatted", phone.Do("tap NEXT"));

        phone.Do("tap $ 25");
        Assert.Contains("label: Summary", phone.Do("tap NEXT"));
        phone.Do("tap NEXT");
        Assert.Contains("page HomePage", phone.Do("tap SUBMIT"));
        var cart = Sent(phone).Body["Cart"];
        Assert.Equal((true, "DON25", "ONE-TIME"), ((bool)cart["Cash"], (string)cart["Items"][0]["SKU"], (string)cart["Recurring"]));
        Assert.Empty(Sales(phone));
    }

    /// <summary>A declined card shows the error and goes back to the question; once the test's own call makes
    /// billing approve, the card resumes the survey. An amount typed before the frequency is changed goes with
    /// that frequency's other amount. The phone is set to German: the amount is typed with a comma and goes to
    /// the page with a period.</summary>
    [Fact]
    public void CardPageOpensAtTheBuiltUrlDeclinesThenApprovesAndTheSaleGoesWithTheAnswers()
    {
        using var phone = AtDonation(7, "de_DE.UTF-8", new JObject { ["Id"] = 7, ["SKU"] = "MONOTHER", ["Name"] = "Other monthly", ["Cost"] = null, ["Recurring"] = "MONTHLY" });
        var screen = phone.Do("tap Credit Card", "type Other Amount 12,50", "tap MONTHLY", "tap ONE-TIME", "tap NEXT");
        Assert.Contains("page CreditCardPaymentPage", screen);
        Assert.Matches(@"web: http://127\.0\.0\.1:\d+/PaymentRequestAnon\.aspx\?scriptId=12&localToken=[0-9a-f-]{36}&amount=12\.50&.*recurringPattern=ONE-TIME&Address1=12\+Elm\+St.*&PaymentProcessorTypeId=7&name=Pat\+Payer&UserName=casey", screen);
        Assert.Contains("entry cardholderName [Name on card]: Pat Payer", screen);
        Assert.DoesNotContain("button: NEXT", screen);

        phone.Do("type cardNumber 4111 1111 1111 1111", "type expiry 12/29", "type cvv 123");
        screen = phone.Do("tap Pay");
        Assert.Contains("[toast] Payment error", screen);
        Assert.Contains("label: Card declined", screen);
        Assert.Contains("page CreditCardPaymentPage", screen);
        lock (phone.State) Assert.False(phone.State.HostedPayments.Single().Approved);
        Assert.Contains("label: Would you like to chip in to the campaign?", phone.Do("tap BACK"));

        using (var http = new HttpClient())
            http.PostAsync(phone.Server.Urls.First() + "/test/billing/approve", null).Result.EnsureSuccessStatusCode();
        phone.Do("tap MONTHLY", "tap $ 20", "tap NEXT");
        phone.Do("type cardNumber 4111 1111 1111 1111", "type expiry 12/29", "type cvv 123");
        screen = phone.Do("tap Pay");
        Assert.Contains("page QuestionsPage", screen);
        Assert.Contains("label: Summary", screen);

        phone.Do("tap NEXT");
        Assert.Contains("page HomePage", phone.Do("tap SUBMIT"));
        var sale = Sales(phone).Single();
        Assert.Equal((1, "20", "MONTHLY", 1, true), (sale.Status, sale.Amount, sale.RecurringPattern, sale.PaymentMethodType, sale.IsHostedFormPayment));
        var sent = Sent(phone);
        Assert.Equal(sale.MobileSurveyId, sent.MobileSurveyId);
        Assert.Equal(sale.LocalToken, (string)sent.Body["Cart"]["MobileId"]);
        Assert.Equal("APPROVED", (string)sent.Body["PaymentResponse"]);
    }

    /// <summary>Vantiv (2) takes e-checks, and cards only through a backup processor, which this script lacks.
    /// The phone is set to German: the amount is typed with a comma and the sale gets it with a period.</summary>
    [Fact]
    public void ECheckNeedsNineDigitRoutingAndADeclinedSaleCanBeSubmittedAnyway()
    {
        using var phone = AtDonation(2, "de_DE.UTF-8");
        Assert.Contains("[toast] Please enable backup payment processing.", phone.Do("tap Credit Card", "type Other Amount 10,50", "tap NEXT"));
        Assert.Contains("page ACHPaymentPage", phone.Do("tap E-Check", "tap NEXT"));
        phone.Do("type Routing number 12345678", "type Account number 123");
        Assert.Contains("[toast] Please enter a valid 9-digit routing number.", phone.Do("tap NEXT"));
        phone.Do("type Routing number 123456789");
        Assert.Contains("[toast] Please enter a valid Account number", phone.Do("tap NEXT"));
        phone.Do("type Account number 000123456");

        Assert.Contains("page SubmitPage", phone.Do("tap NEXT"));
        Assert.Contains("[alert] Payment Failed: Declined by the billing service [Submit Anyway | Cancel]", phone.Do("tap SUBMIT"));
        var sale = Sales(phone).Single();
        Assert.Equal((2, "10.5", 2, "123456789", "000123456"), (sale.Status, sale.Amount, sale.PaymentMethodType, (string)sale.Body["AccountInfo"]["RoutingNumber"], (string)sale.Body["AccountInfo"]["AccountNumber"]));
        lock (phone.State) Assert.Empty(phone.State.Answers);

        Assert.Contains("page HomePage", phone.Do("answer Submit Anyway"));
        var sent = Sent(phone);
        Assert.Equal("DECLINED", (string)sent.Body["PaymentResponse"]);
        Assert.Equal((true, "123456789"), ((bool)sent.Body["Cart"]["ACH"], (string)sent.Body["Cart"]["ABARouting"]));
    }
}
