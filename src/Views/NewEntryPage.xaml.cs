/*
 * Lets the user create, edit or delete a booking's statement entry or expense, using XML fetched
 * from and sent to the server through Igemsdata. The constructor starts the expense-list fetch,
 * which is cached in App.Expenses, and then FetchEntry. FetchEntry fills the room picker and, in
 * edit mode, builds EntryItem and sets which controls are enabled. Before it selects the expense
 * it waits on expenseItemsLoaded. SaveEntry and DeleteEntry build request XML from the controls
 * and EntryItem, then push BookingDetailPage with 3 for agent entries and 2 for all others.
 */
using galbedex.Models;


namespace galbedex.Views;

using System.Collections.ObjectModel;
using System.Security;
using System.Text;
using System.Xml;
using Syncfusion.Maui.Inputs;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewEntryPage : ContentPage
{
	/// <summary>
	/// Stays null if the page opened offline; otherwise the constructor sets it for a new entry,
	/// and FetchEntry replaces it in edit mode once the data arrives.
	/// </summary>
	public EntryItems EntryItem { get; set; }

    // Completes once the expense list is on pickerExpense; an edited expense is selected only after that.
    private Task expenseItemsLoaded = Task.CompletedTask;

    /// <summary>
    /// A mode of "edit" loads an existing record and any other value starts a new one; an entryType
    /// of "1" is a statement entry and any other value is an expense.
    /// </summary>
    public NewEntryPage(bool AgentAccount, string mode, string entryID, string entryType)
    {
        InitializeComponent();

        Title = App.Title;

        // Returning here skips both fetches and leaves EntryItem null, so the save and delete
        // guards report that the entry is not loaded.
        if (!CommonCode.TestInternet())
        {
            DisplayAlertAsync("Warning", "No internet connection. Connect and retry.", "OK");
            return;
        }

        // The expense list is fetched only while App.Expenses is null, so later pages reuse the
        // cached list.
        if (App.Expenses == null)
        {
            expenseItemsLoaded = FetchExpenseItems();
        }
        else
        {
            pickerExpense.ItemsSource = App.Expenses;
        }

        // FetchEntry is async void, so the constructor carries on before it finishes; it runs in
        // both modes because it also supplies the room list.
        FetchEntry(entryID, mode, entryType);

        if (mode == "edit")
        {
            if (entryType == "1")
                EntryTitle.Text = "EDIT STATEMENT ENTRY";
            else
                EntryTitle.Text = "EDIT EXPENSE";
        }
        else
        {
            // Index 1 is sent as "p" by SaveEntry and index 0 as "c".
            pickerDrCr.SelectedIndex = 1;
            EntryTitle.Text = "NEW ENTRY OR EXPENSE";
            // Formatting today as "dd MMM yyyy" and parsing it back gives today's date with
            // midnight as the time.
            EntryItem = new EntryItems
            {
                EntryDate = Convert.ToDateTime(DateTime.Today.ToString("dd MMM yyyy")),
                EntryDesc = "",
                EntryID = entryID,
                EntryAmt = "0.00",
                EntryVAT = false,
                EntryAgent = AgentAccount,
                EntryPetty = false
            };
        }
    }

    public void PickerExpenseSelectedIndexChanged(object sender, EventArgs e)
    {
        if (pickerExpense.SelectedItem != null)
        {
            // Expense items have the form "desc @ price"; for example, "Towels @ 12.50" puts
            // "12.50" into the amount, resets the quantity to 1 and switches Dr/Cr to index 0
            // ("c").
            string[] words = pickerExpense.SelectedItem.ToString().Split('@');
            AmountEdit.Text = words[1].Trim();
            numericQuantity.Value = 1;
            pickerDrCr.SelectedIndex = 0;
        }
    }

    public void CalcQuantity(object sender, EventArgs e)
    {
        if (pickerExpense.SelectedItem != null)
        {
            string[] words = pickerExpense.SelectedItem.ToString().Split('@');
            // The amount is the unit price times the quantity rounded to an integer; for example,
            // 12.50 times 3 gives 37.50.
            var amount = Convert.ToDecimal(words[1].Trim()) * Convert.ToInt32(numericQuantity.Value);
            AmountEdit.Text = amount.ToString();
        }
    }

    private async void FetchEntry (string ID, string mode, string EntryType) 
    {
        // Returns either XML or one of the three error strings tested below.
        string entryData = await Igemsdata.Entry(ID, EntryType);

        if (entryData == "connerror" || entryData == "servererror" || entryData == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(entryData), "OK");
            return;
        }

        // Defaults to "c", so an entry without entryDrCr loads at Dr/Cr index 0.
        var drcr = "c";
        XmlDocument xmlList = new XmlDocument();
        xmlList.LoadXml(entryData);

        XmlNodeList roomsList = xmlList.GetElementsByTagName("rooms");

        ObservableCollection<string> _rooms = new ObservableCollection<string>();

        foreach (XmlNode item in roomsList)
        {
            _rooms.Add(item.SelectSingleNode("roomname")?.InnerText);
        }

        pickerRooms.ItemsSource = _rooms;

        // Selecting the first room means SaveEntry always has a room; in edit mode a stored
        // entryRoom overrides this below.
        pickerRooms.SelectedIndex = 0;

        if (mode == "edit")
        {
            XmlNodeList dataList = xmlList.GetElementsByTagName("entry");
            EntryItem = new();

            // A field is copied only when its element is present and not blank, so missing fields
            // keep their defaults; if there are several entry elements, the later ones overwrite
            // the earlier ones.
            foreach (XmlNode item in dataList)
            {
                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryDesc")?.InnerText))
                {
                    EntryItem.EntryDesc = item.SelectSingleNode("entryDesc")?.InnerText;
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryDate")?.InnerText))
                {
                    EntryItem.EntryDate = Convert.ToDateTime(item.SelectSingleNode("entryDate")?.InnerText);
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryDrCr")?.InnerText))
                {
                    drcr = item.SelectSingleNode("entryDrCr")?.InnerText;
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryAmt")?.InnerText))
                {
                    EntryItem.EntryAmt = item.SelectSingleNode("entryAmt")?.InnerText;
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryAgent")?.InnerText))
                {
                    EntryItem.EntryAgent = Convert.ToBoolean(item.SelectSingleNode("entryAgent")?.InnerText);
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryVAT")?.InnerText))
                {
                    EntryItem.EntryVAT = Convert.ToBoolean(item.SelectSingleNode("entryVAT")?.InnerText);
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryQty")?.InnerText))
                {
                    EntryItem.EntryQty = item.SelectSingleNode("entryQty")?.InnerText;
                }

                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("entryRoom")?.InnerText))
                {
                    EntryItem.EntryRoom = item.SelectSingleNode("entryRoom")?.InnerText;
                    pickerRooms.SelectedItem = EntryItem.EntryRoom;
                }

                // "c" maps to index 0 and any other value maps to 1.
                pickerDrCr.SelectedIndex = (drcr == "c") ? 0 : 1;
                EntryItem.EntryID = ID;
                EntryItem.EntryType = EntryType;
            }

            // A statement entry can change its description, petty flag, VAT, Dr/Cr and amount; an
            // expense can change its item, quantity and room instead.
            if (EntryType == "1")
            {
                pickerExpense.IsEnabled = false;
                numericQuantity.IsEnabled = false;
                pickerRooms.IsEnabled = false;
                DescEdit.IsEnabled = true;
                cbPetty.IsEnabled = true;
                cbVAT.IsEnabled = true;
                pickerDrCr.IsEnabled = true;
                AmountEdit.IsEnabled = true;
            }
            else
            {
                pickerExpense.IsEnabled = true;
                numericQuantity.IsEnabled = true;
                pickerRooms.IsEnabled = true;
                DescEdit.IsEnabled = false;
                cbPetty.IsEnabled = false;
                cbVAT.IsEnabled = false;
                pickerDrCr.IsEnabled = false;
                // The stored amount is the line total, so it is divided by the quantity to rebuild
                // the picker string; for example, an amount of 37.5 with a quantity of 3 gives
                // "Towels @ 12.50". The selection only takes effect if that string matches a list
                // item exactly.
                var qty = Convert.ToDouble(EntryItem.EntryQty);
                var amt = Convert.ToDouble(EntryItem.EntryAmt);
                // Waiting here puts the expense list on the picker before SelectedItem is set.
                await expenseItemsLoaded;

                if (qty != 1 && qty != 0) {
                    amt = amt / qty;
                    pickerExpense.SelectedItem = EntryItem.EntryDesc + " @ " + amt.ToString("F2");
                }
                else
                {
                    // With a quantity of 0 or 1 the amount is used unchanged as the unit price.
                    pickerExpense.SelectedItem = EntryItem.EntryDesc + " @ " + amt.ToString("F2");
                }
            }
            
        }

        // This is set at the end, after EntryItem is in place in both modes.
        BindingContext = this;
    }

    /// <summary>
    /// On an error App.Expenses stays null, so the next page tries again; the task still completes,
    /// so FetchEntry's await goes on.
    /// </summary>
    private async Task FetchExpenseItems()
    {
        string expenseData = await Igemsdata.ExpenseData();
        if (expenseData == "connerror" || expenseData == "servererror" || expenseData == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(expenseData), "OK");
            return;
        }
        XmlDocument xmlList = new XmlDocument();
        xmlList.LoadXml(expenseData);

        XmlNodeList expenseList = xmlList.GetElementsByTagName("expenses");

        App.Expenses = new ObservableCollection<string>();

        foreach (XmlNode item in expenseList)
        {
            // Reads each expenses element's expenseitem text, which is expected to hold "desc @
            // price".
            App.Expenses.Add(item.SelectSingleNode("expenseitem").InnerText);
        }

        pickerExpense.ItemsSource = App.Expenses;
    }

    private async void SaveEntry(object sender, EventArgs e)
    {
        // The entry and its rooms were not loaded (opened offline, or the fetch failed), so there
        // is nothing to save.
        if (EntryItem == null || pickerRooms.SelectedItem == null)
        {
            await DisplayAlertAsync("Error", "The entry is not loaded.\nGo back and retry.", "OK");
            return;
        }

        var errmsg = "";

        // A description is needed only when no expense item is picked, because an expense takes
        // its description from the item.
        if (pickerExpense.SelectedItem == null && string.IsNullOrEmpty(DescEdit.Text))
        {
            errmsg = errmsg + "Description required.\n";
        }

        if (string.IsNullOrEmpty(AmountEdit.Text))
        {
            errmsg = errmsg + "Amount required.\n";
        }

        if (errmsg != "")
        {
            await DisplayAlertAsync("Input Error", errmsg, "OK");

            return;
        }

        // An empty quantity is sent as 0.
        var qty = (numericQuantity.Value.HasValue) ? numericQuantity.Value : 0;

        StringBuilder builder = new StringBuilder();

        var Cr = (pickerDrCr.SelectedIndex == 0) ? "c" : "p"; 

        builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
        builder.Append("<entry>\r\n");
        // Only the username is escaped for the attribute; the property code and ID are appended as
        // they are.
        builder.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID.ToString() + "\" user=\"" + SecurityElement.Escape(App.Username) + "\" key=\"API_KEY_PLACEHOLDER\"/>");
        builder.Append("<bookingID>" + App.resID + "</bookingID>\r\n");
        // An EntryID of "0" creates a new record with action 0, any other ID updates that record
        // with action 1, and DeleteEntry uses action 2.
        if (EntryItem.EntryID == "0") {
            builder.Append("<action>0</action>\r\n");
            builder.Append("<entryID>0</entryID>\r\n");
        } else {
            builder.Append("<action>1</action>\r\n");
            builder.Append("<entryID>" + SecurityElement.Escape(EntryItem.EntryID) + "</entryID>\r\n");
        }
        // The entryType sent depends on whether an expense item is selected now, not on how the
        // page was opened; after RemoveClicked the save goes out as type 1 using DescEdit.
        if (pickerExpense.SelectedItem != null)
        {
            builder.Append("<entryType>2</entryType>\r\n");
            string[] words = pickerExpense.SelectedItem.ToString().Split('@');
            // Only the text before '@' is sent as the description; the price goes in entryAmt.
            builder.Append("<entryDesc>" + SecurityElement.Escape(words[0].Trim()) + "</entryDesc>\r\n");
        }
        else
        {
            builder.Append("<entryType>1</entryType>\r\n");
            builder.Append("<entryDesc>" + SecurityElement.Escape(DescEdit.Text.Trim()) + "</entryDesc>\r\n");
        }
        // The server gets the date as yyyy-MM-dd.
        builder.Append("<entryDate>" + Convert.ToDateTime(dateButton.Date).ToString("yyyy-MM-dd") + "</entryDate>\r\n");
        builder.Append("<entryAmt>" + SecurityElement.Escape(AmountEdit.Text.Trim()) + "</entryAmt>\r\n");
        builder.Append("<entryDrCr>" + Cr + "</entryDrCr>\r\n");
        // Booleans are sent as "True" or "False" through ToString.
        builder.Append("<entryVAT>" + cbVAT.IsChecked.ToString() + "</entryVAT>\r\n");
        builder.Append("<entryAgent>" + EntryItem.EntryAgent.ToString() + "</entryAgent>\r\n");
        builder.Append("<entryPetty>" + cbPetty.IsChecked.ToString() + "</entryPetty>\r\n");
        builder.Append("<entryQty>" + qty.ToString() + "</entryQty>\r\n");
        builder.Append("<entryRoom>" + SecurityElement.Escape(pickerRooms.SelectedItem.ToString()) + "</entryRoom>\r\n");
        builder.Append("</entry>\r\n");

        var resultData = await Igemsdata.SaveEntry(Convert.ToString(builder));

        // Any reply other than the three error strings is taken as success.
        if (resultData == "connerror" || resultData == "servererror" || resultData == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(resultData), "OK");
            return;
        }
        else if (EntryItem.EntryAgent == true)
        {
            // A new BookingDetailPage is pushed on top of this page rather than popping back to
            // the one before.
            await Navigation.PushAsync(new BookingDetailPage(App.resID, 3));
        }
        else
        {
            await Navigation.PushAsync(new BookingDetailPage(App.resID, 2));
        }   
    }

    private async void DeleteEntry(object sender, EventArgs e)
    {
        if (EntryItem == null)
        {
            await DisplayAlertAsync("Error", "The entry is not loaded.\nGo back and retry.", "OK");
            return;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
        builder.Append("<entry>\r\n");
        builder.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID.ToString() + "\" user=\"" + SecurityElement.Escape(App.Username) + "\" key=\"API_KEY_PLACEHOLDER\"/>");
        builder.Append("<action>2</action>\r\n");
        builder.Append("<entryID>" + SecurityElement.Escape(EntryItem.EntryID) + "</entryID>\r\n");
        // Sends the EntryType that FetchEntry recorded when the page opened in edit mode.
        builder.Append("<entryType>" + SecurityElement.Escape(EntryItem.EntryType) + "</entryType>\r\n");
        builder.Append("</entry>\r\n");

        var resultData = await Igemsdata.DeleteEntry(Convert.ToString(builder));

        if (resultData == "connerror" || resultData == "servererror" || resultData == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(resultData), "OK");
            return;
        }
        else if (EntryItem.EntryAgent == true)
        {
            await Navigation.PushAsync(new BookingDetailPage(App.resID, 3));
        }
        else
        {
            await Navigation.PushAsync(new BookingDetailPage(App.resID, 2));
        }
    }

    private void numericQuantity_ValueChanged(object sender, NumericEntryValueChangedEventArgs e)
    {

    }

    private void DatePicker_Clicked(object sender, DateChangedEventArgs e)
    {
        // Formatting the date as a string and parsing it back drops the time of day.
        var date = Convert.ToDateTime(e.NewDate).ToString("dd MMM yyyy");
        dateButton.Date = Convert.ToDateTime(date);
    }

    /// <summary>
    /// Clears the expense item, so the next save is sent as a type 1 statement entry.
    /// </summary>
    private void RemoveClicked(object sender, EventArgs e)
    {
        pickerExpense.SelectedItem = null;
        numericQuantity.Value = null;
        AmountEdit.Text = "0.00";
    }
}
