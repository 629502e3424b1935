namespace galbedex;

using galbedex.Views;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

// Main shell of MAUI app
public partial class AppShell : Shell
{
    // Newly created shell
    public AppShell()
    {
        // Loads the XAML, whose only route is StartupPage.
        InitializeComponent();
    }
}

//********************************************************************
// CommonCode - commonly use utilities throughout app
//********************************************************************

internal class CommonCode
{
	public static bool TestInternet() 
	{
		bool connectStatus = false;

        // Only full Internet access counts as online; ConstrainedInternet, Local or None all
        // return false.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
			connectStatus = true;
		}
		else 
		{
			connectStatus = false;
		}
		return connectStatus;
	}

	// The new PIN's checks, shared by the credentials page and Change PIN: one line per problem,
	// "" when the new PIN and its repeat are fine.
	public static string NewPinErrors(string newP, string repeatP)
	{
		string errors = "";
		if (string.IsNullOrEmpty(newP))
		{
			errors += "Enter new PIN.\n";
		}
		else if (newP.Length != 4)
		{
			errors += "New PIN must be 4 digits.\n";
		}
		else if (string.IsNullOrEmpty(repeatP))
		{
			errors += "Enter Repeat PIN.\n";
		}
		else if (newP != repeatP)
		{
			errors += "New PIN must match Repeat PIN.\n";
		}
		return errors;
	}

	// General error handling
	public static string ConnError(string ErrorCode)
	{
		string strError;
		if (ErrorCode == "connerror" )
		{
			strError = "No internet connection.\nConnect and retry.";
		}
		else if (ErrorCode == "servererror")
		{
			strError = "iGEMS server error.\nPlease try again later.";
		}
        else
        {
            // Any other code, including null or an unknown string, falls through to the
            // unauthorised message.
            strError = "Unauthorised iGEMS User.";
        }
        return strError;
	}
}
