/*
 * Edits one rate plan's rates and stay rules over a date range. The constructor starts both date
 * pickers on the given start date and passes every incoming field to the view model. The date
 * handlers write picked dates back as yyyy-MM-dd strings. SaveClicked checks the view-model values
 * and lists every problem in one alert; if there are none, it builds an XML rate request, sends it
 * through Igemsdata.RateUpdate and, unless a known error string comes back, opens RatesPage for
 * the same plan.
 */
using galbedex.Models;
using galbedex.ViewModels;
using System.Reflection.Metadata;
using System.Text;

namespace galbedex.Views;

public partial class RatesEntryPage : ContentPage
{
    /// <summary>
    /// Keeps the constructor's start date; after a successful save, RatesPage is opened on this
    /// date, not on the picked one.
    /// </summary>
    DateTime _fromdate;

    public RatesEntryPage(string rateID, string RatePlan, string _FromDate, int MaxOccupancy, string _Minimumstay_arrival, string _Minimumstay, string _Maximumstay_arrival, string _Maximumstay, string _Exactstay_arrival, string _Exactstay, string _Closed_on_arrival, string _Closed_on_departure, string _Closed_room, string _Percentage, string _InfantRate, string _ChildRate, string _RateString)
    {
        InitializeComponent();
        pickerFrom.Date = Convert.ToDateTime(_FromDate);
        // Both pickers start on the same day, so the first range covers a single date.
        pickerTo.Date = Convert.ToDateTime(_FromDate);

        // All arguments go to the view model unchanged; the save request later reads the stay and
        // closure values back from there.
        viewModel.FetchRate(rateID, RatePlan, _FromDate, MaxOccupancy, _Minimumstay_arrival, _Minimumstay, _Maximumstay_arrival, _Maximumstay, _Exactstay_arrival, _Exactstay, _Closed_on_arrival, _Closed_on_departure, _Closed_room, _Percentage, _InfantRate, _ChildRate, _RateString);
        Title = App.Title;
        _fromdate = Convert.ToDateTime(_FromDate);
    }

    void ArriveClicked(object sender, DateChangedEventArgs e)
    {
        if (e.NewDate!=null)
        {
            pickerFrom.Date = e.NewDate;
            // Stored as a yyyy-MM-dd string, which SaveClicked parses for the date check and
            // writes directly into FromDate.
            viewModel.From_date = Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd");
        }

    }

    void DepartClicked(object sender, DateChangedEventArgs e)
    {
        if (e.NewDate != null)
        {
            pickerTo.Date = e.NewDate;
            // Same format as the arrival date; sent as ToDate.
            viewModel.To_date = Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd");
        }
    }

    async void SaveClicked(System.Object sender, System.EventArgs e)
    {
        // Each failed check adds its own line, so one alert shows all problems together.
        string err = "";

        if (!(viewModel.CbMon || viewModel.CbTue || viewModel.CbWed || viewModel.CbThu || viewModel.CbFri || viewModel.CbSat || viewModel.CbSun))
        {
            err += "Select at least one weekday.\n";
        }

        string roomRate = "";
        // Each blank adult rate adds another "Enter all rates." line; non-blank rates are trimmed
        // and joined in AdultRates order, e.g. "100" and "120" give "100_120_" before the trailing
        // underscore is removed.
        foreach (RatesItems i in viewModel.AdultRates)
        {
            string str = (i.AdultRate ?? "").Trim();
            if (str == "")
            {
                err += "Enter all rates.\n";
            }
            else
            {
                roomRate += str + "_";
            }
        }
        // If every rate was blank the string is empty, and Remove with index -1 would throw.
        if (roomRate.Length > 0)
        {
            roomRate = roomRate.Remove(roomRate.Length - 1, 1);
        }

        // Unlike the adult rates, these three values are compared before trimming.
        if (viewModel.ChildRate == "")
        {
            err += "Enter a child rate.\n";
        }

        if (viewModel.InfantRate == "")
        {
            err += "Enter an infant rate.\n";
        }

        if (viewModel.Percentage == "")
        {
            err += "Enter a percent adj.\n";
        }

        DateTime dtfrom = DateTime.Parse(viewModel.From_date);
        // Equal dates pass, so a single-day range is accepted.
        if (DateTime.Parse(viewModel.To_date) < dtfrom)
        {
            err += "Arrive must be before or same as Departure.\n";
        }

        if (err != "")
        {
            await DisplayAlertAsync("Input Error", err, "OK");
        }
        else
        {
            StringBuilder stb = new StringBuilder();
            stb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            stb.Append("<rate>");
            stb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID.ToString() + "\" key=\"YOUR_API_KEY\"/>");
            stb.Append("<request>");
            stb.Append("<FromDate>" + viewModel.From_date + "</FromDate>");
            stb.Append("<ToDate>" + viewModel.To_date + "</ToDate>");
            // bool.ToString writes each flag as True or False.
            stb.Append("<Weekdays Mo=\"" + viewModel.CbMon.ToString() + "\" Tu=\"" + viewModel.CbTue.ToString() + "\" We=\"" + viewModel.CbWed.ToString() + "\" Th=\"" + viewModel.CbThu.ToString() + "\" Fr=\"" + viewModel.CbFri.ToString() + "\" Sa=\"" + viewModel.CbSat.ToString() + "\" Su=\"" + viewModel.CbSun.ToString() + "\"/>");
            stb.Append("<RatePlan>" + viewModel.RatePlanName + "</RatePlan>");
            stb.Append("<RoomRate>" + roomRate + "</RoomRate>");
            stb.Append("<ChildRate>" + (viewModel.ChildRate ?? "").Trim() + "</ChildRate>");
            stb.Append("<InfantRate>" + (viewModel.InfantRate ?? "").Trim() + "</InfantRate>");
            stb.Append("<Percentage>" + (viewModel.Percentage ?? "").Trim() + "</Percentage>");
            stb.Append("<ClosedRoom>" + viewModel.Closed_room + "</ClosedRoom>");
            stb.Append("<ClosedToArrive>" + viewModel.Closed_on_arrival + "</ClosedToArrive>");
            stb.Append("<ClosedToDepart>" + viewModel.Closed_on_departure + "</ClosedToDepart>");
            stb.Append("<MinStay>" + viewModel.Minimumstay + "</MinStay>");
            stb.Append("<MinStayArrive>" + viewModel.Minimumstay_arrival + "</MinStayArrive>");
            stb.Append("<MaxStay>" + viewModel.Maximumstay + "</MaxStay>");
            stb.Append("<MaxStayArrive>" + viewModel.Maximumstay_arrival + "</MaxStayArrive>");
            stb.Append("<ExactStay>" + viewModel.Exactstay + "</ExactStay>");
            stb.Append("<ExactStayArrive>" + viewModel.Exactstay_arrival + "</ExactStayArrive>");
            stb.Append("</request>");
            stb.Append("</rate>");

            // Three response strings mean failure, and CommonCode.ConnError turns each into the
            // alert text.
            string response = await Igemsdata.RateUpdate(Convert.ToString(stb));
            if (response == "connerror" || response == "servererror" || response == "unauthorised")
            {
                await DisplayAlertAsync("Error", CommonCode.ConnError(response), "OK");
            }
            else
            {
                // Any other response is treated as success; RatesPage receives the plan name and
                // the start date formatted as dd MMM yyyy.
                await Navigation.PushAsync(new RatesPage(viewModel.RatePlanName, _fromdate.ToString("dd MMM yyyy")));
            }
        }
    }
}
