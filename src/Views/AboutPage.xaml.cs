/*
 * Builds the About page from its XAML layout with no further setup.
 */
namespace galbedex.Views;

public partial class AboutPage : ContentPage
{
    public AboutPage()
    {
        InitializeComponent();
    }
}
