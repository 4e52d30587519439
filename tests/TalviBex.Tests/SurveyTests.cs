using Newtonsoft.Json.Linq;
using TalviBex.Server;

namespace TalviBex.Tests;

/// <summary>The survey on the device: moving through it, each question type, contact info, summary and submit.</summary>
public class SurveyTests
{
    /// <summary>From Home's new record to submit, with an answer of every type; each required question left empty
    /// first gives the code's own message. Donate supplies has an id (12) found inside the ids saved for
    /// Volunteer, and the contact gives a city and zip but no state.</summary>
    [Fact]
    public void WholeSurveyRefusesEachRequiredAnswerLeftEmptyAndIsSubmittedWithAnAnswerOfEveryType()
    {
        using var phone = new Phone();
        Script(phone, s =>
        {
            foreach (var id in new[] { 120, 122, 123, 124, 127, 129, 130, 132 }) Q(s, id)["Required"] = true;
            Q(s, 122)["Restrictions"] = null;
            Q(s, 122)["Branch"] = 0;
            // The petition form's own checks are the PDF issue's; here it is only passed over.
            Q(s, 138)["Required"] = false;
            Q(s, 140)["Required"] = false;
            s["Answers"].First(a => (int)a["Id"] == 1244)["Id"] = 12;
        });
        phone.LogIn();
        phone.Do("tap NEW RECORD");

        void Refused(string message, params string[] then)
        {
            Assert.Contains("[toast] " + message, phone.Do("tap NEXT"));
            phone.Do(then.Append("tap NEXT").ToArray());
        }
        Refused("First Name field is required.", "type FirstName_Entry Ann", "type LastName_Entry Lee", "type City_Entry Bristol", "type Zip_Entry 19007",
            "type Where do you work? Parks Dept");
        Refused("Language is a required field.", "tap English");
        Refused("Support is a required field.", "tap Yes");
        Refused("Why not is a required field.", "type What concerns you about the levy? Cost");
        Refused("Top issue is a required field.", "type Other Lighting");
        Refused("Volunteer is a required field.", "tap Knock doors", "tap Make calls", "tap Host an event");
        Assert.Contains("[toast] You have selected more than the 2 allowed answers", phone.Screen);
        Assert.Contains("Repairs 14 playgrounds", phone.Do("tap Host an event", "tap NEXT"));
        Assert.Contains("/files/levy-facts.html", phone.Do("tap NEXT"));
        phone.Do("tap NEXT");
        Refused("Literature is a required field.", "tap YES");
        phone.Do("check _checkbox", "tap NEXT");
        Refused("Follow-up is a required field.", "type Date_Entry 13452025");
        Assert.Contains("[alert] Validation Errors Found: Date verification failed.", phone.Screen);
        Assert.Contains("entry Date_Entry [Date]: 07/05/2025", phone.Do("answer OK", "tap btn_icon", "type calendar 07/05/2025", "tap OK"));
        phone.Do("tap NEXT");
        Refused("Best time is a required field.", "type Answer_Entry Evenings");
        Refused("Adults is a required field.", "type Answer_Entry 2", "tap Own", "tap NO");
        Assert.Contains("label: Donation", phone.Screen);
        Assert.Contains("label: Photo", phone.Do("tap SKIP"));
        var screen = phone.Do("tap NEXT", "tap NEXT", "tap NEXT");
        Assert.Contains("label: Summary", screen);
        Assert.Contains("label: Ann Lee", screen);
        Assert.Contains("label: Bristol 19007", screen);
        Assert.Contains("label: Knock doors, Make calls", screen);
        Assert.DoesNotContain("Donate supplies", screen);
        Assert.Contains("label: 07/05/2025", screen);
        Assert.Contains("button: SUBMIT", phone.Do("tap NEXT"));
        Assert.Contains("page HomePage", phone.Do("tap SUBMIT"));

        lock (phone.State)
        {
            var sent = Assert.Single(phone.State.Answers);
            Assert.True(sent.CreatedSubject);
            var expected = new Dictionary<int, string>
            {
                [101] = "Ann", [112] = "Parks Dept", [120] = "1201", [121] = "1211", [122] = "Cost", [123] = "Lighting", [124] = "[\"1241\",\"1242\"]",
                [127] = "1", [128] = "1281", [129] = "07/05/2025", [130] = "Evenings", [132] = "2", [133] = "1331", [134] = "0",
                [141] = null, // the signature, not required, passed over unsigned
            };
            Assert.All(expected, e => Assert.Equal(e.Value, Answer(sent, e.Key)));
            var subject = phone.State.FindSubject(sent.Hid).Subject;
            Assert.Equal(("Ann", "Lee", "14"), (subject.FirstName, subject.LastName, subject.Status));
        }
    }

    [Fact]
    public void BackMenuAndSpanishMoveThroughTheSurvey()
    {
        using var phone = new Phone();
        phone.LogIn();
        var screen = phone.Do("tap NEW RECORD", "type FirstName_Entry Ann", "type LastName_Entry Lee", "tap NEXT", "tap Spanish", "tap NEXT");
        Assert.Contains("label: Apoyo", screen);
        Assert.Contains("label: ¿Apoya el impuesto para parques?", screen);
        Assert.Contains("item TileGroup: Indeciso", screen);

        Assert.Contains("label: Levy facts", phone.Do("tap Indeciso", "tap NEXT"));
        Assert.Contains("item TileGroup: * Indeciso", phone.Do("back"));
        Assert.Contains("label: Language", phone.Do("tap BACK"));
        Assert.Contains("entry FirstName_Entry [Nombre]: Ann", phone.Do("tap BACK"));
        Assert.Contains("Cancel Survey", phone.Do("tap MENU"));
        Assert.Contains("page HomePage", phone.Do("answer Cancel Survey"));
    }

    /// <summary>Coming back to a multiple choice question selects only its saved answers, though another answer's id
    /// (12) is part of the saved one's (1241).</summary>
    [Fact]
    public void MultipleChoiceComesBackWithOnlyItsSavedAnswers()
    {
        using var phone = new Phone();
        Script(phone, s => s["Answers"].First(a => (int)a["Id"] == 1244)["Id"] = 12);
        phone.LogIn();
        phone.Do("tap NEW RECORD", "type FirstName_Entry Ann", "type LastName_Entry Lee", "tap NEXT", "tap NEXT", "tap Yes", "tap NEXT", "tap NEXT");
        var screen = phone.Do("tap Knock doors", "tap NEXT", "tap BACK");
        Assert.Contains("item TileGroup: * Knock doors", screen);
        Assert.Contains("item TileGroup: Donate supplies", screen);
    }

    /// <summary>
    /// An answer's branch comes first, then the question's branch, then the order; a question whose restriction
    /// fails is passed over without its question branch. Support (121) is given a question branch to Follow-up
    /// that its answers always beat.
    /// </summary>
    [Fact]
    public void BranchingGoesByAnswerThenQuestionThenOrder()
    {
        using var phone = new Phone();
        Script(phone, s => Q(s, 121)["Branch"] = 129);
        phone.LogIn();
        phone.Do("tap NEW RECORD", "type FirstName_Entry Ann", "type LastName_Entry Lee", "tap NEXT", "tap NEXT");
        Assert.Contains("label: Levy facts", phone.Do("tap Undecided", "tap NEXT"));
        // No has no branch: Why not is next in order, shown by its restriction, and branches to Literature.
        Assert.Contains("label: Why not", phone.Do("tap BACK", "tap No", "tap NEXT"));
        Assert.Contains("label: Literature", phone.Do("type What concerns you about the levy? Cost", "tap NEXT"));
        // Nor has Yes, and Why not's restriction then passes it over, branch and all.
        Assert.Contains("label: Top issue", phone.Do("tap BACK", "tap BACK", "tap Yes", "tap NEXT"));
    }

    [Fact]
    public void ContactInfoIsFilledByGpsAndSearchAndCheckedByTheServer()
    {
        using var phone = new Phone();
        phone.LogIn();
        var screen = phone.Do("gps 40.10012 -74.8571", "tap NEW RECORD", "tap AUTOFILL", "answer Using GPS");
        Assert.Contains("entry Address_Entry [Street Address]: 12 Main St", screen);
        Assert.Contains("entry State_Entry [State]: PA", screen);

        // Bob Lee's record has no city.
        lock (phone.State) phone.State.FindSubject(1002).Subject.City = null;
        Assert.Contains("[alert] Last Name is required", phone.Do("tap AUTOFILL", "answer Using Subject Search", "tap Search"));
        Assert.Contains("entry FirstName_Entry [First Name]: Bob", phone.Do("answer OK", "type Last Name Lee", "tap Search", "tap Bob Lee"));

        screen = phone.Do("type Home_Phone_Entry 2155550101", "type Cell_Phone_Entry 2155550100", "type Email_Entry bob@example.c",
            "type Date_Entry 13011990", "tap NEXT");
        Assert.Contains("[alert] Validation Errors Found: Date of Birth verification failed. [OK]", screen);
        screen = phone.Do("answer OK", "type Date_Entry 12011990", "tap NEXT");
        Assert.Contains("Email validation failed.", screen);
        Assert.Contains("Cell phone entered in home phone field.", screen);
        Assert.Contains("Landline entered in a cell phone field.", screen);
        Assert.Contains("label: Contact Info", phone.Do("answer Cancel"));
        screen = phone.Do("type Email_Entry bob@example.com", "tap NEXT");
        Assert.DoesNotContain("Email validation failed.", screen);
        Assert.Contains("label: Language", phone.Do("answer Continue Anyway"));
    }

    [Fact]
    public void SubmitFromTheWalklistMarksTheSubjectCanvassedSendsTheAnswersAndReturnsThere()
    {
        using var phone = new Phone();
        // Top issue (123) stays, optional and left empty: its answer is sent as null.
        Script(phone, s => ((JArray)s["Questions"]).Where(q => (int)q["Id"] is 120 or 122 or > 123).ToList().ForEach(q => q.Remove()));
        phone.LogIn();
        phone.Do("tap MY WALKLIST", "tap 14 Main St", "tap START SURVEY");
        Assert.Contains("label: Top issue", phone.Do("tap NEXT", "tap Yes", "tap NEXT"));
        Assert.Contains("label: Carla Diaz", phone.Do("tap NEXT"));
        // Back from the submit page shows the summary again, whose Next goes straight back there (below).
        Assert.Contains("label: Summary", phone.Do("tap NEXT", "back"));

        Dictionary<string, string> tokens;
        lock (phone.State)
        {
            tokens = new(phone.State.Tokens);
            phone.State.Tokens.Clear();
        }
        var screen = phone.Do("tap NEXT", "tap SUBMIT");
        Assert.Contains("[toast] Survey submission failed. Try again.", screen);
        Assert.Contains("page SubmitPage", screen);
        lock (phone.State)
        {
            Assert.Empty(phone.State.Answers);
            foreach (var (token, user) in tokens) phone.State.Tokens[token] = user;
        }

        // Offline the answers wait in the queue, and go out when the network is back.
        screen = phone.Do("net off", "tap SUBMIT");
        Assert.Contains("page WalklistPage", screen);
        Assert.Contains("14 Main St | Canvassed", screen);
        lock (phone.State) Assert.Empty(phone.State.Answers);
        phone.Do("net on", "wait 2");
        lock (phone.State)
        {
            var sent = Assert.Single(phone.State.Answers);
            Assert.Equal(1003, sent.Hid);
            Assert.Contains(sent.Body["Answers"], a => (int)a["question"] == 123 && a["answer"].Type == JTokenType.Null);
            Assert.Equal("14", phone.State.FindSubject(1003).Subject.Status);
        }
    }

    static void Script(Phone phone, Action<JObject> change)
    {
        lock (phone.State) change(phone.State.Petitions[12]);
    }

    static JObject Q(JObject script, int id) => (JObject)script["Questions"].First(q => (int)q["Id"] == id);

    static string Answer(Submission sent, int question) =>
        (string)sent.Body["Answers"].FirstOrDefault(a => (int)a["question"] == question)?["answer"];
}
