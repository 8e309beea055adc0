/*
 * Creates the measurements control and binds it to the view model passed in, so XAML bindings
 * resolve against that instance.
 */
using System.Windows.Controls;

namespace BELROREL.DIOS.Modules.ImageView.Measurements
{
    /// <summary>
    /// Interaction logic for MeasurementsView.xaml
    /// </summary>
    public partial class MeasurementsView : UserControl
    {
        public MeasurementsView(MeasurementsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
