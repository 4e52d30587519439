/*
 * Tests the home buttons, the walk list and its filters, knocking, the map and marketing, each
 * through a fresh Phone run by text commands. Tests change the server's subjects and petitions
 * under a lock on phone.State, then check both the screen text and the server's knocks, answers
 * and subject statuses. casey logs in by default, and dana logs in with her own credentials;
 * dana's walk list is the subjects with ScriptId 14.
 */
using Newtonsoft.Json.Linq;
using TalviBex.Server;

namespace TalviBex.Tests;

public class WalklistTests
{
    [Fact]
    public void HomeShowsTheButtonsTheScriptEnablesAndSubjectLookupOpensTheSurvey()
    {
        using var phone = new Phone();
        var screen = phone.LogIn();
        foreach (var button in new[] { "NEW RECORD", "SUBJECT LOOKUP", "MY WALKLIST", "MAP", "REPORTS", "LOGOUT" })
        {
            // The trailing line break makes a line that only begins with the button's name fail to
            // match.
            Assert.Contains(button + "\n", screen);
        }
        Assert.Contains("toolbar: Diagnostics", screen);
        // casey's script has no marketing material (dana's has: MarketingOpensFromHomeAndTheQuestionsMenu).
        Assert.DoesNotContain("MARKETING", screen);

        // New record, Diagnostics and Logout are run by the survey and session tests.
        phone.Do("tap SUBJECT LOOKUP", "type Last Name Lee", "tap Search");
        screen = phone.Do("tap Bob Lee");
        Assert.Contains("page QuestionsPage", screen);
        Assert.Contains("entry FirstName_Entry [First Name]: Bob\n", screen);
        Assert.Contains("entry Address_Entry [Street Address]: 12 Main St\n", screen);
    }

    [Fact]
    public void WalklistBrowsesFiltersResetsAndRefreshesSinceTheLastLoad()
    {
        using var phone = new Phone();
        phone.LogIn();
        var screen = phone.Do("tap MY WALKLIST");
        // casey's list starts with 11 addresses; the filter and reset steps below are counted
        // against this.
        Assert.Contains("label: Total Addresses : 11", screen);
        // An address shows the highest status of its subjects: Ann is not knocked, Bob not home.
        Assert.Contains("item Walklist: 12 Main St | Not Home | Lit Drop\nitem Walklist: 14 Main St | Not Knocked", screen);

        // Both statuses become selected, and SET FILTER keeps an address when any of its subjects
        // has either one: 9 of the 11 remain.
        phone.Do("tap KNOCK FILTER", "tap Not Knocked", "tap Refused");
        screen = phone.Do("tap SET FILTER");
        Assert.Contains("label: Knock status : Not Knocked, Refused", screen);
        Assert.Contains("label: Total Addresses : 9", screen);
        // Ann is not knocked, so 12 Main St stays, though it shows Bob's higher status.
        Assert.Contains("item Walklist: 12 Main St | Not Home", screen);
        Assert.Contains("item Walklist: 22 Pine St | Refused", screen);
        Assert.DoesNotContain("15 Main St", screen);
        // The filter page shows the choice in force; cancel leaves it.
        Assert.Contains("item KnockStatusFilter: * Not Knocked\n", phone.Do("tap KNOCK FILTER"));
        Assert.Contains("label: Total Addresses : 9", phone.Do("tap CANCEL"));

        phone.Do("tap STREET FILTER", "tap Oak Ave", "tap Pine St", "tap SET FILTER");
        Assert.Contains("item: * Oak Ave\nitem: * Pine St\n", phone.Do("tap STREET FILTER"));
        screen = phone.Do("tap CANCEL");
        Assert.Contains("label: Street : Oak Ave, Pine St", screen);
        // The two streets together leave 5 addresses, still under the knock filter.
        Assert.Contains("label: Total Addresses : 5", screen);

        screen = phone.Do("check EvenFilter");
        // Even numbers only: 4 Oak Ave stays and 3 Oak Ave goes, leaving 2 of the 5.
        Assert.Contains("label: Total Addresses : 2", screen);
        Assert.Contains("item Walklist: 4 Oak Ave", screen);
        Assert.DoesNotContain("3 Oak Ave", screen);
        // Odd and even together show every number again.
        Assert.Contains("label: Total Addresses : 5", phone.Do("check OddFilter"));

        // Reset clears the knock and street filters and turns both switches off, so all 11 return.
        screen = phone.Do("tap RESET FILTER");
        Assert.Contains("label: Knock status : All\nlabel: Street : All", screen);
        Assert.Contains("switch OddFilter: off", screen);
        Assert.Contains("switch EvenFilter: off", screen);
        Assert.Contains("label: Total Addresses : 11", screen);

        // A refresh asks for what changed since the last load: Carla's new status, not Erin's older change.
        lock (phone.State)
        {
            var carla = phone.State.FindSubject(1003);
            carla.Subject.Status = "13";
            // Only Carla gets a new UpdatedAt. Erin's status changes without one, so 17 Main St
            // still showing Not Knocked proves the refresh asks only for records updated since the
            // last load.
            carla.UpdatedAt = DateTime.Now;
            phone.State.FindSubject(1005).Subject.Status = "2";
        }
        screen = phone.Do("tap REFRESH WALKLIST");
        Assert.Contains("item Walklist: 14 Main St | Come Back Later", screen);
        Assert.Contains("item Walklist: 17 Main St | Not Knocked", screen);
    }

    /// <summary>dana's walk list (Elm St) has no coordinates; emptied, it has no subjects at all.</summary>
    [Fact]
    public void WithoutAddressesTheFiltersAndTheMapSayNoAddressesFound()
    {
        using var phone = new Phone();
        List<SubjectRecord> elmSt;
        lock (phone.State)
        {
            // dana's subjects are kept aside so they can be added back later. Removing every
            // ScriptId 14 record leaves her list empty.
            elmSt = phone.State.Subjects.FindAll(s => s.ScriptId == 14);
            phone.State.Subjects.RemoveAll(s => s.ScriptId == 14);
        }
        phone.LogIn("dana", "walk456");
        var screen = phone.Do("tap MY WALKLIST", "tap KNOCK FILTER");
        Assert.Contains("label: Total Addresses : 0", screen);
        // With no addresses the knock filter page does not open: a toast appears and the walk list
        // stays.
        Assert.Contains("[toast] No addresses found.", screen);
        Assert.Contains("page WalklistPage", screen);

        lock (phone.State)
        {
            // The restored subjects need a new UpdatedAt, or the refresh would not count them as
            // changed.
            elmSt.ForEach(s => s.UpdatedAt = DateTime.Now);
            phone.State.Subjects.AddRange(elmSt);
        }
        Assert.Contains("label: Total Addresses : 2", phone.Do("tap REFRESH WALKLIST"));
        // The 2 addresses are back, but without coordinates the map still finds none and returns
        // to Home.
        screen = phone.Do("back", "tap MAP");
        Assert.Contains("[toast] No addresses found.", screen);
        Assert.Contains("page HomePage", screen);
    }

    [Fact]
    public void KnockingASubjectUpdatesThePhoneAndTheServer()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Do("tap MY WALKLIST");
        var screen = phone.Do("tap 14 Main St");
        Assert.Contains("page WalklistDetailsPage: 14 Main St", screen);
        Assert.Contains("item: Carla Diaz | Not Knocked", screen);

        // Canvassed is left to the survey; Cancel changes nothing.
        screen = phone.Do("tap KNOCK");
        // Canvassed is not offered, so a knock can never set it.
        Assert.Contains("[sheet] Select KnockStatus [Not Knocked | Not Home | Refused | Inaccessible | Moved | Come Back Later | Cancel]", screen);
        Assert.Contains("item: Carla Diaz | Not Knocked", phone.Do("answer Cancel"));

        Assert.Contains("item: Carla Diaz | Not Home", phone.Do("tap KNOCK", "answer Not Home"));
        lock (phone.State)
        {
            var knock = Assert.Single(phone.State.Knocks);
            // One knock reaches the server: subject 1003, status 1 shown as Not Home, casey as the
            // user, and Applied true.
            Assert.Equal((1003, 1, "casey", true), (knock.Hid, knock.KnockStatus, knock.User, knock.Applied));
            // The knock's time is the phone's own instant, whatever its time zone.
            Assert.InRange(knock.Time, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now);
            Assert.Equal("1", phone.State.FindSubject(1003).Subject.Status);
        }
        // A reload still shows Not Home, matching the server's status "1".
        Assert.Contains("item: Carla Diaz | Not Home", phone.Do("refresh"));

        // Offline the knock is kept on the phone: the walk list opened again is read from its database.
        Assert.Contains("item: Carla Diaz | Refused", phone.Do("net off", "tap KNOCK", "answer Refused"));
        Assert.Contains("item Walklist: 14 Main St | Refused", phone.Do("tap RETURN TO WALKLIST"));
        Assert.Contains("item Walklist: 14 Main St | Refused", phone.Do("back", "tap MY WALKLIST"));
        lock (phone.State)
        {
            Assert.Single(phone.State.Knocks);
            Assert.Equal("1", phone.State.FindSubject(1003).Subject.Status);
        }

        // 7 Oak Ave is already canvassed: KNOCK gives a toast and opens no sheet.
        screen = phone.Do("tap 7 Oak Ave", "tap KNOCK");
        Assert.Contains("[toast] Subject is already canvassed", screen);
        Assert.DoesNotContain("[sheet]", screen);
    }

    [Fact]
    public void HouseholdKnockSetsEverySubjectNotCanvassed()
    {
        using var phone = new Phone();
        lock (phone.State)
        {
            // A third subject at 12 Main St with status "14", shown as Canvassed, tests which
            // subjects the household knock leaves alone.
            phone.State.Subjects.Add(new SubjectRecord
            {
                ScriptId = 12, UpdatedAt = DateTime.Now,
                Subject = new Subject { Hid = 1099, SubjectId = 1099, FirstName = "Cy", LastName = "Lee", Address = "12 Main St", Status = "14" },
            });
        }
        phone.LogIn();
        phone.Do("tap MY WALKLIST");
        var screen = phone.Do("tap 12 Main St");
        Assert.Contains("item: Cy Lee | Canvassed", screen);
        Assert.Contains("button: KNOCK HOUSEHOLD", screen);

        phone.Do("tap KNOCK HOUSEHOLD");
        screen = phone.Do("answer Refused");
        Assert.Contains("item: Ann Lee | Refused", screen);
        Assert.Contains("item: Bob Lee | Refused", screen);
        Assert.Contains("item: Cy Lee | Canvassed", screen);
        lock (phone.State)
        {
            // One knock per non-canvassed subject, in list order, each with status 2 (Refused). Cy
            // keeps "14".
            Assert.Equal(new[] { (1001, 2), (1002, 2) }, phone.State.Knocks.Select(k => (k.Hid, k.KnockStatus)));
            Assert.Equal("14", phone.State.FindSubject(1099).Subject.Status);
        }
        // The address now shows Cy's Canvassed as its highest status.
        Assert.Contains("item Walklist: 12 Main St | Canvassed", phone.Do("tap RETURN TO WALKLIST"));
    }

    /// <summary>A subject the server has not given a status yet, with notes whose values hold a colon and a line break.</summary>
    [Fact]
    public void ASubjectWithoutStatusOrWithNotesOnSeveralLinesOpensAndIsSurveyed()
    {
        using var phone = new Phone();
        lock (phone.State)
        {
            // Status null is listed as Not Knocked, and the notes' values hold a colon and a line
            // break.
            phone.State.Subjects.Add(new SubjectRecord
            {
                ScriptId = 12, UpdatedAt = DateTime.Now,
                Subject = new Subject
                {
                    Hid = 1099, SubjectId = 1099, FirstName = "Di", LastName = "Ross", Address = "9 Elm Ct", Status = null,
                    Other = new() { ["Employer"] = "Parks Dept: Unit 4", ["Gate"] = "Side door\nRing twice" },
                },
            });
            // The language question is asked only of subjects with this employer.
            ((JObject)phone.State.Petitions[12]["Questions"].First(q => (int)q["Id"] == 120))["Restrictions"] =
                "[{\"type\":\"SubjectOther\",\"criteria\":\"Employer|=|Parks Dept: Unit 4\",\"operator\":\"AND\"}]";
        }
        phone.LogIn();
        Assert.Contains("item Walklist: 9 Elm Ct | Not Knocked", phone.Do("tap MY WALKLIST"));
        Assert.Contains("item: Di Ross | Not Knocked", phone.Do("tap 9 Elm Ct"));
        // Di's notes are read back from the phone's database, her employer whole.
        Assert.Contains("label: Which language do you prefer?", phone.Do("tap START SURVEY", "tap NEXT"));
    }

    [Fact]
    public void LitDropSurveysTheFirstSubjectAsCanvassed()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Do("tap MY WALKLIST");
        // The first row's button: 12 Main St.
        var screen = phone.Do("tap Lit Drop");
        Assert.Contains("item Walklist: 12 Main St | Canvassed | Lit Drop", screen);
        lock (phone.State)
        {
            var survey = Assert.Single(phone.State.Answers);
            Assert.Equal(1001, survey.Hid);
            // The survey's Time must fall within the last five minutes.
            Assert.InRange((DateTimeOffset)survey.Body["Time"], DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now);
            Assert.Equal("1", (string)survey.Body["Answers"].Single(a => (int)a["question"] == 127)["answer"]);
            Assert.Equal("14", phone.State.FindSubject(1001).Subject.Status);
            Assert.Equal("1", phone.State.FindSubject(1002).Subject.Status);
        }
        // A canvassed address has its button turned off.
        Assert.Contains("[disabled]", phone.Do("tap Lit Drop"));
    }

    [Fact]
    public void MapPinsSelectThenOpenTheAddressAndTakeItsNewColour()
    {
        using var phone = new Phone();
        phone.LogIn();
        var screen = phone.Do("tap MAP");
        Assert.Contains("page WalklistMapPage", screen);
        // The map centres on the phone's position with a 0.50 mile radius.
        Assert.Contains("map: 40.1001,-74.8571 radius 0.50 mi\nyou: 40.1001,-74.8571\n", screen);
        // One pin a coordinate: Ann and Bob share theirs, labelled by the address, coloured by Bob's higher status.
        Assert.Equal(11, screen.Split('\n').Count(l => l.StartsWith("pin ")));
        // Hue 0 matches Not Home (Bob's status), and hue 240 matches Carla's Not Knocked, until
        // her knock below turns her pin to hue 0.
        Assert.Contains("pin [40.1001,-74.8571 hue 0]: 12 Main St", screen);
        Assert.Contains("pin [40.1003,-74.8569 hue 240]: Carla Diaz", screen);

        // The first tap on a pin only centres the map and opens its info window; tapping again
        // opens the address.
        screen = phone.Do("tap Carla Diaz");
        Assert.Contains("map: 40.1003,-74.8569", screen);
        Assert.Contains("infowindow: Carla Diaz (14 Main St)", screen);
        Assert.Contains("page WalklistDetailsPage: 14 Main St", phone.Do("tap Carla Diaz"));

        phone.Do("tap KNOCK", "answer Not Home");
        screen = phone.Do("tap RETURN TO WALKLIST");
        Assert.Contains("page WalklistMapPage", screen);
        Assert.Contains("pin [40.1003,-74.8569 hue 0]: Carla Diaz", screen);

        phone.Do("tap Erin Walsh");
        // Tapping the info window also opens the address.
        Assert.Contains("page WalklistDetailsPage: 17 Main St", phone.Do("tap infowindow"));
    }

    [Fact]
    public void MarketingOpensFromHomeAndTheQuestionsMenu()
    {
        using var phone = new Phone();
        var screen = phone.LogIn("dana", "walk456");
        Assert.Contains("button Marketing_Button: MARKETING", screen);
        // dana's script turns the reports button off.
        Assert.DoesNotContain("REPORTS", screen);

        // Image links are built from the server's first URL. The same list must appear on the
        // Marketing page and from the questions menu.
        var images = $"item: {phone.Server.Urls.First()}/files/flyer-front.png\nitem: {phone.Server.Urls.First()}/files/flyer-back.png\n";
        screen = phone.Do("tap MARKETING");
        Assert.Contains("page MarketingPage: Marketing", screen);
        Assert.Contains(images, screen);

        phone.Do("back", "tap NEW RECORD", "tap MENU");
        Assert.Contains(images, phone.Do("answer Marketing"));
    }
}
