using Xunit;

public class LoginTests
{
    [Fact]
    public void NewGuestReachesTheMainMenu()
    {
        using (Behind b = new Behind())
        {
            b.NewGuest("Tester");
            Assert.Equal("Tester", ParseManager.Instance.GetPlayerName());
        }
    }
}
