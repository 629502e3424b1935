using System.Collections.ObjectModel;
using System.Xml;
using galbedex.ViewModels;

namespace galbedex.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        InitializeComponent();
        BindingContext = new LoginViewModel();
    }

    /// <summary>
    /// The PIN is checked against the saved one; the saved login and the status, agent and country
    /// lists are then loaded before the property list opens.
    /// </summary>
    async void LoginClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(Pin.Text) || Pin.Text != Preferences.Get("Userpin", ""))
        {
            Pin.Text = "";
            await DisplayAlertAsync("Input Error", "The PIN is incorrect.", "OK");
            return;
        }

        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        App.PropertyCode = Preferences.Get("PropertyCode", "");
        App.Username = Preferences.Get("Username", "");

        string result = await Igemsdata.StaticData();

        // StaticData returns "unauthorised" or "servererror" in place of XML when it fails.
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

        App.States = new ObservableCollection<string>();
        foreach (XmlNode item in xmlList.GetElementsByTagName("State"))
        {
            App.States.Add(item.InnerText);
        }
        App.Agents = new ObservableCollection<string>();
        foreach (XmlNode item in xmlList.GetElementsByTagName("AgentName"))
        {
            App.Agents.Add(item.InnerText);
        }
        App.Countries = new ObservableCollection<string>();
        foreach (XmlNode item in xmlList.GetElementsByTagName("Country"))
        {
            App.Countries.Add(item.InnerText);
        }

        Pin.Text = "";
        await Navigation.PushAsync(new PropertiesView());
    }
}
