/*
 * Settings page with a fixed menu and a theme switch. Each menu row opens another page, chosen by
 * the row's Id. The switch starts from App.CurrentTheme. Toggling it writes the flag back, stores
 * it under "CurrentTheme" in Preferences and applies it to the running app.
 */
using galbedex.Models;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Xaml;

namespace galbedex.Views
{
    public partial class MoreOptionsPage : ContentPage
    {
        readonly List<HomeMenuItem> menuItems;

        public MoreOptionsPage()
        {
            InitializeComponent();

            Title = "More Options";

            // True means dark theme, as SwitchStateChanged maps it.
            SwitchTheme.IsToggled = App.CurrentTheme;

            // These Ids must match the cases in OnItemSelected; renumbering one requires updating
            // the other.
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = 0, Title = "Change PIN" },
                new HomeMenuItem {Id = 1, Title = "Reset iGEMS Mobile" },
                new HomeMenuItem {Id = 2, Title = "About iGEMS Mobile" },
            };

            ListViewMenu.ItemsSource = menuItems;
        }

        async void OnItemSelected(object sender, EventArgs args)
        {
            // The sender's BindingContext must be a HomeMenuItem or the cast throws; an unmatched
            // Id pushes nothing.
            switch(((HomeMenuItem)((BindableObject)sender).BindingContext).Id)
            {
                case 0:
                    await Navigation.PushAsync(new ChangePinPage());
                    break;
                case 1:
                    await Navigation.PushAsync(new ResetView());
                    break;
                case 2:
                    await Navigation.PushAsync(new AboutPage());
                    break;
            }
            // Clearing the selection lets the same row be chosen again.
            ListViewMenu.SelectedItem = null;
        }


        void SwitchStateChanged(object sender, ToggledEventArgs e)
        {
            App.CurrentTheme = SwitchTheme.IsToggled;

            // UpdateUserPreferences
            Preferences.Set("CurrentTheme", App.CurrentTheme);

            // UpdateTheme
            Application.Current.UserAppTheme = App.CurrentTheme ? AppTheme.Dark : AppTheme.Light;
        }
    }
}
