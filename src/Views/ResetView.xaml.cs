/*
 * Clears the saved theme, property and user preferences and opens the startup page, with the reset
 * button shown only while its switch is on.
 */
namespace galbedex.Views;

public partial class ResetView : ContentPage
{
	public ResetView()
	{
		InitializeComponent();
	}

    private void ResetClicked(object sender, EventArgs e)
    {
        Preferences.Set("CurrentTheme", false);
        // Also cleared in memory, so the running app matches the saved theme.
        App.CurrentTheme = false;
        Preferences.Set("PropertyCode", "");
        // Unlike the other text values, PropertyID resets to "0" rather than empty.
        Preferences.Set("PropertyID", "0");
        Preferences.Set("Username", "");
        Preferences.Set("Userpin", "");

        Navigation.PushAsync(new StartupPage());
    }

    private void SwitchStateChanged(object sender, ToggledEventArgs e)
    {
        if (SwitchReset.IsToggled == true)
        {
            ResetButton.IsVisible = true;
            return;
        }

        ResetButton.IsVisible = false;
    }
}
