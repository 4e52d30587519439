// Stand-in for the app's API server: what it holds. Seed data comes from data/*.json; everything the app
// sends (knocks, answers, events, texts, sales) is kept here in memory. Lock on the instance to read or change it.
using Newtonsoft.Json.Linq;

namespace TalviBex.Server;

public class User
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public int PetitionId { get; set; }
}

/// <summary>A subject as the client's Subject model reads it from the walk list (wire names).</summary>
public class Subject
{
    public int Hid { get; set; }
    public int SubjectId { get; set; }
    public string ExternalId1 { get; set; }
    public string ExternalId2 { get; set; }
    public string ExternalId3 { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Salutation { get; set; }
    public string Suffix { get; set; }
    public string Address { get; set; } = "";
    public string Apartment { get; set; } = "";
    public string City { get; set; }
    public string State { get; set; }
    public string Zip { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Cell { get; set; }
    public string Date { get; set; }
    public string Status { get; set; } = "0";
    public Dictionary<string, string> Other { get; set; } = new();
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string Color { get; set; }
    public string Location { get; set; }
    public string Note { get; set; }
}

public class SubjectRecord
{
    /// <summary>The script whose walk list or locations hold the subject.</summary>
    public int ScriptId { get; set; }
    public DateTime UpdatedAt { get; set; }
    public Subject Subject { get; set; }
}

public class Submission
{
    public string MobileSurveyId { get; set; }
    public string User { get; set; }
    /// <summary>The subject the answers were applied to (a new one when the app sent Hid 0).</summary>
    public int Hid { get; set; }
    public bool CreatedSubject { get; set; }
    public DateTime Received { get; set; }
    public JObject Body { get; set; }
}

public class KnockRecord
{
    public string User { get; set; }
    public int Hid { get; set; }
    public int KnockStatus { get; set; }
    /// <summary>When the phone recorded the knock, as its Time sends it.</summary>
    public DateTimeOffset Time { get; set; }
    public bool Applied { get; set; }
    public DateTime Received { get; set; }
}

public class EventRecord
{
    /// <summary>login, logout or gps.</summary>
    public string Kind { get; set; }
    public string User { get; set; }
    public string Imei { get; set; }
    public JToken Body { get; set; }
}

public class TextMessage
{
    public string Id { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string DateSent { get; set; }
    public string DateCreated { get; set; }
    public string Body { get; set; }
    public string Status { get; set; }
}

public class HostedPayment
{
    public string LocalToken { get; set; }
    public bool Approved { get; set; }
    public string Message { get; set; }
}

public class Sale
{
    public string User { get; set; }
    public string LocalToken { get; set; }
    public string MobileSurveyId { get; set; }
    public string Amount { get; set; }
    public int PaymentMethodType { get; set; }
    public string RecurringPattern { get; set; }
    public bool IsHostedFormPayment { get; set; }
    public int Status { get; set; }
    public string Message { get; set; }
    public DateTime Received { get; set; }
    public JObject Body { get; set; }
}

public class ServerState
{
    public List<User> Users { get; } = new();
    /// <summary>Scripts by Id, as the data file gives them (with "_base" entries already merged).</summary>
    public Dictionary<int, JObject> Petitions { get; } = new();
    /// <summary>Issued tokens → user name. Tokens never expire and outlive logout (queued requests replay with them).</summary>
    public Dictionary<string, string> Tokens { get; } = new();
    public List<SubjectRecord> Subjects { get; } = new();
    public List<Submission> Answers { get; } = new();
    public List<KnockRecord> Knocks { get; } = new();
    public List<EventRecord> Events { get; } = new();
    /// <summary>Text threads keyed by the digits of the subject's phone number.</summary>
    public Dictionary<string, List<TextMessage>> Chats { get; } = new();
    public List<HostedPayment> HostedPayments { get; } = new();
    public List<Sale> Sales { get; } = new();
    public List<JToken> IngenicoResponses { get; } = new();
    /// <summary>Billing declines unless a test turns approval on (POST /test/billing/approve).</summary>
    public bool BillingApproves { get; set; }

    public ServerState(string dataDir)
    {
        JObject Read(string name) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, name)));

        Users.AddRange(Read("users.json")["Users"].ToObject<List<User>>());

        var petitions = (JArray)Read("petitions.json")["Petitions"];
        foreach (JObject petition in petitions)
        {
            var merged = petition;
            if (petition["_base"] != null)
            {
                merged = (JObject)Petitions[(int)petition["_base"]].DeepClone();
                merged.Merge(petition, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
                merged.Remove("_base");
            }
            Petitions[(int)merged["Id"]] = merged;
        }

        // Seed subjects count as changed well before any client asks, so a "since" refresh does not send them again.
        var seeded = DateTime.Now.AddHours(-1);
        foreach (var record in Read("subjects.json")["Subjects"].ToObject<List<SubjectRecord>>())
        {
            record.UpdatedAt = seeded;
            Subjects.Add(record);
        }

        foreach (var thread in (JArray)Read("chats.json")["Threads"])
        {
            Chats[PhoneKey((string)thread["Number"])] = thread["Messages"].ToObject<List<TextMessage>>();
        }
    }

    public User UserByName(string name) =>
        Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase));

    public SubjectRecord FindSubject(int hid) => Subjects.FirstOrDefault(s => s.Subject.Hid == hid);

    /// <summary>Value of a script property (names match without regard to case, as the client reads them).</summary>
    public string ScriptProperty(int petitionId, string name)
    {
        if (!Petitions.TryGetValue(petitionId, out var petition)) return null;
        return (string)petition["ScriptProperties"]?.FirstOrDefault(p =>
            string.Equals((string)p["Name"], name, StringComparison.OrdinalIgnoreCase))?["Value"];
    }

    /// <summary>Question Id → Variable of a script.</summary>
    public Dictionary<int, string> QuestionVariables(int petitionId)
    {
        if (!Petitions.TryGetValue(petitionId, out var petition)) return new();
        return petition["Questions"].ToDictionary(q => (int)q["Id"], q => (string)q["Variable"]);
    }

    /// <summary>A phone number's digits without a leading US country code, so "(215) 555-0101" and "+12155550101" match.</summary>
    public static string PhoneKey(string number)
    {
        var digits = new string((number ?? "").Where(char.IsDigit).ToArray());
        return digits.Length == 11 && digits[0] == '1' ? digits[1..] : digits;
    }
}
