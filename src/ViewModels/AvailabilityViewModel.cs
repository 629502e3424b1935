/*
 * Supplies the availability page's view model, whose title comes from App.Title.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;


namespace galbedex.ViewModels
{
    public class AvailabilityViewModel: BaseViewModel
    {
        public AvailabilityViewModel()
        {
            Title = App.Title;
        }
    }

}
