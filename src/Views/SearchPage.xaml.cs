/*
 * Runs a search by swapping the page's binding context for a new view model built from the trimmed
 * search text, and opens a detail page for a tapped result.
 */
using galbedex.Models;
using galbedex.ViewModels;
using galbedex.Views;
using Microsoft.Maui.Controls;
using System;

namespace galbedex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SearchPage : ContentPage
{
    public SearchPage()
    {
        InitializeComponent();
        Title = App.Title;
    }

    void StartSearch(System.Object sender, System.EventArgs args)
    {
        BindingContext = new SearchViewModel((SearchText.Text ?? "").Trim());
    }

    async void OnItemSelected(System.Object sender, System.EventArgs args)
    {
        // The tapped element's binding context must be a BookingItems, or the cast throws.
        var item = (BookingItems)((BindableObject)sender).BindingContext;

        await Navigation.PushAsync(new BookingDetailPage(item.Id, 0));
    }

}
