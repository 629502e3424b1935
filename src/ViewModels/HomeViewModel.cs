/*
 * Loads the home counts as soon as the model is built. The constructor starts FetchCounts, which
 * stops with an alert when App.NetworkStatus is false and otherwise awaits Igemsdata.HomeCounts
 * with IsLoading set around the wait. A null reply or one of the three error strings shows
 * CommonCode.ConnError's text; any other reply fills the four count properties.
 */
using System;
using Microsoft.Maui.ApplicationModel;

namespace galbedex.ViewModels
{
    /// <summary>
    /// The home page's four counts for App.StatusDate: arrivals, departures, stay-overs and
    /// provisional bookings.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        int arrivals;
        int departures;
        int stayOvers;
        int provisional;
        bool isLoading;

        public int Arrivals { get { return arrivals; } set { SetProperty(ref arrivals, value); } }
        public int Departures { get { return departures; } set { SetProperty(ref departures, value); } }
        public int StayOvers { get { return stayOvers; } set { SetProperty(ref stayOvers, value); } }
        public int Provisional { get { return provisional; } set { SetProperty(ref provisional, value); } }
        public bool IsLoading { get { return isLoading; } set { SetProperty(ref isLoading, value); } }

        public HomeViewModel()
        {
            Title = App.Title;
            // The call is not awaited, so the constructor returns at once. The counts change
            // later, when the reply arrives, and each change raises PropertyChanged.
            FetchCounts();
        }

        /// <summary>
        /// async void; the counts arrive as "arrivals/departures/stayovers/provisional".
        /// </summary>
        public async void FetchCounts()
        {
            if (!App.NetworkStatus)
            {
                await App.Current.MainPage.DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
                return;
            }

            IsLoading = true;
            string result = await Igemsdata.HomeCounts();
            IsLoading = false;

            if (result == null || result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }

            // The reply is read by position: "3/2/5/1" gives Arrivals 3, Departures 2, StayOvers 5
            // and Provisional 1.
            string[] counts = result.Split('/');
            Arrivals = Convert.ToInt32(counts[0]);
            Departures = Convert.ToInt32(counts[1]);
            StayOvers = Convert.ToInt32(counts[2]);
            Provisional = Convert.ToInt32(counts[3]);
        }
    }
}
