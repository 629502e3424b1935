/*
 * Code-behind for a home screen that keeps the app-wide status date in step with a date picker and
 * sends taps to other pages. Each booking-count handler first checks App.NetworkStatus. It then
 * either alerts when its count on the view model is zero, or stores a status code from 1 to 4 in
 * App.BookingStatus and pushes BookingsPage with that same code. Picking a date stores it in
 * App.StatusDate and asks the view model to refetch counts.
 */
using galbedex.ViewModels;

namespace galbedex.Views;

public partial class HomePage : ContentPage
{	
	bool _isLoading;	

	public HomePage ()
	{
		InitializeComponent ();
		// Formatting as "dd MMM yyyy" and parsing back drops the time of day, so the picker starts
		// at midnight of App.StatusDate; both steps use the current culture.
		pickerButton.Date = Convert.ToDateTime(App.StatusDate.ToString("dd MMM yyyy"));
	}	

    async void ShowArrivals(object sender, EventArgs e)
    {		
		if (!App.NetworkStatus)
		{
			await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
			return;
		}

        if (viewModel.Arrivals == 0)
			await DisplayAlertAsync("Alert", "There are no arrivals on the selected date.", "OK");
		else
		{
			// Code 1 stands for arrivals here; the shared value is set before navigation so it
			// matches the argument given to BookingsPage.
			App.BookingStatus = 1;
			await Navigation.PushAsync(new BookingsPage(1));
		}
    }

    async void ShowDepartures(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        if (viewModel.Departures == 0)
			await DisplayAlertAsync("Alert", "There are no departures on the selected date.", "OK");
		else
		{
			App.BookingStatus=2;
			await Navigation.PushAsync(new BookingsPage(2));
		}
	}
    async void ShowStayOvers(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        if (viewModel.StayOvers == 0)
			await DisplayAlertAsync("Alert", "There are no stay overs on the selected date.", "OK");
		else
		{
			App.BookingStatus=3;
			await Navigation.PushAsync(new BookingsPage(3));
		}
	}
	async void ShowProvisional(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        if(viewModel.Provisional==0)
			await DisplayAlertAsync("Alert", "There are no provisional bookings.", "OK");
		else
		{
			App.BookingStatus=4;
			await Navigation.PushAsync(new BookingsPage(4));
		}
	}
	async void ShowAudit(object sender, EventArgs e)
    {
		await Navigation.PushAsync(new AuditPage());
	}
	async void ShowOccupancy(object sender, EventArgs e)
    {
		await Navigation.PushAsync(new OccupancyPage());
	}	
	
	public bool IsLoading { 
		get { return _isLoading; }
		// The setter is private, so only this page can change it; raising the change by name lets
		// bindings to IsLoading refresh.
		private set { _isLoading = value; OnPropertyChanged("IsLoading"); }
	}

    void ShowHelp(object sender, EventArgs e)
	{
		string helpText = "";
		helpText += "Tap date to change view date.\nTap count button to view bookings.";
		DisplayAlertAsync("Help", helpText, "OK");		
	}

    async void ShowSummary(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new SummaryReportView());
    }

    void PickerButton_DateSelected(object sender, DateChangedEventArgs e)
    {
		// App.StatusDate keeps the full picked value while the picker is reset to the date alone;
		// FetchCounts is called only after both are updated.
		App.StatusDate = Convert.ToDateTime(e.NewDate);
		string datestr = Convert.ToDateTime(e.NewDate).ToString("dd MMM yyyy");
        pickerButton.Date = Convert.ToDateTime(datestr);
		viewModel.FetchCounts();
    }

    async void RatesClicked(object sender, EventArgs e)
    {
        // RatesPage gets "0" and today's date as a string, not App.StatusDate.
        await Navigation.PushAsync(new RatesPage("0", DateTime.Today.ToString()));        
    }

    async void PropertiesClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new PropertiesView());
    }

    async void LogoutClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new LoginPage());
    }
}
