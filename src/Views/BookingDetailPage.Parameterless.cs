/*
 * Adds a parameterless constructor that only builds the page's XAML-defined layout.
 */
using galbedex.ViewModels;
using Microsoft.Maui.Controls;
namespace galbedex.Views;

public partial class BookingDetailPage : ContentPage
{
	public BookingDetailPage()
	{
		// Named XAML elements stay null until this call runs.
		InitializeComponent();
	}
}
