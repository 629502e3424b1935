// Igemsdata's own rules against the hotel server stand-in: the ServerAddress setting, a refused reply and
// an unreachable server.
using Microsoft.Maui.Storage;

namespace galbedex.Tests;

[Collection("phone")]
public class IgemsdataTests
{
    /// <summary>
    /// The collection's shared fixture; its ServerAddress is the value the finally block below puts
    /// back.
    /// </summary>
    readonly PhoneFixture phone;

    public IgemsdataTests(PhoneFixture phone) => this.phone = phone;

    [Fact]
    public async Task Calls_go_to_the_ServerAddress_setting_and_an_unreachable_one_gives_servererror()
    {
        // The in-process server is reached first, so the seed's guest house name comes back before
        // the setting is changed.
        Assert.Contains("<GuestHouse>Seaview Guest House</GuestHouse>", await Igemsdata.PropertyList("DEMO", "manager", "2026-01-01"));
        try
        {
            // Port 1 on loopback has no listener, so each call below fails to connect and returns
            // "servererror" rather than throwing.
            Preferences.Set("ServerAddress", "http://127.0.0.1:1/mobile/");
            Assert.Equal("servererror", await Igemsdata.Search("Smith"));
            Assert.Equal("servererror", await Igemsdata.HomeCounts());
            Assert.Equal("servererror", await Igemsdata.StaticData());
            Assert.Equal("servererror", await Igemsdata.PropertyList("DEMO", "manager", "2026-01-01"));
        }
        finally
        {
            // This runs even when an assertion throws, so later tests in the collection still
            // reach the server.
            Preferences.Set("ServerAddress", phone.ServerAddress);
        }
    }

    [Fact]
    public async Task A_reply_without_success_true_gives_unauthorised()
    {
        // The server does not accept this code, so each call below returns "unauthorised". DEMO is
        // put back in finally.
        App.PropertyCode = "NOSUCHCODE";
        try
        {
            Assert.Equal("unauthorised", await Igemsdata.Search("Smith"));
            Assert.Equal("unauthorised", await Igemsdata.DeleteBlock("1"));
            Assert.Equal("unauthorised", await Igemsdata.StaticData());
        }
        finally
        {
            App.PropertyCode = "DEMO";
        }
    }
}
