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
