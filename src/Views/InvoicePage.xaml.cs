/*
 * Shows an invoice in a web view built from the given name, and sends links containing ".pdf" to
 * the system launcher instead of loading them in the page.
 */
using System;
using System.Linq;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using galbedex.Views;

namespace galbedex.Views;

public partial class InvoicePage : ContentPage
{
    public InvoicePage(string invoicename)
    {
        InitializeComponent();
        Browser.Source = "https://www.invoiceportal.example/store/mobileinvoices/" + invoicename;
    }

    protected void WebOnNavigating(object sender, WebNavigatingEventArgs e)
    {
        // Substring match, so ".pdf" anywhere in the URL, query included, counts.
        if (e.Url.Contains(".pdf"))
        {
            var uri = new Uri(e.Url);
            Launcher.OpenAsync(uri);
            // Set before returning, since the launch is not awaited; the web view stays on the
            // invoice.
            e.Cancel = true;
        }
    }
}
