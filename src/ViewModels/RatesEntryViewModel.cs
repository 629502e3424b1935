using System;
using System.Collections.ObjectModel;
using galbedex.Models;


namespace galbedex.ViewModels
{
    /// <summary>
    /// Holds one day's rates and restrictions for RatesEntryPage, which edits them and sends them
    /// with RateUpdate.
    /// </summary>
    public class RatesEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// One row per adult occupancy; the page reads AdultRate of each row in list order.
        /// </summary>
        public ObservableCollection<RatesItems> AdultRates { get; set; } = new ObservableCollection<RatesItems>();

        // Dates are kept as yyyy-MM-dd: RateUpdate sends them unchanged and SaveClicked parses them.
        string from_date = "";
        public string From_date
        {
            get { return from_date; }
            set { SetProperty(ref from_date, value); }
        }

        string to_date = "";
        public string To_date
        {
            get { return to_date; }
            set { SetProperty(ref to_date, value); }
        }

        string rateplanname = "";
        public string RatePlanName
        {
            get { return rateplanname; }
            set { SetProperty(ref rateplanname, value); }
        }

        bool cbmon, cbtue, cbwed, cbthu, cbfri, cbsat, cbsun;
        public bool CbMon { get { return cbmon; } set { SetProperty(ref cbmon, value); } }
        public bool CbTue { get { return cbtue; } set { SetProperty(ref cbtue, value); } }
        public bool CbWed { get { return cbwed; } set { SetProperty(ref cbwed, value); } }
        public bool CbThu { get { return cbthu; } set { SetProperty(ref cbthu, value); } }
        public bool CbFri { get { return cbfri; } set { SetProperty(ref cbfri, value); } }
        public bool CbSat { get { return cbsat; } set { SetProperty(ref cbsat, value); } }
        public bool CbSun { get { return cbsun; } set { SetProperty(ref cbsun, value); } }

        string childrate = "";
        public string ChildRate
        {
            get { return childrate; }
            set { SetProperty(ref childrate, value); }
        }

        string infantrate = "";
        public string InfantRate
        {
            get { return infantrate; }
            set { SetProperty(ref infantrate, value); }
        }

        string percentage = "";
        public string Percentage
        {
            get { return percentage; }
            set { SetProperty(ref percentage, value); }
        }

        // The closed flags are sent as bool.ToString(), i.e. "True" or "False".
        bool closed_room, closed_on_arrival, closed_on_departure;
        public bool Closed_room { get { return closed_room; } set { SetProperty(ref closed_room, value); } }
        public bool Closed_on_arrival { get { return closed_on_arrival; } set { SetProperty(ref closed_on_arrival, value); } }
        public bool Closed_on_departure { get { return closed_on_departure; } set { SetProperty(ref closed_on_departure, value); } }

        string minimumstay = "0", minimumstay_arrival = "0", maximumstay = "0", maximumstay_arrival = "0", exactstay = "0", exactstay_arrival = "0";
        public string Minimumstay { get { return minimumstay; } set { SetProperty(ref minimumstay, value); } }
        public string Minimumstay_arrival { get { return minimumstay_arrival; } set { SetProperty(ref minimumstay_arrival, value); } }
        public string Maximumstay { get { return maximumstay; } set { SetProperty(ref maximumstay, value); } }
        public string Maximumstay_arrival { get { return maximumstay_arrival; } set { SetProperty(ref maximumstay_arrival, value); } }
        public string Exactstay { get { return exactstay; } set { SetProperty(ref exactstay, value); } }
        public string Exactstay_arrival { get { return exactstay_arrival; } set { SetProperty(ref exactstay_arrival, value); } }

        /// <summary>
        /// Takes the values in the order RatesEntryPage's constructor passes them. _FromDate must
        /// parse with Convert.ToDateTime (the page has already done so).
        /// </summary>
        public void FetchRate(string rateID, string RatePlan, string _FromDate, int MaxOccupancy, string _Minimumstay_arrival, string _Minimumstay, string _Maximumstay_arrival, string _Maximumstay, string _Exactstay_arrival, string _Exactstay, string _Closed_on_arrival, string _Closed_on_departure, string _Closed_room, string _Percentage, string _InfantRate, string _ChildRate, string _RateString)
        {
            RatePlanName = RatePlan;

            // Both dates start on the row's day, matching the pickers.
            From_date = Convert.ToDateTime(_FromDate).ToString("yyyy-MM-dd");
            To_date = From_date;

            // Nothing narrows the days at start, so every weekday is ticked.
            CbMon = CbTue = CbWed = CbThu = CbFri = CbSat = CbSun = true;

            ChildRate = _ChildRate ?? "";
            InfantRate = _InfantRate ?? "";
            Percentage = _Percentage ?? "";

            Closed_on_arrival = IsClosed(_Closed_on_arrival);
            Closed_on_departure = IsClosed(_Closed_on_departure);
            Closed_room = IsClosed(_Closed_room);

            Minimumstay_arrival = _Minimumstay_arrival ?? "0";
            Minimumstay = _Minimumstay ?? "0";
            Maximumstay_arrival = _Maximumstay_arrival ?? "0";
            Maximumstay = _Maximumstay ?? "0";
            Exactstay_arrival = _Exactstay_arrival ?? "0";
            Exactstay = _Exactstay ?? "0";

            // RateString holds the adult rates per occupancy joined with '_'. One row per
            // occupancy; a missing rate gives a blank row so Save asks for it.
            string[] rates = (_RateString ?? "").Split('_');
            int rows = Math.Max(MaxOccupancy, rates.Length);
            AdultRates.Clear();
            for (int i = 0; i < rows; i++)
            {
                AdultRates.Add(new RatesItems
                {
                    AdultRate = i < rates.Length ? rates[i].Trim() : "",
                    AdultRateLabel = (i + 1).ToString() + (i == 0 ? " Adult:" : " Adults:")
                });
            }
        }

        // The server sends true/false; RatesViewModel fills "No" when the element is absent.
        static bool IsClosed(string flag)
        {
            string f = (flag ?? "").Trim();
            return f.Equals("true", StringComparison.OrdinalIgnoreCase) || f.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}
