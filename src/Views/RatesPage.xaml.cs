/*
 * Shows rates for a chosen rate plan and start date, and opens an editor for a tapped row. The
 * constructor seeds the date and plan pickers from its arguments and from App.RatePlans. ViewRates
 * passes the date, plan and day count to viewModel.GetData. OnItemSelected hands the tapped row's
 * fields and the current plan to RatesEntryPage.
 */
using galbedex.Models;
using galbedex.ViewModels;

namespace galbedex.Views;

public partial class RatesPage : ContentPage
{
    /// <summary>
    /// A plan name of "0" selects the first plan. RateDate must parse with Convert.ToDateTime, or
    /// the constructor throws.
    /// </summary>
    public RatesPage(string RatePlanName, string RateDate)
    {
        InitializeComponent();
        this.Title = App.Title;
        DatePicker.Date = Convert.ToDateTime(RateDate);
        PlanPicker.ItemsSource = App.RatePlans;
        
        if(RatePlanName == "0")
        {
            PlanPicker.SelectedIndex = 0;
        }
        else
        {
            PlanPicker.SelectedItem = RatePlanName;
        }
    }

    private async void OnItemSelected(object sender, EventArgs args)
    {
        var layout = (BindableObject)sender;
        // The tapped element's BindingContext must be a RatesItems, or the cast throws.
        var item = (RatesItems)layout.BindingContext;

        // A plan must be selected here, because SelectedItem is dereferenced with ToString.
        await Navigation.PushAsync(new RatesEntryPage(item.ID, PlanPicker.SelectedItem.ToString(), item.From_date, item.MaxOccupancy,item.Minimumstay_arrival,item.Minimumstay,item.Maximumstay_arrival, item.Maximumstay, item.Exactstay_arrival, item.Exactstay, item.Closed_on_arrival, item.Closed_on_departure, item.Closed_room, item.Percentage, item.InfantRate, item.ChildRate, item.RateString));
    }

    private void ShowHelp(object sender, EventArgs e)
    {
        string message = "";
        message += "Tap an item to edit rates and restrictions.\n";

        DisplayAlertAsync("Info", message, "OK");
    }

    private void PlanClicked(object sender, System.EventArgs e)
    {
        Picker picker = (Picker)sender;
        int selectedIndex = picker.SelectedIndex;

        if (selectedIndex != -1)
        {
            // Index -1 means nothing is selected, so PlanPicker is left unchanged.
            PlanPicker.SelectedItem = (string)picker.ItemsSource[selectedIndex];
        }
    }

    private void ViewRates(object sender, EventArgs e)
    {
        // Nothing is viewed without a plan. The literal is a reference comparison, so it matches
        // only when the selected string is that same instance.
        if (PlanPicker.SelectedItem == null || PlanPicker.SelectedItem == (object)"--Select--")
        {
            return;
        }

        var fromDate = Convert.ToDateTime(DatePicker.Date);
        // The day count is passed to GetData as text.
        viewModel.GetData(fromDate, PlanPicker.SelectedItem.ToString(), Convert.ToString(numericDays.Value));

    }

    private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        DatePicker.Date = e.NewDate;
    }


}
