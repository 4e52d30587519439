/*
 * Drives the donation step: the user picks a frequency, an amount tile or an other amount, and a
 * payment type; the choice is then saved as a cart and the matching payment page is opened.
 * Picking a frequency reloads the amount tiles from GlobalPetition, splits off a product with no
 * cost as the other-amount option, and resizes the tile list. Picking cash forces the one-time
 * frequency, which reloads the tiles again. ValidateDonationInfo checks the picks in order, writes
 * the cart through SaveProductToCart, then hands off to GoToPaymentPage, whose true, false or null
 * result tells whether a page was pushed, cash was chosen, or nothing happened.
 */
using TalviBex.Model;
using TalviBex.View;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using Constants = TalviBex.Model.Constants;
using static TalviBex.Model.Constants.PaymentProcessors;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class DonationViewModel : QuestionsViewModel
{
    private Question donationQuestion;
    private string _questionText;
    private List<string> _recurringTypes;
    private string otherAmountText;
    private string otherText;
    private bool isOtherAmountVisible;
    /// <summary>
    /// Height of the tile list as text, in steps of 100 per row of tiles.
    /// </summary>
    private string _productsListHeight = "100";
    private string _selectedRecurringType = "";
    private List<Product> _products;
    private List<PaymentType> _paymentTypes = new List<PaymentType>();
    private Product? _selectedProduct;
    private PaymentType? _selectedPaymentType;
    private int _productsPerRow = 2;
    private Color _borderColor = Colors.Green;

    /// <summary>
    /// The selected frequency's product with no cost, if there is one; a typed other amount is
    /// added to the cart against it.
    /// </summary>
    public Product? EmptyAmountProduct { get; private set; }

    public string QuestionText
    {
        get => _questionText;
        set => SetProperty(ref _questionText, value);
    }

    public List<string> RecurringTypes
    {
        get => _recurringTypes;
        set => SetProperty(ref _recurringTypes, value);
    }

    public string ProductsListHeight
    {
        get => _productsListHeight;
        set => SetProperty(ref _productsListHeight, value);
    }

    public string OtherAmountText
    {
        get => otherAmountText;
        set => SetProperty(ref otherAmountText, value);
    }

    public string OtherText
    {
        get => otherText;
        set => SetProperty(ref otherText, value);
    }

    public bool IsOtherAmountVisible
    {
        get => isOtherAmountVisible;
        set => SetProperty(ref isOtherAmountVisible, value);
    }

    public List<Product> Products
    {
        get => _products;
        set => SetProperty(ref _products, value);
    }

    public Product? SelectedProduct
    {
        get => _selectedProduct;
        set => SetProperty(ref _selectedProduct, value);
    }

    public string SelectedRecurringType
    {
        get => _selectedRecurringType;
        set
        {
            // Every assignment, even of the same value, reloads the tiles and clears the selected
            // tile.
            SetProperty(ref _selectedRecurringType, value);
            SetProductsForSelectedRecurringType(value);
        }
    }

    public List<PaymentType> PaymentTypes
    {
        get => _paymentTypes;
        set
        {
            SetProperty(ref _paymentTypes, value);
            // This checks the payment type already selected, so replacing the list while cash is
            // selected puts the frequency back to one-time.
            if (SelectedPaymentType?.Text == "Cash")
            {
                SelectedRecurringType = Constants.Recurring.OneTime;
            }
        }
    }

    public PaymentType? SelectedPaymentType
    {
        get => _selectedPaymentType;
        set
        {
            SetProperty(ref _selectedPaymentType, value);
            // Choosing cash forces the one-time frequency.
            if (value?.Text == "Cash" && SelectedRecurringType != Constants.Recurring.OneTime)
            {
                SelectedRecurringType = Constants.Recurring.OneTime;
            }
        }
    }

    public int ProductsPerRow
    {
        get => _productsPerRow;
        set => SetProperty(ref _productsPerRow, value);
    }

    public System.Windows.Input.ICommand BackButtonCommand { get; }
    public System.Windows.Input.ICommand NextButtonCommand { get; }

    public Color BorderColor
    {
        get => _borderColor;
        set => SetProperty(ref _borderColor, value);
    }

    public DonationViewModel(Question question, PetitionAnswers SurveyAnswers) : base(null)
    {
        this.SurveyAnswers = SurveyAnswers;
        donationQuestion = question;
        QuestionText = question.Text;
        var recurringTypesList = GlobalPetition.GetRecurringTypes();
        // The comparison puts ONE-TIME ahead of any other value and any value ahead of ANNUAL.
        recurringTypesList.Sort(delegate(string left, string right)
        {
            if (left == right) return 0;
            if (left == "ONE-TIME") return -1;
            if (right == "ANNUAL") return -1;
            return 1;
        });
        RecurringTypes = recurringTypesList;
        PrefillDonationInfo();
        BorderColor = GlobalPetition.GetAppThemeColor();
    }

    private void PrefillDonationInfo()
    {
        // Only enabled payment types are offered.
        PaymentTypes = GlobalPetition.GetPaymentTypes().Where(x => x.IsEnabled).ToList();
        if (GlobalPetition.GetStringScriptProperty("ProductsPerRow") != null)
        {
            var productsPerRow = 2;
            // An unparseable value makes TryParse set the count to 0, which the check below
            // rejects, so the default of 2 stays; zero or negative values are rejected the same
            // way.
            int.TryParse(GlobalPetition.GetStringScriptProperty("ProductsPerRow"), out productsPerRow);
            if (productsPerRow > 0)
            {
                ProductsPerRow = productsPerRow;
            }
        }

        // Set after the products per row, since the product list's height is computed from it.
        if (RecurringTypes != null && RecurringTypes.Count > 0)
        {
            SelectedRecurringType = RecurringTypes[0];
        }
    }

    private void SetProductsForSelectedRecurringType(string selectedRecurringType)
    {
        // A selection made under the previous frequency would not belong to the new product list.
        SelectedProduct = null;
        var productsList = GlobalPetition.GetProductsForRecurringType(selectedRecurringType);
        var emptyCosts = productsList.Where(x => x.Cost == null).ToList();

        Logger.CaptureMessage($"Encountered '{emptyCosts.Count}' products with an empty amount",LogLevel.Information);
        emptyCosts.ForEach(x => Logger.CaptureMessage($"Product: '{x.Name}' Cost: '{x.Cost}' CostString: '{x.CostString}'",LogLevel.Information));
        
        if (emptyCosts.Count > 0)
        {
            // Only the first product with no cost becomes the other-amount option, and all no-cost
            // products are then removed from the tiles.
            EmptyAmountProduct = emptyCosts[0];
            OtherText = EmptyAmountProduct.Name;
            IsOtherAmountVisible = true;

            productsList = productsList.Where(x => x.Cost != null).ToList();
        }
        else
        {
            // A frequency without an "other amount" product hides the field and drops the amount
            // typed for another frequency.
            EmptyAmountProduct = null;
            OtherAmountText = null;
            IsOtherAmountVisible = false;
        }

        // Tiles are shown by ascending cost.
        productsList = productsList.OrderBy(x => x.Cost).ToList();

        Products = productsList;

        if (Products != null)
        {
            // Up to one full row gets a height of 100. Beyond that, each full row adds 100 and a
            // partial row adds one more 100. For example, 5 products at 2 per row give 2 full rows
            // plus 1, a height of 300, while 4 products give 200.
            if (Products.Count <= ProductsPerRow)
            {
                ProductsListHeight = 100.ToString();
            }
            else
            {
                if (Products.Count % ProductsPerRow == 0)
                {
                    ProductsListHeight = ((Products.Count / ProductsPerRow) * 100).ToString();
                }
                else
                {
                    ProductsListHeight = (((Products.Count / ProductsPerRow) + 1) * 100).ToString();
                }
            }
        }
    }

    /// <summary>
    /// Checks frequency, amount and payment type in that order, stopping with a toast and null at
    /// the first gap; a failed cart save also yields null.
    /// </summary>
    public bool? ValidateDonationInfo()
    {
        if (SelectedRecurringType == null || SelectedRecurringType.Length == 0)
        {
            ShowToast($"Please select a recurring type");
            return null;
        }
        if (SelectedProduct == null && string.IsNullOrWhiteSpace(OtherAmountText))
        {
	        ShowToast("Please select a donation amount");
	        return null;
        }

        if (SelectedPaymentType == null)
        {
            ShowToast("Please select a payment type");
            return null;
        }
        // The cart is stored in SurveyAnswers before any navigation, including the cash path.
        if (!SaveProductToCart(SelectedProduct))
        {
            return null;
        }
        return GoToPaymentPage(SelectedPaymentType.Text);
    }

    protected override void OnSkipClicked()
    {
        Logger.CaptureMessage("Skip was clicked, clearing out the cart", LogLevel.Information);
        // Skipping removes any cart saved by an earlier ValidateDonationInfo.
        this.SurveyAnswers.Cart = null;
    }

    /// <summary>
    /// Compares the payment type's text exactly. Returns true after pushing a payment page, false
    /// for cash, and null when the type or processor has no page, often after a toast.
    /// </summary>
    private bool? GoToPaymentPage(string paymentType)
    {
	    if (paymentType.Equals("Credit Card"))
	    {
		    if (GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.IATS ||
		        GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.SPREEDLY)
		    {
			    Navigation.PushAsync(new CreditCardPaymentPage(new CreditCardPaymentViewModel(SurveyAnswers, donationQuestion)));
			    return true;
		    }
			else if (GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.VANTIV)
            {
				// Under this processor, a card payment goes ahead only through a backup processor:
				// the first configured one must be of the SPREEDLY type and marked backup-only.
				if (GlobalPetition.IsBackupPaymentProcessingEnabled())
				{
					if (GlobalPetition.PaymentProcessors != null && GlobalPetition.PaymentProcessors.Count > 0)
					{
						var paymentProcessor = GlobalPetition.PaymentProcessors[0];
						if (paymentProcessor.ProcessorTypeId == Constants.PaymentProcessors.SPREEDLY	&& paymentProcessor.BackUpOnly)
						{
							Navigation.PushAsync(new CreditCardPaymentPage(new CreditCardPaymentViewModel(SurveyAnswers, donationQuestion)));
							return true;
						}
						else
						{
							ShowToast("Backup processor not supported.");
						}
					}
					else
					{
						ShowToast("No backup payment processors found.");
					}
				}
				else
				{
				    ShowToast("Please enable backup payment processing.");
				}
            }
			else if (GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.INGENICO)
			{
				Navigation.PushAsync(new CreditCardPaymentPage(new CreditCardPaymentViewModel(SurveyAnswers, donationQuestion)));
				return true;
			}
			else if (GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.STRIPE)
			{
				Navigation.PushAsync(new CreditCardPaymentPage(new CreditCardPaymentViewModel(SurveyAnswers, donationQuestion)));
				return true;
			}
		}
	    else if (paymentType.Equals("E-Check"))
	    {
		    if (GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.IATS ||
		        GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.VANTIV)
		    {
			    // ACH pages are opened only for the two processors named here.
			    Navigation.PushAsync(new ACHPaymentPage(new ACHPaymentViewModel(SurveyAnswers)));
			    return true;
		    }
		    else
		    {
			    ShowToast("Payment processor doesn't support ACH.");
		    }
	    }
	    else if (paymentType.Equals("Cash"))
	    {
            // Cash opens no page, and the caller gets false.
            SetCartForCashPayment();
		    return false;
	    }
	    return null;
    }

    private void SetCartForCashPayment()
    {
        var cart = SurveyAnswers.Cart ?? new Cart(); 
        cart.IsCash = true;
    }

    private bool SaveProductToCart(Product? product)
    {
        // A new cart is built on every call, so the saved cart holds only the item added here and
        // replaces any earlier cart.
        var cart = new Cart();

        // With no tile picked, the typed amount goes with the selected frequency's "other amount"
        // product. The text must parse as a decimal under the current culture.
        if (product == null || product == EmptyAmountProduct)
        {
	        decimal result;
	        // Text such as ten fails here with a toast, and the cart in SurveyAnswers is left as
	        // it was.
	        if (!decimal.TryParse(OtherAmountText, out result))
	        {
		        ShowToast("Other Amount is incorrectly formatted");
		        return false;
	        }
            Logger.CaptureMessage($"Saving 'Other' amount '{result}' to the cart", LogLevel.Information);
			cart.AddOtherAmountProduct(EmptyAmountProduct, Decimal.Parse(OtherAmountText));
        }
        else
        {
            Logger.CaptureMessage("Saving product '" + product.SKU + "' to the cart", LogLevel.Information);
			cart.AddProduct(product);
        }
        // Replaces whatever cart SurveyAnswers held.
        SurveyAnswers.Cart = cart;
        return true;
    }
}
