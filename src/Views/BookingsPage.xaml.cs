/*
 * Shows a titled list page for one booking status and opens a booking's detail page when an item
 * is tapped. The constructor turns a numeric status into a title and shows the app-wide status
 * date, while the tap handler reads the tapped item's binding context.
 */
using System;
using galbedex.ViewModels;
using galbedex.Models;


namespace galbedex.Views
{
    public partial class BookingsPage : ContentPage
    {
        readonly string StrStatus;

        public BookingsPage(Int32 bookingStatus)
        {
            InitializeComponent();

            // Only codes 1 to 4 set a title; any other value leaves StrStatus null.
            switch (bookingStatus)
            {
                case 1:
                    StrStatus = "Arrivals";
                    break;
                case 2:
                    StrStatus = "Departures";
                    break;
                case 3:
                    StrStatus = "Stay Overs";
                    break;
                case 4:
                    StrStatus = "Provisional";
                    break;
            }

            TitleStatus.Text = StrStatus;
            TitleDate.Text = App.StatusDate.ToString("dd MMM yyyy");

        }

        public async void OnItemSelected(object sender, EventArgs args)
        {
            Activity.IsRunning = true;

            // The tapped element's BindingContext must be a BookingItems, or this cast throws.
            BookingItems note = (BookingItems)((BindableObject)sender).BindingContext;
            
            // The "No ref" marker means nothing stands behind the calendar entry, so only an alert
            // is shown.
            if (note.BookingRef == "No ref") {
                await DisplayAlertAsync("Alert", "There is no booking related to this OTA calendar event.", "OK");
            }
            else {
                await Navigation.PushAsync(new BookingDetailPage(note.Id, 0));
            }

            // Reached once the alert is dismissed or the push completes, so the indicator spins
            // until then.
            Activity.IsRunning = false;
        }

        private void ShowHelp(object sender, EventArgs e)
        {
            string strHelp = "";

            strHelp = strHelp + "Tap a booking to view full details.\n";

            DisplayAlertAsync("Info", strHelp, "OK");
        }

    }
}
