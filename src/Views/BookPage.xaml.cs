/*
 * Shows options for one room and start date, and passes both on to a new-booking or new-block
 * page. Both handlers check App.NetworkStatus first and show an alert instead of navigating when
 * offline.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace galbedex.Views
{
    public partial class BookPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor so both handlers pass the same room and date forward.
        /// </summary>
        string roomname;
        DateTime fromdate;

        public BookPage(string RoomName, DateTime FromDate)
        {
            InitializeComponent();

            Title = App.Title;
            roomname = RoomName;
            fromdate = FromDate;

            // role based permission control
            if (App.roleid == "staff" || App.roleid == "advanced staff")
            {
                Booking.IsEnabled = false;
                Block.IsEnabled = false;
            }

        }

        private void AddBooking(object sender, EventArgs e)
        {
            if (!App.NetworkStatus)
            {
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
                return;
            }
            Navigation.PushAsync(new NewBookingPage("0", "0", "NEW", roomname, fromdate));
        }

        private void AddBlock(object sender, EventArgs e)
        {
            if (!App.NetworkStatus)
            {
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
                return;
            }
            // Takes the same fixed arguments and stored values as AddBooking, but opens the block
            // page.
            Navigation.PushAsync(new NewBlockPage("0", "0", "NEW", roomname, fromdate));
        }
    }
}
