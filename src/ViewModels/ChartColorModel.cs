/*
 * An empty observable list of brushes, ready to hold chart colours.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace galbedex.ViewModels
{
    public class ChartColorModel : ObservableCollection<Brush>
    {
        public ChartColorModel()
        {

        }
    }
}
