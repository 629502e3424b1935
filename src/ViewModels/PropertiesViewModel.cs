/*
 * Loads the properties the signed-in user may see, together with their daily counts. The
 * constructor checks App.NetworkStatus and starts LoadProperties without awaiting it.
 * LoadProperties copies PropertyCode and Username from Preferences into App and asks
 * Igemsdata.PropertyList for XML for App.StatusDate. For each authorised user element it finds, it
 * stores that user's roleid and fills Properties from every Property element in the document.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using Microsoft.Maui.ApplicationModel;
using galbedex.Models;
using Microsoft.Maui.Storage;

namespace galbedex.ViewModels
{
    public class PropertiesViewModel : BaseViewModel, INotifyPropertyChanged
    {
        public ObservableCollection<Properties> Properties { get; set; } = new ObservableCollection<Properties>();

        public PropertiesViewModel()
        {
            if (!App.NetworkStatus)
            {
                App.Current.MainPage.DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
                return;
            }
            LoadProperties();
        }

       

        public async void LoadProperties()
        {
            App.PropertyCode = Preferences.Get("PropertyCode", "");
            App.Username = Preferences.Get("Username", "");
            XmlDocument xmlList = new XmlDocument();
            string result = await Igemsdata.PropertyList(App.PropertyCode,App.Username, App.StatusDate.ToString("yyyy-MM-dd"));
            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }
            xmlList.LoadXml(result);

            XmlNodeList xmllist = xmlList.GetElementsByTagName("user");
            Properties.Clear();

            foreach (XmlNode user in xmllist)
            {
                // The authorised element must hold text that Convert.ToBoolean accepts, such as
                // "true" or "False". Unauthorised users are skipped, so if none are authorised,
                // Properties stays empty.
                if (Convert.ToBoolean(user.SelectSingleNode("authorised").InnerText)==false) continue;
           
                    // With several authorised users, App.roleid ends up as the last one's.
                    App.roleid = user.SelectSingleNode("roleid").InnerText;

                    // The Property list is read from the whole document, so it is cleared first and
                    // a second authorised user does not add the full set again.
                    Properties.Clear();
                    foreach (XmlNode item in xmlList.GetElementsByTagName("Property"))
                    {
                        // The counts text is split on "/" in the order arrivals, departures,
                        // stayovers, provisional; for example, "3/1/5/0" gives Arrivals 3,
                        // Departures 1, Stayovers 5 and Provisional 0. Fewer than four parts makes
                        // the indexing throw.
                        string[] counts=item.SelectSingleNode("counts").InnerText.Split('/');
                        Models.Properties record = new Models.Properties
                        {
                            GuestHouse = item.SelectSingleNode("GuestHouse").InnerText,
                            ID = item.SelectSingleNode("ID").InnerText,
                            Arrivals = counts[0],
                            Departures = counts[1],
                            Stayovers = counts[2],
                            Provisional = counts[3],
                        };
                        Properties.Add(record);
                    }
                
            }
        }
    }
}
