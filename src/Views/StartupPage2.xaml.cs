/*
 * Registers this device for one property and user. SaveUser validates the entries, then sends the
 * code and username with today's date to Igemsdata.PropertyList. Only an authorised reply makes it
 * write PropertyCode, PropertyID, Username and Userpin to Preferences, the keys LoginPage reads to
 * check the PIN and restore the login.
 */
using System.Xml;

namespace galbedex.Views;

public partial class StartupPage2 : ContentPage
{
    public StartupPage2()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Checks the entries, asks the server whether the user is authorised for the property code,
    /// then saves the credentials and opens the login page.
    /// </summary>
    async void SaveUser(object sender, EventArgs e)
    {
        string code = PropertyCode.Text;
        string user = Username.Text;
        string newP = NewPin.Text;
        string repeatP = RepeatPin.Text;

        // All problems are gathered before one alert. For example, a blank code and username give
        // "Enter Property Code.\nEnter Username.\n" followed by whatever NewPinErrors returns, and
        // any nonempty text stops the save.
        string errors = "";

        if (string.IsNullOrEmpty(code))
        {
            errors += "Enter Property Code.\n";
        }

        if (string.IsNullOrEmpty(user))
        {
            errors += "Enter Username.\n";
        }

        errors += CommonCode.NewPinErrors(newP, repeatP);

        if (errors != "")
        {
            await DisplayAlertAsync("Input Error", errors, "OK");
            return;
        }

        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        string result = await Igemsdata.PropertyList(code, user, DateTime.Today.ToString("yyyy-MM-dd"));

        // PropertyList returns "unauthorised" or "servererror" in place of XML when it fails.
        XmlDocument xmlList = new XmlDocument();
        try
        {
            xmlList.LoadXml(result);
        }
        catch
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(result == "unauthorised" ? result : "servererror"), "OK");
            return;
        }

        XmlNode authorised = xmlList.SelectSingleNode("//user/authorised");
        // A parsed reply whose authorised element is missing, or holds anything other than exactly
        // "true" (such as "True"), counts as unauthorised, and nothing is saved.
        if (authorised == null || authorised.InnerText != "true")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError("unauthorised"), "OK");
            return;
        }

        Preferences.Set("PropertyCode", code);
        // With no //Property/ID the ID is stored as "0"; with several Property elements the first
        // in document order is kept.
        Preferences.Set("PropertyID", xmlList.SelectSingleNode("//Property/ID")?.InnerText ?? "0");
        Preferences.Set("Username", user);
        Preferences.Set("Userpin", newP);

        App.StatusDate = DateTime.Today;
        await Navigation.PushAsync(new LoginPage());
    }
}
