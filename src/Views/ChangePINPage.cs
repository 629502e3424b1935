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

            string errors = "";

            if (string.IsNullOrEmpty(oldP))
            {
                errors += "Enter current PIN.\n";
            }
            else if (oldP != storedPin)
            {
                errors += "The current PIN is incorrect.\n";
            }

            if (string.IsNullOrEmpty(newP))
            {
                errors += "Enter new PIN.\n";
            }
            else if (newP.Length != 4)
            {
                errors += "New PIN must be 4 digits.\n";
            }
            else if (string.IsNullOrEmpty(repeatP))
            {
                errors += "Enter Repeat PIN.\n";
            }
            else if (newP != repeatP)
            {
                errors += "New PIN must match Repeat PIN.\n";
            }

            if (errors != "")
            {
                DisplayAlertAsync("Input Error", errors, "OK");
                return;
            }

            Microsoft.Maui.Storage.Preferences.Set("Userpin", newP);
            Navigation.PushAsync(new LoginPage());
        }
    }
}
