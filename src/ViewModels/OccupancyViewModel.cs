/*
 * Turns one occupancy report into two chart-ready collections. GetData fetches XML for a date from
 * Igemsdata.Occupancy and stops with an alert if it gets one of three error strings. It then
 * builds MyOccupancy as Available and Booked percentage entries and RoomOccs as per-room labels.
 * MyOccupancy is cleared and refilled in place, while RoomOccs is replaced with a new collection,
 * which is why a property change is raised for it.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;

namespace galbedex.ViewModels
{
    public class OccupancyViewModel : BaseViewModel
    {
        public class Occupancy
        {
            public string HotelOccupancy { get; set; }
            public double HotelBooked { get; set; }
        }
        public ObservableCollection<Occupancy> MyOccupancy { get; set; } = new ObservableCollection<Occupancy>();

        public ObservableCollection<RoomOcc> RoomOccs { get; set; }

        public async void GetData(string ReportDate)
        {
            string result = await Igemsdata.Occupancy(ReportDate);

            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result);

            XmlNodeList xmllist = xmlDoc.GetElementsByTagName("response");
            double occ = 0;
            MyOccupancy.Clear();
            foreach (XmlNode item in xmllist)
            {
                // The occupancy value is a percentage. With 72, the Available entry gets 100 - 72
                // = 28 and the Booked entry below gets 72.
                occ=Convert.ToDouble(item.SelectSingleNode("occupancy").InnerText);
                Occupancy Occ = new Occupancy
                {
                    HotelOccupancy = "Available",
                    HotelBooked = 100- occ

                };
                MyOccupancy.Add(Occ);
            }

            // Booked takes the value from the last response element, or 0 if there is none, so it
            // is added even when the report is empty.
            Occupancy Occupancy = new Occupancy
            {
                HotelOccupancy = "Booked",
                HotelBooked = occ

            };
            MyOccupancy.Add(Occupancy);
           
            xmllist = xmlDoc.GetElementsByTagName("room");
            RoomOccs = new ObservableCollection<RoomOcc>();
            foreach (XmlElement item in xmllist)
            {
                string name=item.GetAttribute("roomname");
                // The roompct attribute's text gets a "%" appended as it stands; for example, "45"
                // becomes "45%", and a missing attribute gives just "%".
                string pct=item.GetAttribute("roompct")+"%";

                RoomOcc RmOccs = new RoomOcc
                {
                    RoomName = name,
                    RoomPct = pct

                };
                RoomOccs.Add(RmOccs);
            }
            OnPropertyChanged("RoomOccs");
        }
    }

    public class RoomOcc
    {
        public string RoomName { get; set; }
        public string RoomPct  { get; set; }
    }
}
