/*
 * Applies the stored theme on startup, then sends users with a saved username straight to the
 * login page, while new users continue to the second startup page.
 */
namespace galbedex.Views;

public partial class StartupPage : ContentPage
{
    public StartupPage()
    {
        InitializeComponent();

        // Apply app theme
        Application.Current.UserAppTheme = (App.CurrentTheme == false ? AppTheme.Light : AppTheme.Dark);

        // A missing preference returns an empty string, so first-time users stay here.
        if (Preferences.Get("Username", "") != "")
        {
            App.StatusDate = DateTime.Today;
            // Not awaited, since a constructor cannot await.
            Navigation.PushAsync(new LoginPage());
        }
    }

    protected async void SubmitUser(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new StartupPage2());
    }
}
