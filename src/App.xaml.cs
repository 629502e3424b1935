/*
 * Holds app-wide state that pages read and write through static members: a connectivity flag, a
 * theme flag, lookup lists, and the current property, user and booking identifiers. The
 * constructor applies the saved theme preference. The connectivity handler is attached in OnStart
 * and OnResume and detached in OnSleep, so NetworkStatus follows changes only while the app is in
 * the foreground. Each Show handler replaces MainPage with a new NavigationPage around one page,
 * so no earlier page stays on a back stack.
 */
using galbedex.Views;
using Microsoft.Maui.Networking;
using System.Collections.ObjectModel;

namespace galbedex
{
    public partial class App : Application
    {

        /*THEME*/
        public static bool NetworkStatus = true;
        /// <summary>
        /// NetworkStatus above starts true, so the app counts as online until a connectivity event
        /// says otherwise. CurrentTheme mirrors the "CurrentTheme" preference as read in the
        /// constructor.
        /// </summary>
        public static bool CurrentTheme = false;

        /// <summary>
        /// These backing fields start null and nothing here fills them, so a caller must assign the
        /// matching property before reading or binding to it.
        /// </summary>
        private static ObservableCollection<string> _country;
        private static ObservableCollection<string> _state;
        private static ObservableCollection<string> _agent;
        private static ObservableCollection<string> _roomname;
        private static ObservableCollection<string> _roomtype;
        private static ObservableCollection<string> _rateplans;
        private static ObservableCollection<string> _expenses;

        /// <summary>
        /// Session values shared across pages; nothing in this class sets or clears them.
        /// </summary>
        public static string PropertyCode;
        public static int PropertyID;
        public static string Username;
        public static string Title;
        public static int BookingStatus;
        public static string resID;
        public static string GuestRoomID;
        public static string roleid;

        public App()
        {
            InitializeComponent();

            // Preferences.Get returns false when the key was never saved, so a first launch gets
            // Unspecified, which follows the system theme rather than forcing light.
            if (Preferences.Get("CurrentTheme", false))
            {
                CurrentTheme = true;
                Application.Current.UserAppTheme = AppTheme.Dark;
            }
            else
            {
                CurrentTheme = false;
                Application.Current.UserAppTheme = AppTheme.Unspecified;
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var networkAccess = e.NetworkAccess;
            // Only NetworkAccess.Internet counts as online; Local, ConstrainedInternet, None and
            // Unknown all set the flag false. The paired checks change the flag only when the
            // state actually differs.
            if (networkAccess == NetworkAccess.Internet && NetworkStatus == false)
            {
                NetworkStatus = true;
            }
            else if (networkAccess != NetworkAccess.Internet && NetworkStatus == true)
            {
                NetworkStatus = false;
            }
        }

        public static ObservableCollection<string> Countries
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value; 
            }
        }

        public static ObservableCollection<string> States
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public static ObservableCollection<string> Agents
        {
            get
            {
                return _agent;
            }
            set
            {
                _agent = value;
            }
        }

        public static ObservableCollection<string> RoomNames
        {
            get
            {
                return _roomname;
            }
            set
            {
                _roomname = value;
            }
        }

        public static ObservableCollection<string> RoomTypes
        {
            get
            {
                return _roomtype;
            }
            set
            {
                _roomtype = value;
            }
        }

        public static ObservableCollection<string> RatePlans
        {
            get
            {
                return _rateplans;
            }
            set
            {
                _rateplans = value;
            }
        }

        public static ObservableCollection<string> Expenses
        {
            get
            {
                return _expenses;
            }
            set
            {
                _expenses = value;
            }
        }

        /// <summary>
        /// Left at DateTime.MinValue until some caller assigns it.
        /// </summary>
        public static DateTime StatusDate { get; set; }

        protected override void OnStart()
        {
            // OnStart and OnResume each add the handler and OnSleep removes it. Changes made while
            // asleep are missed, so the flag can be stale after resume until the next event.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        protected override void OnSleep()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        protected override void OnResume()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void ShowAvailability(object sender, EventArgs e)
        {
            this.MainPage = new NavigationPage(new AvailabilityPage());
        }

        private void ShowHome(object sender, EventArgs e)
        {
            this.MainPage = new NavigationPage(new HomePage());
        }

        private void ShowSearch(object sender, EventArgs e)
        {
            this.MainPage = new NavigationPage(new SearchPage());
        }

        private void ShowBook(object sender, EventArgs e)
        {
            // "-select-" is the placeholder room, so a new booking opens with no room chosen and
            // today's date.
            string selectedRoom = "-select-";
            DateTime curDate = DateTime.Today;
            this.MainPage = new NavigationPage(new BookPage(selectedRoom, curDate));
        }

        private void ShowMore(object sender, EventArgs e)
        {
            this.MainPage = new NavigationPage(new MoreOptionsPage());
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            // The first window shows AppShell; the Show handlers later replace MainPage with a
            // single-page NavigationPage.
            return new Window(new AppShell());
        }
    }
}
