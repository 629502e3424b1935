/*
 * Shows a list of properties and a date picker, passing the user's choices to later pages through
 * static App fields. Tapping a property records it as the current one and resets the booking
 * fields. It then fetches property data as XML, fills App's room name, room type and rate plan
 * lists, and opens HomePage. Changing the date updates App.StatusDate and asks the view model to
 * reload properties.
 */
#pragma warning disable
namespace galbedex.Views;

public partial class PropertiesView : ContentPage
{
    public PropertiesView()
    {
        InitializeComponent();
        // Formatting StatusDate as "dd MMM yyyy" and parsing it back drops the time of day before
        // the picker shows it.
        pickerButton.Date = Convert.ToDateTime(App.StatusDate.ToString("dd MMM yyyy"));
    }
    public async void OnItemSelected(object sender, EventArgs args)
    {
        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
        }
        else
        {
            var tappedPropData = (galbedex.Models.Properties)((BindableObject)sender).BindingContext;

            App.Title = tappedPropData.GuestHouse;
            App.PropertyID = Convert.ToInt32(tappedPropData.ID);
            // Booking status becomes 1 and the reservation and guest room IDs become "0" before
            // HomePage opens.
            App.BookingStatus = 1;
            App.resID = "0";
            App.GuestRoomID = "0";

            System.Xml.XmlDocument xmlList = new System.Xml.XmlDocument();
            // The result is either XML or one of the three error strings below, which are caught
            // first because LoadXml would throw on them.
            string result = await Igemsdata.PropertyData();
            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }
            xmlList.LoadXml(result);

            // Get rooms
            System.Xml.XmlNodeList RoomList = xmlList.GetElementsByTagName("Rooms");
            App.RoomNames = new System.Collections.ObjectModel.ObservableCollection<string>();
            // With "-select-" at index 0, real room names start at index 1. RatePlans gets no such
            // entry.
            App.RoomNames.Add("-select-");
            foreach (System.Xml.XmlNode RoomNode in RoomList)
            {
                // Each Rooms element needs a RoomName child, or InnerText is read on null and
                // throws.
                App.RoomNames.Add(RoomNode.SelectSingleNode("RoomName").InnerText);
            }    
            // Get room types
            System.Xml.XmlNodeList RoomTypeList = xmlList.GetElementsByTagName("RoomTypes");
            App.RoomTypes = new System.Collections.ObjectModel.ObservableCollection<string>();
            App.RoomTypes.Add("-select-");
            foreach (System.Xml.XmlNode RoomTypeNode in RoomTypeList)
            {
                App.RoomTypes.Add(RoomTypeNode.SelectSingleNode("RoomType").InnerText);
            }
            // Get rate plans
            System.Xml.XmlNodeList RatePlanList = xmlList.GetElementsByTagName("RatePlans");
            App.RatePlans = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (System.Xml.XmlNode RatePlanNode in RatePlanList)
            {
                App.RatePlans.Add(RatePlanNode.SelectSingleNode("rate_type_name").InnerText);
            }

            await Navigation.PushAsync(new HomePage());
        }
    }

    void SetDate(object sender, DateChangedEventArgs e)
    {
        pickerButton.Date = e.NewDate;
        // Round-tripping through "yyyy-MM-dd" stores only the date part.
        App.StatusDate = Convert.ToDateTime(Convert.ToDateTime(e.NewDate).ToString("yyyy-MM-dd"));
        if (!App.NetworkStatus)
        {
            // The alert is not awaited, so the handler returns at once and no reload happens.
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
        }
        else
        {
            viewModel.LoadProperties();
        }
    }
}
