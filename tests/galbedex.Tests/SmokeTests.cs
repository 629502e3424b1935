// Smoke test: the app starts through the phone stand-in and its first move works.
using galbedex.Views;

namespace galbedex.Tests;

[Collection("phone")]
public class SmokeTests
{
    readonly PhoneFixture phone;

    public SmokeTests(PhoneFixture phone) => this.phone = phone;

    [Fact]
    public void Start_shows_StartupPage_and_Continue_opens_the_credentials_page()
    {
        var screen = phone.StartFresh();
        Assert.StartsWith("== StartupPage ==", screen);
        Assert.Contains("Welcome to", screen);
        Assert.Contains("[Continue]", screen);

        screen = phone.Do("tap Continue");
        Assert.StartsWith("== StartupPage2", screen);
        Assert.IsType<StartupPage2>(phone.CurrentPage);
    }
}
