/*
 * Lists audit entries for one day and opens the matching record when an entry is tapped. The
 * constructor starts from App.StatusDate, and a picker date change reloads the entries through the
 * view model unless the app is offline. Entries with status 5 open in NewBlockPage in EDIT mode,
 * and all others open in BookingDetailPage.
 */
using galbedex.Models;
using galbedex.ViewModels;

namespace galbedex.Views;

public partial class AuditPage : ContentPage
{
    public AuditPage()
    {
        InitializeComponent();
        this.Title = App.Title;
        // Setting the picker to the date it already holds raises no DateSelected, so that date's
        // actions are loaded here.
        if (pickerButton.Date == App.StatusDate.Date)
            viewModel.GetEvents(App.StatusDate.ToString("yyyy-MM-dd"));
        // Round-tripping through "dd MMM yyyy" text drops the time part. A date that differs from
        // the picker's current one raises DateSelected, which loads its entries.
        pickerButton.Date = Convert.ToDateTime(App.StatusDate.ToString("dd MMM yyyy"));
    }

    private async void OnItemSelected(object sender, EventArgs args)
    {

        var item = (AuditItems)((BindableObject)sender).BindingContext;
        if (item.Status == 5)
        {
            await Navigation.PushAsync(new NewBlockPage(item.RecordID, "", "EDIT", "", App.StatusDate));

        }
        else
        {
            await Navigation.PushAsync(new BookingDetailPage(item.RecordID, 0));

        }
    }
    void ShowHelp(System.Object sender, System.EventArgs e)
    {
        string tempMessage = "";
        tempMessage = tempMessage + "Tap date header to change view date.\n";
        DisplayAlertAsync("Info", tempMessage, "OK");

    }

    void DatePicker_Clicked(System.Object sender, Microsoft.Maui.Controls.DateChangedEventArgs e)
    {

        string newdate = Convert.ToDateTime(e.NewDate).ToString("dd MMM yyyy");
        pickerButton.Date = Convert.ToDateTime(newdate);

        // The view model expects the day as "yyyy-MM-dd" text, for example 2024-03-07.
        newdate = Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd");
        // When offline, the picker keeps the new date but the list still shows the previous day's
        // entries.
        if (App.NetworkStatus == false)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        viewModel.GetEvents(newdate);


    }
}
