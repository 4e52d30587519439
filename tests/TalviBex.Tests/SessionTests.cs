using System.IO.Compression;
using System.Text.RegularExpressions;
using TalviBex.Server;

namespace TalviBex.Tests;

/// <summary>Log in and out, saved login details, GPS tracking, reports, diagnostics with the offline queue, send logs.</summary>
public class SessionTests
{
    /// <summary>A count on the Diagnostics page, e.g. Count(screen, "Unsent").</summary>
    private static int Count(string screen, string name) =>
        int.Parse(Regex.Match(screen, $"label: {name} Requests in db : \\s*\nlabel: (\\d+)").Groups[1].Value);

    private static List<EventRecord> Events(Phone phone, string kind)
    {
        lock (phone.State) return phone.State.Events.Where(e => e.Kind == kind).ToList();
    }

    [Fact]
    public void LogInOpensTheScriptsHomePageAndTellsTheServer()
    {
        using var phone = new Phone();
        var screen = phone.LogIn();
        Assert.Contains("page HomePage: Home", screen);
        Assert.Contains("image: " + phone.Server.Urls.First() + "/files/logo_huge.png", screen);
        var login = Assert.Single(phone.State.Events);
        Assert.Equal(("login", "casey"), (login.Kind, login.User));
        Assert.False(string.IsNullOrEmpty(login.Imei));
        // The password is kept out of the phone's plain preferences.
        var preferences = File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json"));
        Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("casey:walk123")), preferences);
        // The walk list is stored on the phone: the map has addresses to show.
        Assert.Contains("page WalklistMapPage", phone.Do("tap MAP"));
    }

    [Fact]
    public void WithTheServerDownRequestsStayQueuedAndLoginFails()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Server.StopAsync().GetAwaiter().GetResult();

        // The GPS post cannot reach the server: it stays unsent for a later sync.
        phone.Do("wait 600");
        Assert.Equal(1, Count(phone.Do("tap Diagnostics"), "Unsent"));
        phone.Do("back");

        phone.Do("tap LOGOUT");
        Assert.Contains("page LoginPage", phone.Do("answer Yes"));
        var screen = phone.Do("tap LOGIN");
        Assert.Contains("[toast] Login Error. Login failed", screen);
        Assert.Contains("page LoginPage", screen);
    }

    [Fact]
    public void SavedLoginDetailsFillTheLoginPageAtTheNextStart()
    {
        var phone = new Phone();
        // Ticked between the two fields: the username is saved by the tick, the password as it is typed and
        // corrected after a slip.
        phone.Do("type Username casey", "check SaveLogin", "type Password walk12", "type Password walk123");
        phone = phone.Restart();
        var screen = phone.Screen;
        Assert.Contains("entry Username [Username]: casey\n", screen);
        Assert.Contains("entry Password [Password]: *******\n", screen);
        Assert.Contains("checkbox SaveLogin: [x]", screen);
        Assert.Contains("page HomePage", phone.Do("tap LOGIN"));

        // Clearing the box forgets them.
        phone.Do("tap LOGOUT", "answer Yes", "check SaveLogin");
        using (phone = phone.Restart())
        {
            Assert.Contains("entry Username [Username]: \n", phone.Screen);
            Assert.Contains("checkbox SaveLogin: [ ]", phone.Screen);
        }
    }

    /// <summary>Home's button and back button, the questions menu and the location list's back button and menu
    /// each ask first; Yes ends the session on the phone and the server.</summary>
    [Fact]
    public void LogOutAsksThenEndsTheSessionOnPhoneAndServer()
    {
        using var phone = new Phone();
        phone.LogIn();
        Assert.Contains("[sheet] Would you like to log out? [Yes | No]", phone.Do("tap LOGOUT"));
        Assert.Contains("page HomePage", phone.Do("answer No"));
        Assert.Empty(Events(phone, "logout"));

        phone.Do("tap LOGOUT");
        Assert.Contains("page LoginPage", phone.Do("answer Yes"));
        Assert.Equal("casey", Assert.Single(Events(phone, "logout")).User);
        Assert.DoesNotContain("Authorization", File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json")));
        // GPS tracking ends with the session.
        phone.Do("wait 600");
        Assert.Empty(Events(phone, "gps"));

        foreach (var logOut in new[] { "back", "tap NEW RECORD|tap MENU|answer Logout" })
        {
            phone.LogIn();
            Assert.Contains("[sheet] Would you like to log out? [Yes | No]", phone.Do(logOut.Split('|')));
            Assert.Contains("page LoginPage", phone.Do("answer Yes"));
        }
        phone.LogIn("lou", "table123");
        Assert.Contains("[sheet] Would you like to log out? [Yes | No]", phone.Do("back"));
        Assert.Contains("page LocationListPage", phone.Do("answer No"));
        Assert.Contains("[sheet] Would you like to log out? [Yes | No]", phone.Do("tap Logout"));
        Assert.Contains("page LoginPage", phone.Do("answer Yes"));
        Assert.Equal(new[] { "casey", "casey", "casey", "lou" }, Events(phone, "logout").Select(e => e.User));
    }

    [Fact]
    public void GpsTrackingPostsThePhonesPositionEveryTenMinutes()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Do("gps 40.2 -74.9", "wait 540");
        Assert.Empty(Events(phone, "gps"));

        phone.Do("wait 60");
        var gps = Assert.Single(Events(phone, "gps"));
        Assert.Equal(("casey", 40.2, -74.9), (gps.User, (double)gps.Body["Latitude"], (double)gps.Body["Longitude"]));
        Assert.Equal(0, Count(phone.Do("tap Diagnostics"), "Unsent"));
    }

    [Fact]
    public void ReportsListsTheServersReportsAndShowsTheChosenOne()
    {
        using var phone = new Phone();
        phone.LogIn();
        Assert.Contains("[sheet] Choose Report [Daily Summary | My Doors]", phone.Do("tap REPORTS"));
        Assert.Contains("page HomePage", phone.Do("back"));

        phone.Do("tap REPORTS");
        var screen = phone.Do("answer Daily Summary");
        Assert.Contains("page ReportsPage: Reports", screen);
        Assert.Contains($"web: \nlabel: Daily Summary\nlabel: {DateTime.Today:yyyy-MM-dd}\nlabel: Canvasser | Knocks | Surveys | Approved payments\n", screen);
    }

    [Fact]
    public void OfflineRequestsQueueShowInDiagnosticsAndReplayWhenTheNetworkReturns()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Do("net off", "gps 41.5 -75.5", "wait 600");
        var screen = phone.Do("tap Diagnostics");
        Assert.Equal((1, 1, 1), (Count(screen, "GPS"), Count(screen, "Login"), Count(screen, "Unsent")));
        // Sync needs the network.
        Assert.Equal(1, Count(phone.Do("tap SYNC"), "Unsent"));
        Assert.Empty(Events(phone, "gps"));

        Assert.Equal(0, Count(phone.Do("net on"), "Unsent"));
        var gps = Assert.Single(Events(phone, "gps"));
        Assert.Equal((41.5, -75.5), ((double)gps.Body["Latitude"], (double)gps.Body["Longitude"]));

        // A logout made offline reaches the server once the network returns, wherever the app is.
        phone.Do("back", "net off", "tap LOGOUT", "answer Yes");
        Assert.Empty(Events(phone, "logout"));
        phone.Do("net on");
        Assert.Equal("casey", Assert.Single(Events(phone, "logout")).User);
    }

    [Fact]
    public void WithoutATokenTheServerKnowsReportsAreEmptyAndQueuedRequestsAreDropped()
    {
        using var phone = new Phone();
        phone.LogIn();
        phone.Do("net off", "wait 600");
        // The server forgets its tokens, as after a restart: every call now gets 401.
        lock (phone.State) phone.State.Tokens.Clear();

        // A 4xx answer marks a queued request sent: it is not tried again.
        Assert.Equal(0, Count(phone.Do("tap Diagnostics", "net on"), "Unsent"));
        Assert.Empty(Events(phone, "gps"));

        phone.Do("back", "tap REPORTS");
        var screen = phone.Do("answer My Doors");
        Assert.Contains("page ReportsPage", screen);
        Assert.EndsWith("web: \n", screen);
    }

    [Fact]
    public void SendLogsNeedsTheNetworkThenMailsTheZippedLogs()
    {
        using var phone = new Phone();
        phone.LogIn("lou", "table123");
        phone.Do("net off");
        Assert.Contains("[alert] Notification: Internet access is required for sending logs. [OK]", phone.Do("tap Send Logs"));
        phone.Do("answer OK", "net on");

        Assert.Contains("popup SendLogsPopup", phone.Do("tap Send Logs"));
        Assert.Contains("[disabled]", phone.Do("tap OK"));
        phone.Do("type Message The map froze");
        var screen = phone.Do("tap OK");
        Assert.Contains(" subject: Send log files ", screen);
        Assert.Contains("[email] body: The map froze", screen);
        Assert.Contains("[alert] Logs sent: Logs sent successfully. [OK]", screen);
        Assert.DoesNotContain("popup SendLogsPopup", phone.Do("answer OK"));

        var zip = Assert.Single(Directory.GetFiles(Path.Combine(phone.DataDirectory, "files", "Zips"), "*.zip"));
        Assert.Contains("[email] attachment: " + Path.GetFileName(zip), screen);
        using var archive = ZipFile.OpenRead(zip);
        using var log = new StreamReader(Assert.Single(archive.Entries).Open());
        Assert.Contains("Login Button Clicked", log.ReadToEnd());
    }
}
