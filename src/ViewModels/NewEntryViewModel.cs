/*
 * A view model class with no members beyond an empty constructor.
 */
using Microsoft.Maui;

namespace galbedex.ViewModels
{
    class NewEntryViewModel
    {
        public NewEntryViewModel() {
         

        }
    }
}
