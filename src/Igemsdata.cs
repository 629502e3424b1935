/*
 * Sends requests to the hotel server's XML API and turns each reply into a string the caller can
 * branch on. Most methods build a small XML request from their arguments and from shared App state
 * such as PropertyCode, PropertyID, Username and resID. Others forward XML the caller has already
 * built. Each request is POSTed to ServerAddress plus an endpoint name, the reply is parsed, and
 * the text of the success child of each response element decides the outcome. Depending on the
 * method, a caller gets back the full reply, a single value, an empty string or "true", and
 * otherwise "unauthorised" or "servererror". SaveBooking writes App.resID from its reply, and
 * UpdateNotes and Entry send App.resID, so what those two act on depends on whatever last set it.
 */
using System.Security;
using System.Text;
using System.Xml;

namespace galbedex;


public static class Igemsdata
{


	static readonly HttpClient client = new HttpClient();

	/// <summary>
	/// The hotel server's address, kept as a preference so a device or a test can point the app at its own server.
	/// </summary>
	static string ServerAddress => Preferences.Get("ServerAddress", "https://mobile.hotelserver.example/mobile/");

	/// <summary>
	/// Fetches one booking by its ID from the "booking" endpoint and returns the whole reply XML
	/// when the server reports success.
	/// </summary>
	internal static async Task<string> Booking(string resID)
	{
		// Stays empty if the reply has no response element, and becomes null if a response has no
		// success child. Neither equals "true", so both end up as "unauthorised".
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<booking>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" key=\"YOUR_API_KEY\"/>");
			// SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so a
			// caller-supplied ID cannot end the element early or add markup.
			sb.Append("<bookingid>" + SecurityElement.Escape(resID) + "</bookingid>");
			sb.Append("</booking>");


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			// The HTTP status code is not inspected. Any body is handed to LoadXml, and a body
			// that is not well-formed XML makes LoadXml throw, which the catch turns into
			// "servererror". StringContent with no encoding argument sends the text as UTF-8 plain
			// text.
			string result = await (await httpClient.PostAsync(ServerAddress + "booking", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			// GetElementsByTagName finds response elements at any depth, and each pass overwrites
			// strResponse. So the last one wins: a reply holding a response with "true" followed
			// by one with "false" is treated as a failure.
			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Asks the "availability" endpoint for a 21-day window starting at CalDate. Both ends are
	/// sent, since todate is CalDate plus 20 days. For example, a CalDate on the 1st of a month
	/// gives a todate on the 21st.
	/// </summary>
	public static async Task<string> InitializeResources(DateTime CalDate)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<bookings>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request fromdate=\"" + CalDate.ToString("yyyy-MM-dd") + "\" todate=\"" + CalDate.AddDays(20).ToString("yyyy-MM-dd") + "\"></request>");
			sb.Append("</bookings>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "availability", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			// The success test sits inside the loop here, unlike most methods. If the reply has no
			// response element at all, strResponse keeps its initial empty string and the method
			// returns "" rather than "unauthorised".
			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
				if (strResponse == "true")
				{
					strResponse = result;
				}
				else
				{
					strResponse = "unauthorised";
				}
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;


	}

	/// <summary>
	/// Loads the property's static data from the "staticdata" endpoint. It identifies the property
	/// by hotel_id alone, with no ghid attribute.
	/// </summary>
	public static async Task<string> StaticData()
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<staticdata>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("</staticdata>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "staticdata", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Uses the same staticdata root element as StaticData but adds ghid and posts to "mobiledata".
	/// The endpoint, not the XML root, decides which data comes back.
	/// </summary>
	public static async Task<string> PropertyData()
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<staticdata>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("</staticdata>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "mobiledata", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Unlike the other builders, it reads no App state: the property code, username and view date
	/// all come from the arguments, and each is escaped before going into an attribute.
	/// </summary>
	public static async Task<string> PropertyList(string PropertyCode, string Username, string viewdate)
	{
		string strResponse = string.Empty;
		try
		{

			StringBuilder sb = new StringBuilder();
			// Adds an explicit XML declaration. The other request builders that do this are
			// UpdateNotes, BookingsSummary, Occupancy and RetrieveVersion.
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<properties>");
			sb.Append("<property hotel_id=\"" + SecurityElement.Escape(PropertyCode) + "\" username=\"" + SecurityElement.Escape(Username) + "\" viewdate=\"" + SecurityElement.Escape(viewdate) + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("</properties>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "mobileproperties", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Checks only what the device reports through MAUI connectivity and makes no request. A true
	/// result means the device has Internet access, not that ServerAddress is reachable. Any other
	/// NetworkAccess value, such as ConstrainedInternet or Local, gives false.
	/// </summary>
	public static bool TestConnection()
	{
		bool bRes = false;
		if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
		{
			bRes = true;
		}
		return bRes;
	}


	/// <summary>
	/// Sends free search text to the "search" endpoint. The text is escaped, so characters like
	/// &amp; or &lt; in a guest name reach the server as data.
	/// </summary>
	public static async Task<string> Search(string SearchText)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<search>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request>" + SecurityElement.Escape(SearchText) + "</request>");
			sb.Append("</search>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "search", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Lists bookings filtered by App.StatusDate and App.BookingStatus, so those two must be set
	/// before the call. The date goes out as yyyy-MM-dd.
	/// </summary>
	public static async Task<string> Bookings()
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<bookings>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request statusdate=\"" + App.StatusDate.ToString("yyyy-MM-dd") + "\" status=\"" + App.BookingStatus + "\"/>");
			sb.Append("</bookings>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "list", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}

			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Returns an empty string on success rather than the reply, so callers test for "" to know the
	/// delete went through.
	/// </summary>
	public static async Task<string> DeleteBlock(string BlockId)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<bookings>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" user=\"" + SecurityElement.Escape(App.Username) + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request deleteid=\"" + SecurityElement.Escape(BlockId) + "\"/>");
			sb.Append("</bookings>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "deleteblock", new StringContent(strXml))).Content.ReadAsStringAsync();

			// The success text is kept in its own variable so that strResponse stays empty on
			// success. Only a failure assigns it "unauthorised".
			string GoodResult = "";
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				GoodResult = thing.SelectSingleNode("success")?.InnerText;
			}
			// No response element, or no success child, leaves GoodResult empty or null. Either
			// way it counts as not "true".
			if (GoodResult != "true")
				strResponse = "unauthorised";

		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Returns just the text of the counts child from the "home" endpoint rather than the whole
	/// reply.
	/// </summary>
	public static async Task<string> HomeCounts()
	{
		string Result = "";

		// The request is built before the try block. An exception raised while building it reaches
		// the caller instead of becoming "servererror".
		StringBuilder sb = new StringBuilder();
		sb.Append("<bookings>");
		sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
		sb.Append("<request statusdate=\"" + App.StatusDate.ToString("yyyy-MM-dd") + "\"/>");
		sb.Append("</bookings>");

		try
		{
			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string text = await (await httpClient.PostAsync(ServerAddress + "home", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(text);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				Result = thing.SelectSingleNode("success")?.InnerText;
			}

			if (Result == "true")
			{
				// Takes counts from the last response element. If that element has no counts
				// child, the method returns null even though success was "true".
				foreach (XmlNode thing in xml.GetElementsByTagName("response"))
					Result = thing.SelectSingleNode("counts")?.InnerText;
			}
			else
			{
				Result = "unauthorised";
			}
		}
		catch
		{
			Result = "servererror";
		}


		return Result;

	}

	/// <summary>
	/// Posts a note for the booking in App.resID. NotesType becomes both the opening and the
	/// closing tag name without escaping, so it must be a valid XML element name for the request to
	/// parse.
	/// </summary>
	public static async Task<string> UpdateNotes(string NotesType, string strNotes)
	{
		string Result = "";
		try
		{



			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			sb.Append("<notes>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" user=\"" + SecurityElement.Escape(App.Username) + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<prevref>" + SecurityElement.Escape(App.resID) + "</prevref>");
			sb.Append("<" + NotesType + ">" + SecurityElement.Escape(strNotes) + "</" + NotesType + "> ");
			sb.Append("</notes>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string text = await (await httpClient.PostAsync(ServerAddress + "mobilenotes", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(text);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				Result = thing.SelectSingleNode("success")?.InnerText;
			}
			// On success Result keeps the literal "true" from the reply, so callers get "true"
			// here, not the reply text.
			if (Result != "true")
				Result = "unauthorised";

		}
		catch
		{
			Result = "servererror";
		}


		return Result;
}


	/// <summary>
	/// Posts a caller-built booking XML to "mobilenewbooking". On success it stores the returned
	/// booking ID in App.resID before returning the whole reply.
	/// </summary>
	public static async Task<string> SaveBooking(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "mobilenewbooking", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);
			// Holds the same live node list that the loop below walks again, so both passes see
			// the same response elements.
			var responses = xml.GetElementsByTagName("response");
			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				foreach (XmlNode thing in responses)
				{
					// The last response element's bookingid wins. A reply without a bookingid
					// child sets App.resID to null, which later calls that send App.resID will
					// pick up.
					App.resID = thing.SelectSingleNode("bookingid")?.InnerText;
				}
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Posts a caller-built block XML to "mobilenewblock". On success it returns the literal
	/// "true", not the reply.
	/// </summary>
	public static async Task<string> SaveBlock(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "mobilenewblock", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}


			if (strResponse != "true")
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}
		return strResponse;

	}

	/// <summary>
	/// Asks for an invoice with caller-built XML and returns only the invoicename text on success.
	/// That text is null if the child is missing, and the result is "" when the reply has no
	/// response element.
	/// </summary>
	public static async Task<string> RetrieveInvoice(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "mobileinvoice", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
				if (strResponse == "true")
					strResponse = thing.SelectSingleNode("invoicename")?.InnerText;
				else
					strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Fetches rates for a room between two dates that the caller passes as already formatted
	/// strings. This overload includes ghid and posts to "rates".
	/// </summary>
	public static async Task<string> Rates(string RoomName, string FromDate, string ToDate)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<rates>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request RoomName=\"" + SecurityElement.Escape(RoomName) + "\" FromDate=\"" + SecurityElement.Escape(FromDate) + "\" ToDate=\"" + SecurityElement.Escape(ToDate) + "\"></request>");
			sb.Append("</rates>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "rates", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}



	/// <summary>
	/// Fetches the audit report for AuditDate. The date is passed through as text, so its format is
	/// whatever the caller supplies.
	/// </summary>
	public static async Task<string> Audit(string AuditDate)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<audit>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request AuditDate=\"" + SecurityElement.Escape(AuditDate) + "\"></request>");
			sb.Append("</audit>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "audit", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Requests a bookings summary for ReportDate and returns the full reply on success.
	/// </summary>
	public static async Task<string> BookingsSummary(string ReportDate)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<bookingssummary>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request ReportDate=\"" + SecurityElement.Escape(ReportDate) + "\"></request>");
			sb.Append("</bookingssummary>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "bookingssummary", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Requests occupancy for ReportDate. It is built the same way as BookingsSummary but uses the
	/// occupancy root element and endpoint.
	/// </summary>
	public static async Task<string> Occupancy(string ReportDate)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append("<occupancy>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request ReportDate=\"" + SecurityElement.Escape(ReportDate) + "\"></request>");
			sb.Append("</occupancy>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "occupancy", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// This overload formats the date itself as yyyy-MM-dd, sends a rate plan name and day period,
	/// omits ghid, and posts to "ratesview" rather than "rates".
	/// </summary>
	public static async Task<string> Rates(DateTime RateDate, string RatePlanName, string DayPeriod)
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<rates>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("<request RatePlanName=\"" + SecurityElement.Escape(RatePlanName) + "\" FromDate=\"" + RateDate.ToString("yyyy-MM-dd") + "\" DayPeriod=\"" + SecurityElement.Escape(DayPeriod) + "\"></request>");
			sb.Append("</rates>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "ratesview", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}



	/// <summary>
	/// Forwards caller-built rate changes to "rateupdate" and returns the whole reply on success.
	/// </summary>
	public static async Task<string> RateUpdate(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "rateupdate", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}



	/// <summary>
	/// Fetches one statement entry by ID and type for the booking in App.resID, so App.resID must
	/// already point at the right booking.
	/// </summary>
	public static async Task<string> Entry(string ID, string EntryType)
	{
		string Result = "";
		try
		{

			{
				StringBuilder sb = new StringBuilder();
	
				sb.Append("<singleentry>");
				sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" resid=\"" + SecurityElement.Escape(App.resID) + "\" entryid=\"" + SecurityElement.Escape(ID) + "\" entrytype=\"" + SecurityElement.Escape(EntryType) +"\" key=\"YOUR_API_KEY\"/>");
				sb.Append("</singleentry>");

				HttpClientHandler handler = new HttpClientHandler();
				HttpClient httpClient = new HttpClient(handler);
				string strXml = sb.ToString();
				string text = await (await httpClient.PostAsync(ServerAddress + "singleentry", new StringContent(strXml))).Content.ReadAsStringAsync();

				// This local only holds the success text. Result is the value the method returns,
				// and it receives either the reply or "unauthorised".
				string strResponse = "";

				XmlDocument xml = new XmlDocument();
				xml.LoadXml(text);

				foreach (XmlNode thing in xml.GetElementsByTagName("response"))
				{
					strResponse = thing.SelectSingleNode("success")?.InnerText;
				}

				if (strResponse == "true")
				{
					Result = text;
				}
				else
				{
					Result = "unauthorised";
				}
			}
		}
		catch
		{
			Result = "servererror";
		}


		return Result;

	}

	/// <summary>
	/// Posts caller-built entry XML to "statemententry" and returns the reply on success.
	/// </summary>
	public static async Task<string> SaveEntry(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "statemententry", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}

	/// <summary>
	/// Uses the same "statemententry" endpoint as SaveEntry, so the XML the caller passes is the
	/// only thing that tells the server to delete rather than save.
	/// </summary>
	public static async Task<string> DeleteEntry(string strXML)
	{
		string strResponse = "";
		try
		{


			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "statemententry", new StringContent(strXML))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Requests expense data with the same staticdata request body as PropertyData, but posts it to
	/// "expensedata".
	/// </summary>
	public static async Task<string> ExpenseData()
	{
		string strResponse = "";
		try
		{

			StringBuilder sb = new StringBuilder();
			sb.Append("<staticdata>");
			sb.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" key=\"YOUR_API_KEY\"/>");
			sb.Append("</staticdata>");

			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);
			string strXml = sb.ToString();
			string result = await (await httpClient.PostAsync(ServerAddress + "expensedata", new StringContent(strXml))).Content.ReadAsStringAsync();

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				strResponse = thing.SelectSingleNode("success")?.InnerText;
			}
			if (strResponse == "true")
			{
				strResponse = result;
			}
			else
			{
				strResponse = "unauthorised";
			}
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}


	/// <summary>
	/// Has no try block and does no success check. It returns the raw reply text, and network
	/// failures surface to the caller as exceptions instead of "servererror".
	/// </summary>
	public static async Task<string> RetrieveVersion()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
		sb.Append("<request>");
		sb.Append("<currversion key=\"YOUR_API_KEY\"/>");
		sb.Append("</request>");

		HttpClientHandler handler = new HttpClientHandler();
		HttpClient httpClient = new HttpClient(handler);
		string strXml = sb.ToString();
		string result = await (await httpClient.PostAsync(ServerAddress + "getversion", new StringContent(strXml))).Content.ReadAsStringAsync();

		return result;
	}

	/// <summary>
	/// Returns an empty string on success, as DeleteBlock does, and "unauthorised" or "servererror"
	/// when the server refuses the update or cannot be reached.
	/// </summary>
	public static async Task<string> CheckedInOut(string strXML)
	{
		string strResponse = "";
		try
		{
			HttpClientHandler handler = new HttpClientHandler();
			HttpClient httpClient = new HttpClient(handler);

			string result = await (await httpClient.PostAsync(ServerAddress + "checkedinout", new StringContent(strXML))).Content.ReadAsStringAsync();

			// As in DeleteBlock, success leaves strResponse empty, and only a reply that is not
			// "true" replaces it.
			string GoodResult = "";
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(result);

			foreach (XmlNode thing in xml.GetElementsByTagName("response"))
			{
				GoodResult = thing.SelectSingleNode("success")?.InnerText;
			}
			if (GoodResult != "true")
				strResponse = "unauthorised";
		}
		catch
		{
			strResponse = "servererror";
		}

		return strResponse;

	}





}
