using TalviBex.Server;

namespace TalviBex.Tests;

public class LocationTests
{
    /// <summary>A subject for lou's script that the server gains after the app has loaded.</summary>
    private static void AddSubject(Phone phone, int hid, string location, string address)
    {
        lock (phone.State)
        {
            phone.State.Subjects.Add(new SubjectRecord
            {
                ScriptId = 13, UpdatedAt = DateTime.Now,
                Subject = new Subject { Hid = hid, SubjectId = hid, FirstName = "Tess", LastName = "Ng", Address = address, City = "Bristol", State = "PA", Zip = "19007", Location = location },
            });
        }
    }

    [Fact]
    public void LocationListLoadsRefreshesSearchesOpensALocationAndItsToolbarItems()
    {
        using var phone = new Phone();
        var screen = phone.LogIn("lou", "table123");
        Assert.Contains("page LocationListPage: Location List", screen);
        Assert.Contains("item: Main Library | Subjects: 2 | Canvassed: 1", screen);
        Assert.Contains("item: Farmers Market", screen);
        Assert.Contains("item: Community Center", screen);
        // The XAML's ellipsis item gives way to the menu's own items (Send Logs and Logout: SessionTests).
        Assert.Contains("toolbar: Marketing\ntoolbar: Reports\ntoolbar: Send Logs\ntoolbar: Diagnostics\ntoolbar: Logout\n", screen);

        AddSubject(phone, 2100, "Town Hall", "1 Radcliffe St");
        Assert.Contains("item: Town Hall | Subjects: 1", phone.Do("refresh"));

        // The search ignores case, and a refresh keeps it.
        foreach (var step in new[] { "type LocationName_Entry market", "refresh" })
        {
            screen = phone.Do(step);
            Assert.Contains("item: Farmers Market", screen);
            Assert.DoesNotContain("Main Library", screen);
        }
        screen = phone.Do("type LocationName_Entry zzz");
        Assert.Contains("label: No locations available.", screen);
        Assert.DoesNotContain("item:", screen);
        phone.Do("type LocationName_Entry ");

        Assert.Contains("page MarketingPage", phone.Do("tap Marketing"));
        Assert.Contains("[sheet] Choose Report [Daily Summary | My Doors]", phone.Do("back", "tap Reports"));
        Assert.Contains("page ReportsPage", phone.Do("answer My Doors"));
        Assert.Contains("page DiagnosticsPage", phone.Do("back", "tap Diagnostics"));

        screen = phone.Do("back", "tap Farmers Market");
        Assert.Contains("page LocationPage: Location: Farmers Market", screen);
        Assert.Contains("Total Subjects : 2", screen);
        Assert.Contains("31 Radcliffe St", screen);
    }

    [Fact]
    public void LocationPageQuickSurveysRefreshesOpensASubjectAndStartsANewRecordThere()
    {
        using var phone = new Phone();
        phone.LogIn("lou", "table123");
        var screen = phone.Do("tap Main Library");
        Assert.Contains("Total Subjects : 2", screen);
        Assert.Contains("item Walklist: 40 Mill St | Not Knocked | Lit Drop", screen);

        // The quick survey marks the address canvassed on the server.
        Assert.Contains("item Walklist: 40 Mill St | Canvassed | Lit Drop", phone.Do("tap Lit Drop"));
        lock (phone.State)
        {
            Assert.Equal("14", phone.State.FindSubject(2001).Subject.Status);
            var sent = Assert.Single(phone.State.Answers);
            Assert.Equal(2001, sent.Hid);
            Assert.Contains(sent.Body["Answers"], a => (int)a["question"] == 127 && (string)a["answer"] == "1");
        }
        // A canvassed address takes no second quick survey.
        Assert.Contains("[disabled]", phone.Do("tap Lit Drop"));

        AddSubject(phone, 2101, "Main Library", "5 Book Ln");
        screen = phone.Do("tap REFRESH LOCATION");
        Assert.Contains("Total Subjects : 3", screen);
        Assert.Contains("item Walklist: 5 Book Ln", screen);

        screen = phone.Do("tap 40 Mill St");
        Assert.Contains("page WalklistDetailsPage: 40 Mill St", screen);
        Assert.Contains("item: Maya Singh", screen);
        phone.Do("back");

        // The new record's subject sits at this location; its name and address fill the survey's contact page.
        screen = phone.Do("tap NEW RECORD");
        Assert.Contains("page QuestionsPage", screen);
        Assert.Contains("entry FirstName_Entry [First Name]: Completed\n", screen);
        Assert.Contains("entry Address_Entry [Street Address]: Completed Survey\n", screen);
        Assert.Contains("entry City_Entry [City]: Bristol\n", screen);
    }
}
