/*
 * Shows a booking summary grid for a chosen month: picking a date snaps the picker to that month's
 * first day and asks the view model to reload records, while selecting a grid row opens that row's
 * booking detail page.
 */
using System;
using Syncfusion.Maui.DataGrid;
using galbedex.Models;
using galbedex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace galbedex.Views
{
    /// <summary>
    /// Interaction logic for SummaryReportView.xaml
    /// </summary>
    public partial class SummaryReportView : ContentPage
    {
        public SummaryReportView()
        {
            InitializeComponent();
            base.Title = App.Title;
            // Formatting to month and year and parsing back gives the first of the month, so 15
            // March 2024 becomes 1 March 2024; the view model still gets the full status date.
            pickerButton.Date = Convert.ToDateTime(App.StatusDate.ToString("MMM yyyy"));
            viewModel.PickerDate = App.StatusDate;
        }

        private void ShowHelp(object sender, EventArgs e)
        {
            var help = "";
            help += "Tap date header to change view date.\n";
            help += "Single tap to highlight the row.\n";
            help += "Double tap row to open the booking.\n";
            DisplayAlertAsync("Info", help, "OK");
        }

        private void DataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            // Only the first added row is read; a change that only removes rows opens nothing.
            if (e.AddedRows.Count == 0)
                return;
            var item = e.AddedRows[0] as BookingsSummaryItems;

            // An ID of "0" marks a row with no booking behind it, so an alert is shown instead of
            // navigating.
            if (item.ID == "0")
            {
                DisplayAlertAsync("Alert", "There is no booking related to this row.", "OK");
                return;
            }

            Navigation.PushAsync(new BookingDetailPage(item.ID, 0));
        }

        private void PickerButton_DateSelected(object sender, DateChangedEventArgs e)
        {
            string date = Convert.ToDateTime(e.NewDate).ToString("MMM yyyy");
            pickerButton.Date = Convert.ToDateTime(date);

            // The reload uses the date as picked, not the snapped first of month, for example
            // 2024-03-15.
            date = Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd");
            viewModel.GetRecords(date);
        }
    }
}
