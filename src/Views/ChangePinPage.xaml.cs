/*
 * Lets the user replace the PIN stored in Preferences under "Userpin": it checks the current PIN,
 * adds CommonCode's checks on the new and repeated PIN, and on success saves it and opens
 * LoginPage.
 */
using System;
using Microsoft.Maui.Controls;

namespace galbedex.Views
{
    public partial class ChangePinPage : ContentPage
    {
        public ChangePinPage()
        {
            InitializeComponent();
        }

        private void SavePin(object sender, EventArgs e)
        {
            var storedPin = Microsoft.Maui.Storage.Preferences.Get("Userpin", "");

            string oldP = OldPin.Text;
            string newP = NewPin.Text;
            string repeatP = RepeatPin.Text;

            // Messages are collected so one alert lists every problem.
            string errors = "";

            if (string.IsNullOrEmpty(oldP))
            {
                errors += "Enter current PIN.\n";
            }
            else if (oldP != storedPin)
            {
                errors += "The current PIN is incorrect.\n";
            }

            // New-PIN checks run even when the current PIN failed.
            errors += CommonCode.NewPinErrors(newP, repeatP);

            if (errors != "")
            {
                DisplayAlertAsync("Input Error", errors, "OK");
                // Leaves the stored PIN unchanged when any check failed.
                return;
            }

            Microsoft.Maui.Storage.Preferences.Set("Userpin", newP);
            Navigation.PushAsync(new LoginPage());
        }
    }
}
