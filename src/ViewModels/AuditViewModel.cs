/*
 * Loads the audit trail for one date into a bindable collection. GetEvents first checks
 * App.NetworkStatus and shows an alert when it is false. Otherwise it asks Igemsdata.Audit for an
 * XML string. If one of three error strings comes back instead of XML, the call ends with an alert
 * whose text comes from CommonCode.ConnError. Otherwise each AuditResults element becomes one
 * AuditItems record in ItemsAudit, replacing the rows it held before.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using galbedex.Models;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage; 
using Microsoft.Maui.ApplicationModel;


namespace galbedex.ViewModels
{
    public class AuditViewModel: BaseViewModel
    {	
        public ObservableCollection<AuditItems> ItemsAudit { get; set; } = new ObservableCollection<AuditItems>();
        public async void GetEvents(string AuditDate)
        {
            if (!App.NetworkStatus)
            {
                App.Current.MainPage.DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            }

            else
            {
                string result = await Igemsdata.Audit(AuditDate);

                if (result=="connerror" || result=="servererror" || result=="unauthorised")
                {
                    App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    return;
                }
            

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(result);

                XmlNodeList xmllist = xmlDoc.GetElementsByTagName("AuditResults");
                // Clearing happens only after a successful fetch, so a network or server error
                // leaves the previous date's rows on screen.
                ItemsAudit.Clear();

                foreach (XmlNode item in xmllist)
                {
                    AuditItems record = new AuditItems();

                    // Each child element is read without a null check, so every listed child must
                    // exist in each AuditResults element or the read throws.
                    record.UserID = item.SelectSingleNode("UserID").InnerText;
                    record.AuditDate = item.SelectSingleNode("AuditDate").InnerText;
                    record.AuditTime = item.SelectSingleNode("AuditTime").InnerText;
                    record.AuditDescription = item.SelectSingleNode("AuditDescription").InnerText;
                    record.RecordID = item.SelectSingleNode("RecordID").InnerText;
                    record.BookingRef = item.SelectSingleNode("BookingRef").InnerText;
                    record.Surname = item.SelectSingleNode("Surname").InnerText;
                    // Status must be whole-number text that Convert.ToInt64 accepts, such as "3";
                    // an empty or non-numeric value throws.
                    record.Status = Convert.ToInt64(item.SelectSingleNode("Status").InnerText);
                    ItemsAudit.Add(record);
                }
            }
        }
    }
}
