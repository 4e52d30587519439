namespace TalviBex.Tests;

public class LoginTests
{
    [Fact]
    public void StartShowsLoginPageAndAnEmptyOrWrongPasswordIsRefused()
    {
        using var phone = new Phone();
        Assert.Contains("page LoginPage", phone.Screen);

        var screen = phone.Do("type Username casey", "tap LOGIN");
        Assert.Contains("[alert] Login error: Please enter a valid username/password", screen);

        screen = phone.Do("answer OK");
        Assert.DoesNotContain("[alert]", screen);
        Assert.Contains("page LoginPage", screen);

        screen = phone.Do("type Password walk124", "tap LOGIN");
        Assert.Contains("[toast] Login Error. Login failed", screen);
        Assert.Contains("page LoginPage", screen);
        lock (phone.State)
        {
            Assert.Empty(phone.State.Tokens);
            Assert.Empty(phone.State.Events);
        }
    }
}
