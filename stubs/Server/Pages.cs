// Stand-in for the server's web pages outside the API: the mobile reports (built from what the server recorded)
// and the hosted card payment page with its result page.
using System.Net;
using System.Text;

namespace TalviBex.Server;

public static class Pages
{
    static string E(string text) => WebUtility.HtmlEncode(text ?? "");

    static string Page(string title, string body) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>";

    /// <summary>The report page for a name of the report list, or null for an unknown name. Call under the state lock.</summary>
    public static string Report(ServerState state, User user, string name)
    {
        var today = DateTime.Today;
        var html = new StringBuilder();
        if (name == "Daily Summary")
        {
            html.Append($"<p>{today:yyyy-MM-dd}</p><table border=\"1\"><tr><th>Canvasser</th><th>Knocks</th><th>Surveys</th><th>Approved payments</th></tr>");
            foreach (var u in state.Users.Where(u => u.PetitionId == user.PetitionId))
            {
                int knocks = state.Knocks.Count(k => k.User == u.Username && k.Received >= today);
                int surveys = state.Answers.Count(a => a.User == u.Username && a.Received >= today);
                int sales = state.Sales.Count(s => s.User == u.Username && s.Received >= today && s.Status == 1);
                html.Append($"<tr><td>{E(u.FirstName + " " + u.LastName)}</td><td>{knocks}</td><td>{surveys}</td><td>{sales}</td></tr>");
            }
            return Page(name, html.Append("</table>").ToString());
        }
        if (name == "My Doors")
        {
            var statusNames = state.Petitions.TryGetValue(user.PetitionId, out var petition)
                ? petition["KnockStatuses"].ToDictionary(k => (int)k["LocalId"], k => (string)k["Name"]) : new();
            string Label(int status) => statusNames.TryGetValue(status, out var n) ? n : "Status " + status;
            var knocks = state.Knocks.Where(k => k.User == user.Username && k.Received >= today).ToList();
            int surveys = state.Answers.Count(a => a.User == user.Username && a.Received >= today);
            html.Append($"<p>{E(user.FirstName + " " + user.LastName)}, {today:yyyy-MM-dd}: {knocks.Count} knocks, {surveys} surveys.</p>");
            html.Append("<table border=\"1\"><tr><th>Outcome</th><th>Doors</th></tr>");
            foreach (var group in knocks.GroupBy(k => k.KnockStatus).OrderBy(g => g.Key))
            {
                html.Append($"<tr><td>{E(Label(group.Key))}</td><td>{group.Count()}</td></tr>");
            }
            html.Append("</table><ul>");
            foreach (var k in knocks)
            {
                var s = state.FindSubject(k.Hid)?.Subject;
                html.Append($"<li>{k.Received:HH:mm} {E(s == null ? "Hid " + k.Hid : s.FirstName + " " + s.LastName + ", " + s.Address)}: {E(Label(k.KnockStatus))}</li>");
            }
            return Page(name, html.Append("</ul>").ToString());
        }
        return null;
    }

    /// <summary>The card form; the query of the app's payment URL travels along in hidden fields.</summary>
    public static string CardForm(IQueryCollection query)
    {
        var html = new StringBuilder();
        html.Append($"<p>Amount: {E(query["amount"])} {E(query["currency"])} ({E(query["recurringPattern"])})</p>");
        html.Append("<form method=\"post\" action=\"/PaymentRequestAnon.aspx\">");
        foreach (var (key, value) in query)
        {
            html.Append($"<input type=\"hidden\" name=\"{E(key)}\" value=\"{E(value)}\">");
        }
        html.Append($"<p><label>Name on card <input name=\"cardholderName\" value=\"{E(query["name"])}\" required></label></p>");
        html.Append("<p><label>Card number <input name=\"cardNumber\" inputmode=\"numeric\" autocomplete=\"cc-number\" required></label></p>");
        html.Append("<p><label>Expiry (MM/YY) <input name=\"expiry\" autocomplete=\"cc-exp\" required></label></p>");
        html.Append("<p><label>CVV <input name=\"cvv\" inputmode=\"numeric\" autocomplete=\"cc-csc\" required></label></p>");
        html.Append("<p><button type=\"submit\" name=\"pay\">Pay</button> <button type=\"submit\" name=\"cancel\" formnovalidate>Cancel</button></p></form>");
        return Page("Card payment", html.ToString());
    }

    public static string CardResult(IQueryCollection query)
    {
        if (query["action"] == "cancel") return Page("Payment cancelled", "");
        if (query["error"] == "true") return Page("Payment declined", $"<p>{E(query["message"])}</p>");
        return Page("Payment approved", $"<p>Reference {E(query["localToken"])}</p>");
    }
}
