// Stand-in for the app's API server (SERVER-API.md): every call the app makes, served from the seed data and
// the state in ServerState. The API lives under /api; the report and hosted card pages, the files the script
// links to and the test-only endpoints live at the root.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalviBex.Server;

public static class ServerApp
{
    const string TimeFormat = "MM/dd/yyyy HH:mm:ss";
    const string HtmlType = "text/html; charset=utf-8";

    /// <summary>
    /// Builds the server. Without --urls (or ASPNETCORE_URLS) it listens on http://127.0.0.1:5080; after
    /// StartAsync, app.Urls holds the bound address (for a server started on http://127.0.0.1:0). The state is
    /// app.Services.GetRequiredService&lt;ServerState&gt;().
    /// </summary>
    public static WebApplication Build(string[] args, string dataDir = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }
        builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 200_000_000);
        dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");
        var state = new ServerState(dataDir);
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        var files = new Dictionary<string, (byte[], string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["PetitionStamp.pdf"] = (PdfStamp.Build(), "application/pdf"),
            ["logo_huge.png"] = (Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="), "image/png"),
        };
        foreach (var file in Directory.EnumerateFiles(Path.Combine(dataDir, "files")))
        {
            files[Path.GetFileName(file)] = (File.ReadAllBytes(file), file.EndsWith(".html") ? HtmlType : "application/octet-stream");
        }

        app.MapGet("/files/{name}", (string name) =>
            files.TryGetValue(name, out var f) ? Results.Bytes(f.Item1, f.Item2) : Results.NotFound());

        var api = app.MapGroup("/api");
        api.MapPost("/token", async (HttpContext ctx) =>
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            if (form == null || form["Grant_type"] != "password")
            {
                return Json(new { error = "unsupported_grant_type" }, 400);
            }
            lock (state)
            {
                var user = state.UserByName(form["Username"]);
                if (user == null || user.Password != form["Password"])
                {
                    return Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, 400);
                }
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                state.Tokens[token] = user.Username;
                var now = DateTime.UtcNow;
                return Json(new Dictionary<string, object>
                {
                    ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 1209599, ["userName"] = user.Username,
                    [".issued"] = now.ToString("r"), [".expires"] = now.AddSeconds(1209599).ToString("r"),
                });
            }
        });

        // Every other API call carries the token as "Authorization: Bearer …"; without a token this server issued, 401.
        var v2 = api.MapGroup("/v2").AddEndpointFilter(async (ic, next) =>
        {
            var user = UserOf(state, ic.HttpContext);
            if (user == null) return Json(new { Message = "Authorization has been denied for this request." }, 401);
            ic.HttpContext.Items["user"] = user;
            return await next(ic);
        });

        foreach (var kind in new[] { "login", "logout", "gps" })
        {
            v2.MapPut("/events/" + kind, async (HttpContext ctx) =>
            {
                var body = await ReadJson(ctx);
                lock (state)
                {
                    state.Events.Add(new EventRecord { Kind = kind, User = Me(ctx).Username, Imei = ctx.Request.Headers["imei"], Body = body });
                }
                return Results.Ok();
            });
        }

        v2.MapGet("/petition/get", (HttpContext ctx) =>
        {
            var user = Me(ctx);
            lock (state)
            {
                if (!state.Petitions.TryGetValue(user.PetitionId, out var stored)) return Results.NotFound();
                var petition = (JObject)stored.DeepClone();
                petition["UserFirstName"] = user.FirstName;
                petition["UserLastName"] = user.LastName;
                return Results.Text(petition.ToString(Formatting.None).Replace("{root}", Root(ctx)), "application/json");
            }
        });

        v2.MapGet("/walklist/get", (HttpContext ctx, string since, string location) =>
        {
            var user = Me(ctx);
            // "since" is the device's local time without zone, cut to seconds; a second of margin keeps
            // changes made while the previous answer was on its way.
            DateTime? after = DateTime.TryParseExact(since, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
                ? t.AddSeconds(-1) : null;
            lock (state)
            {
                var subjects = state.Subjects
                    .Where(s => s.ScriptId == user.PetitionId)
                    .Where(s => string.IsNullOrEmpty(location) || s.Subject.Location == location)
                    .Where(s => after == null || s.UpdatedAt >= after)
                    .Select(s => s.Subject).ToList();
                return subjects.Count == 0 ? Results.NoContent() : Json(new { Walklist = subjects });
            }
        });

        v2.MapGet("/locations", (HttpContext ctx) =>
        {
            var user = Me(ctx);
            lock (state)
            {
                var locations = state.Subjects
                    .Where(s => s.ScriptId == user.PetitionId && !string.IsNullOrEmpty(s.Subject.Location))
                    .GroupBy(s => s.Subject.Location)
                    .Select(g =>
                    {
                        var hids = g.Select(s => s.Subject.Hid).ToHashSet();
                        int canvassed = g.Count(s => s.Subject.Status == "14");
                        int unattempted = g.Count(s => s.Subject.Status == "0");
                        int attempted = g.Count() - canvassed - unattempted;
                        return new
                        {
                            Name = g.Key, Subjects = g.Count(), Canvassed = canvassed,
                            Success = state.Answers.Count(a => hids.Contains(a.Hid)),
                            Attempted = attempted, Finished = canvassed + attempted, Unattempted = unattempted,
                        };
                    }).ToList();
                return Json(new { locations });
            }
        });

        v2.MapPut("/events/knock", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx) as JObject;
            if (body?["knocks"] is not JArray knocks) return Json(new { Message = "knocks missing" }, 400);
            var user = Me(ctx);
            lock (state)
            {
                foreach (var k in knocks)
                {
                    var record = k.ToObject<KnockRecord>();
                    record.User = user.Username;
                    record.Received = DateTime.Now;
                    var subject = state.FindSubject(record.Hid);
                    if (subject != null)
                    {
                        subject.Subject.Status = record.KnockStatus.ToString(CultureInfo.InvariantCulture);
                        subject.UpdatedAt = DateTime.Now;
                        record.Applied = true;
                    }
                    state.Knocks.Add(record);
                }
                return Json(new { Applied = state.Knocks.TakeLast(knocks.Count).Count(k => k.Applied) });
            }
        });

        v2.MapPut("/petition/answers", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx) as JObject;
            var surveyId = (string)body?["MobileSurveyId"];
            if (string.IsNullOrEmpty(surveyId)) return Json(new { Message = "MobileSurveyId missing" }, 400);
            var user = Me(ctx);
            lock (state)
            {
                if (state.Answers.Any(a => a.MobileSurveyId == surveyId))
                {
                    return Json(new { Message = "Survey " + surveyId + " was already received." }, 409);
                }
                int petitionId = ScriptOf(state, body["Id"], user);
                var sent = body["Subject"]?.ToObject<Subject>() ?? new Subject();
                var variables = state.QuestionVariables(petitionId);
                var contact = new Dictionary<string, string>();
                foreach (var answer in body["Answers"] ?? new JArray())
                {
                    if (variables.TryGetValue((int?)answer["question"] ?? 0, out var variable) && !string.IsNullOrWhiteSpace((string)answer["answer"]))
                    {
                        contact[variable] = ((string)answer["answer"]).Trim();
                    }
                }
                int hid = (int?)body["Hid"] ?? 0;
                var record = hid > 0 ? state.FindSubject(hid) : null;
                if (record == null)
                {
                    // A survey of a new record: the subject comes from what the app sent, under a new Hid.
                    if (hid <= 0) hid = Math.Max(3000, state.Subjects.Max(s => s.Subject.Hid)) + 1;
                    sent.Hid = sent.SubjectId = hid;
                    sent.Other ??= new();
                    sent.Address ??= "";
                    sent.Apartment ??= "";
                    record = new SubjectRecord { ScriptId = user.PetitionId, Subject = sent };
                    state.Subjects.Add(record);
                }
                var s = record.Subject;
                s.Status = int.TryParse(sent.Status, out _) ? sent.Status : "14";
                foreach (var (variable, value) in contact)
                {
                    switch (variable)
                    {
                        case "$FIRST_NAME": s.FirstName = value; break;
                        case "$LAST_NAME": s.LastName = value; break;
                        case "$ADDRESS": s.Address = value; break;
                        case "$APARTMENT": s.Apartment = value; break;
                        case "$CITY": s.City = value; break;
                        case "$STATE": s.State = value; break;
                        case "$ZIP": s.Zip = value; break;
                        case "$HOME": s.Phone = value; break;
                        case "$CELL": s.Cell = value; break;
                        case "$EMAIL": s.Email = value; break;
                        case "$LOCATION": s.Location = value; break;
                    }
                }
                record.UpdatedAt = DateTime.Now;
                state.Answers.Add(new Submission
                {
                    MobileSurveyId = surveyId, User = user.Username, Hid = s.Hid,
                    CreatedSubject = record.Subject == sent, Received = DateTime.Now, Body = body,
                });
                return Json(new { MobileSurveyId = surveyId, s.Hid });
            }
        });

        v2.MapPost("/petition/execute-sale", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx) as JObject;
            if (body == null) return Json(new { Message = "sale missing" }, 400);
            var sale = body.ToObject<Sale>();
            sale.User = Me(ctx).Username;
            sale.Received = DateTime.Now;
            sale.Body = body;
            lock (state)
            {
                var hosted = state.HostedPayments.LastOrDefault(p => p.LocalToken == sale.LocalToken && sale.LocalToken != null);
                bool amountOk = decimal.TryParse(sale.Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) && amount > 0;
                (sale.Status, sale.Message) =
                    !amountOk ? (3, "Invalid amount") :
                    hosted != null ? (hosted.Approved ? (1, "Approved") : (2, "Declined: " + hosted.Message)) :
                    sale.IsHostedFormPayment ? (2, "Declined: no card payment was made for this token") :
                    state.BillingApproves ? (1, "Approved") : (2, "Declined by the billing service");
                state.Sales.Add(sale);
                return Json(new
                {
                    PaymentToken = "tok_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(),
                    sale.LocalToken, ResponseData = sale.Status == 1 ? "APPROVED" : "DECLINED", sale.Status, sale.Message,
                });
            }
        });

        v2.MapPut("/petition/ingenico-response", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx);
            lock (state)
            {
                state.IngenicoResponses.Add(body);
            }
            return Results.Ok();
        });

        // The app appends the e-mail and phone without encoding, so they are read from the raw query: a "+" stays a "+".
        v2.MapGet("/utils/verify-email", (HttpContext ctx) =>
        {
            var email = RawQuery(ctx, "email").Trim();
            // Only the format is tested here, by this pattern and a ban on "..". No DNS or mailbox
            // lookup is made, so an address at a domain that does not exist still gets "Success"
            // and "The address is deliverable.", which a real deliverability check would not give.
            bool valid = Regex.IsMatch(email, @"^[A-Za-z0-9._%+'-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}$") && !email.Contains("..");
            return Json(valid
                ? new { status = "Success", message = "The address is deliverable." }
                : new { status = "Invalid", message = "The address is not in a valid format." });
        });

        v2.MapGet("/utils/verify-phone", (HttpContext ctx) =>
        {
            var raw = RawQuery(ctx, "phone");
            var key = ServerState.PhoneKey(raw);
            string result;
            // No carrier lookup is made. A number counts as valid when, after a leading 1 is
            // dropped, it has ten digits and both its area code and its exchange begin with 2 to
            // 9, as the North American numbering plan requires. Its kind comes only from the seed
            // subjects, so a landline that is not on file is reported as "mobile".
            if (raw.Any(char.IsLetter) || key.Length != 10 || key[0] < '2' || key[3] < '2')
            {
                result = "invalid";
            }
            else lock (state)
            {
                // Numbers on file are known by kind; any other valid number is taken for a mobile.
                result = state.Subjects.Any(s => ServerState.PhoneKey(s.Subject.Cell) == key) ? "mobile"
                    : state.Subjects.Any(s => ServerState.PhoneKey(s.Subject.Phone) == key) ? "landline" : "mobile";
            }
            return Json(new { result });
        });

        v2.MapGet("/report/list", () => Json(new Dictionary<string, object>
        {
            ["Daily Summary"] = new { Description = "Knocks and surveys per canvasser today" },
            ["My Doors"] = new { Description = "Your knocks today by outcome" },
        }));

        v2.MapPost("/twilio/getText", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx) as JObject;
            lock (state)
            {
                var messages = state.Chats.TryGetValue(ServerState.PhoneKey((string)body?["tonumber"]), out var thread) ? thread.ToList() : new List<TextMessage>();
                return Json(new { TextMessages = messages });
            }
        });

        v2.MapPost("/twilio/sendText", async (HttpContext ctx) =>
        {
            var body = await ReadJson(ctx) as JObject;
            var to = (string)body?["tonumber"];
            var text = (string)body?["message"];
            if (string.IsNullOrWhiteSpace(to) || string.IsNullOrWhiteSpace(text)) return Json(new { Message = "tonumber and message are needed" }, 400);
            var user = Me(ctx);
            lock (state)
            {
                int petitionId = ScriptOf(state, body["petitionid"], user);
                var key = ServerState.PhoneKey(to);
                if (!state.Chats.TryGetValue(key, out var thread)) state.Chats[key] = thread = new List<TextMessage>();
                var now = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
                // No SMS is sent through Twilio: the message is only added to the in-memory thread
                // and marked "sent" at once. Twilio would instead report a status such as queued,
                // then sent or delivered, and its message SIDs are "SM" followed by 32 hex digits,
                // not this running count.
                var message = new TextMessage
                {
                    Id = "SM" + (state.Chats.Values.Sum(t => t.Count) + 1), From = state.ScriptProperty(petitionId, "TEXT_FROM_NUMBER"),
                    To = to, DateSent = now, DateCreated = now, Body = text, Status = "sent",
                };
                thread.Add(message);
                return Json(message);
            }
        });

        v2.MapGet("/petition/subject-lookup", (HttpContext ctx, string lastname, string firstname, string city, string address) =>
        {
            string zip = ctx.Request.Query["ZIP"];
            if (string.IsNullOrWhiteSpace(lastname)) return Json(new { Message = "lastname is needed" }, 400);
            bool Starts(string value, string wanted) => string.IsNullOrWhiteSpace(wanted) || (value ?? "").StartsWith(wanted.Trim(), StringComparison.OrdinalIgnoreCase);
            bool Has(string value, string wanted) => string.IsNullOrWhiteSpace(wanted) || (value ?? "").Contains(wanted.Trim(), StringComparison.OrdinalIgnoreCase);
            var user = Me(ctx);
            lock (state)
            {
                var found = state.Subjects.Where(r => r.ScriptId == user.PetitionId).Select(r => r.Subject)
                    .Where(s => Starts(s.LastName, lastname) && Starts(s.FirstName, firstname) && Starts(s.City, city) && Starts(s.Zip, zip) && Has(s.Address, address))
                    .ToList();
                return found.Count == 0 ? Results.NoContent() : Json(found);
            }
        });

        app.MapGet("/reports/MobileReport.aspx", (HttpContext ctx, string name) =>
        {
            var user = UserOf(state, ctx);
            if (user == null) return Results.Text("Authorization has been denied for this request.", "text/plain", statusCode: 401);
            lock (state)
            {
                var html = Pages.Report(state, user, name);
                return html == null ? Results.NotFound() : Results.Content(html, HtmlType);
            }
        });

        // The hosted card page (a WebView page, no token): a plain form whose submit goes to the result page.
        app.MapGet("/PaymentRequestAnon.aspx", (HttpContext ctx) =>
            Results.Content(Pages.CardForm(ctx.Request.Query), HtmlType));

        app.MapPost("/PaymentRequestAnon.aspx", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            var token = (string)form["localToken"];
            if (form.ContainsKey("cancel"))
            {
                return Results.Redirect("/PaymentResultAnon.aspx?action=cancel&localToken=" + Uri.EscapeDataString(token ?? ""));
            }
            // No card processor is asked here: the number only has to have 12 to 19 digits, with
            // no Luhn check, and expiry and CVV only have to be present, with no date check. A
            // complete card is then approved or declined by the BillingApproves switch alone, so a
            // number that a real processor would reject at once can be approved, and until a test
            // turns approval on, every complete card is declined.
            var card = new string(((string)form["cardNumber"] ?? "").Where(char.IsDigit).ToArray());
            var payment = new HostedPayment { LocalToken = token };
            lock (state)
            {
                (payment.Approved, payment.Message) =
                    string.IsNullOrEmpty(token) ? (false, "No payment token") :
                    card.Length < 12 || card.Length > 19 ? (false, "Card number is incomplete") :
                    string.IsNullOrWhiteSpace(form["expiry"]) || string.IsNullOrWhiteSpace(form["cvv"]) ? (false, "Expiry and CVV are needed") :
                    state.BillingApproves ? (true, "Approved") : (false, "Card declined");
                state.HostedPayments.Add(payment);
            }
            return Results.Redirect(payment.Approved
                ? "/PaymentResultAnon.aspx?localToken=" + Uri.EscapeDataString(token)
                : "/PaymentResultAnon.aspx?error=true&localToken=" + Uri.EscapeDataString(token ?? "") + "&message=" + Uri.EscapeDataString(payment.Message));
        });

        app.MapGet("/PaymentResultAnon.aspx", (HttpContext ctx) =>
            Results.Content(Pages.CardResult(ctx.Request.Query), HtmlType));

        // Answered on loopback only: what the server holds (to check a run by hand), and the test's own switch that
        // makes billing approve.
        var test = app.MapGroup("/test").AddEndpointFilter(async (ic, next) =>
            ic.HttpContext.Connection.RemoteIpAddress is { } ip && IPAddress.IsLoopback(ip) ? await next(ic) : Results.NotFound());
        test.MapGet("/state", () =>
        {
            lock (state)
            {
                return Json(new { state.Subjects, state.Answers, state.Knocks, state.Events, state.Chats, state.HostedPayments, state.Sales, state.IngenicoResponses });
            }
        });
        test.MapPost("/billing/approve", () =>
        {
            lock (state)
            {
                state.BillingApproves = true;
            }
            return Json(new { BillingApproves = true });
        });

        return app;
    }

    static IResult Json(object value, int status = 200) =>
        Results.Text(JsonConvert.SerializeObject(value), "application/json", statusCode: status);

    static async Task<JToken> ReadJson(HttpContext ctx)
    {
        var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        try
        {
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static User Me(HttpContext ctx) => (User)ctx.Items["user"];

    /// <summary>The script the app names, if this server has it; else the user's own. Call under the state lock.</summary>
    static int ScriptOf(ServerState state, JToken id, User user) =>
        (int?)id is int script && state.Petitions.ContainsKey(script) ? script : user.PetitionId;

    /// <summary>The user of the first issued token among the Authorization values (the app's shared client can repeat the header).</summary>
    static User UserOf(ServerState state, HttpContext ctx)
    {
        lock (state)
        {
            foreach (var value in ctx.Request.Headers.Authorization.SelectMany(v => v.Split(',')))
            {
                var token = value.Trim();
                if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    && state.Tokens.TryGetValue(token[7..].Trim(), out var name))
                {
                    return state.UserByName(name);
                }
            }
            return null;
        }
    }

    /// <summary>The server's address as the app reached it, which the script's links are made of.</summary>
    static string Root(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    static string RawQuery(HttpContext ctx, string key)
    {
        var query = ctx.Request.QueryString.Value ?? "";
        var match = Regex.Match(query, "[?&]" + key + "=([^&]*)", RegexOptions.IgnoreCase);
        return match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : "";
    }
}
