/*
 * Keeps a date picker on the first of the selected month and has the view model load data for each
 * newly picked date.
 */
using galbedex.ViewModels;

namespace galbedex.Views;

public partial class OccupancyPage : ContentPage
{
    public OccupancyPage()
	{
        InitializeComponent();

        // Formatting with "MMM yyyy" drops the day, so parsing it back gives the 1st of that
        // month; the 17th becomes the 1st.
        pickerButton.Date = Convert.ToDateTime(DateTime.Today.ToString("MMM yyyy"));
    }
	private void PickerButton_DateSelected(object sender, DateChangedEventArgs e)
	{
        string monthString = Convert.ToDateTime(e.NewDate).ToString("MMM yyyy");
        pickerButton.Date = Convert.ToDateTime(monthString);

        // This is built from e.NewDate rather than the snapped picker value, so GetData receives
        // the exact day that was picked.
        string dateString = Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd");
        viewModel.GetData(dateString);

    }
    private void ShowHelp(object sender, EventArgs e)
    {
        string message = "";
        message += "Tap date header to change view date.\n";
        DisplayAlert("Help", message, "OK");
    }
}
