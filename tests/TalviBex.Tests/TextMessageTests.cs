/*
 * Tests the text-message thread a canvasser opens for a subject's phone number, either from a walk
 * list address or from the survey's menu. Each test drives its own Phone with text commands and
 * compares the screen with the chat the server state holds for that number. OpenAnnsThread logs in
 * and opens the thread for 12 Main St's first number, and Thread reads that number's stored
 * messages. A thread is opened first, then sends, refreshes and offline attempts follow.
 */
using TalviBex.Server;

namespace TalviBex.Tests;

public class TextMessageTests
{
    /// <summary>Casey opens Ann Lee's thread from the walk list details of 12 Main St.</summary>
    private static string OpenAnnsThread(Phone phone)
    {
        phone.LogIn();
        phone.Do("tap MY WALKLIST", "tap 12 Main St");
        Assert.Contains("[sheet] Choose a number: [2155550101 | 2155550100]", phone.Do("tap TEXT"));
        return phone.Do("answer 2155550101");
    }

    private static List<TextMessage> Thread(Phone phone)
    {
        // The lock is taken on phone.State as at every other access in these tests. ToList returns
        // a separate list, so later sends do not change a count already taken.
        lock (phone.State) return phone.State.Chats[ServerState.PhoneKey("2155550101")].ToList();
    }

    [Fact]
    public void OpenThreadShowsHistoryFromServerAndRefreshAndBackWork()
    {
        using var phone = new Phone();
        var screen = OpenAnnsThread(phone);
        Assert.Contains("page TextMessagePopup", screen);
        Assert.Contains("label: 2155550101", screen);
        Assert.Contains("item Walklist: Hi Ann, thanks for talking with us about the parks levy today! | 06/01/2024 14:03:07 | delivered", screen);
        Assert.Contains("item Walklist: Happy to help. When is the next volunteer meeting?", screen);

        // The message goes straight into the server's thread, so its appearing only after Refresh
        // shows that the popup reads the server again instead of keeping its first load.
        lock (phone.State)
            phone.State.Chats[ServerState.PhoneKey("2155550101")].Add(new TextMessage { Id = "SM9", From = "2155550101", To = "+12155550199", DateSent = "06/02/2024 09:00:00", Body = "See you Thursday", Status = "received" });
        Assert.Contains("item Walklist: See you Thursday | 06/02/2024 09:00:00 | received", phone.Do("tap Refresh"));

        Assert.Contains("page WalklistDetailsPage: 12 Main St", phone.Do("tap Back"));

        // The questions menu opens the survey subject's thread too.
        phone.Do("tap START SURVEY", "tap MENU");
        // The menu's Message entry offers the same two numbers as the walk list's TEXT button.
        Assert.Contains("[sheet] Choose a number: [2155550101 | 2155550100]", phone.Do("answer Message"));
        screen = phone.Do("answer 2155550101");
        Assert.Contains("page TextMessagePopup", screen);
        Assert.Contains("item Walklist: See you Thursday", screen);
    }

    [Fact]
    public void SendStoresAPresetOnTheServerAndRefusesEmptySendsAndOfflineSendsRefreshesAndOpenings()
    {
        using var phone = new Phone();
        OpenAnnsThread(phone);
        Assert.Contains("[toast] Please enter a message", phone.Do("tap Send"));
        // The empty send never reached the server: the thread still holds only its 2 existing
        // messages.
        Assert.Equal(2, Thread(phone).Count);

        // The script's predefined texts fill the message.
        Assert.Contains("[sheet] Choose a message [Thanks for talking with us today! | Here are the levy facts: ", phone.Do("tap Presets"));
        // The chosen preset fills the entry followed by a line break.
        Assert.Contains("entry [Enter message...]: Can we count on your vote on Nov 5?\n", phone.Do("answer Can we count on your vote on Nov 5?"));
        var screen = phone.Do("tap Send");
        Assert.Contains("item Walklist: Can we count on your vote on Nov 5? |", screen);
        Assert.Contains("entry [Enter message...]: \n", screen);
        var sent = Thread(phone).Last();
        Assert.Equal(("Can we count on your vote on Nov 5?", "2155550101", "+12155550199"), (sent.Body, sent.To, sent.From));

        phone.Do("net off", "type Enter message... Are you there?");
        Assert.Contains("[toast] Error: Check network connection.", phone.Do("tap Send"));
        // Still 3 messages: the 2 existing ones plus the sent preset, so the offline text was not
        // stored.
        Assert.Equal(3, Thread(phone).Count);

        // Offline the thread shown stays as it is, and no other thread opens.
        screen = phone.Do("tap Refresh");
        Assert.Contains("[toast] Error: Check network connection.", screen);
        Assert.Contains("item Walklist: Can we count on your vote on Nov 5? |", screen);
        screen = phone.Do("tap Back", "tap TEXT", "answer 2155550100");
        Assert.Contains("[toast] Error: Check network connection.", screen);
        Assert.Contains("page WalklistDetailsPage: 12 Main St", screen);
    }
}
