/*
 * Code-behind for the main processing panel, which builds its XAML and uses the given
 * ImageProcessViewModel as data context for all of its bindings and commands.
 */
using System.Windows.Controls;

namespace BELROREL.DIOS.Modules.ImageView.ImageProcess
{
    /// <summary>
    /// ProcessMainPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessMainPanelView : UserControl
    {
        private ImageProcessViewModel _imageProcessViewModel;

        public ProcessMainPanelView(ImageProcessViewModel viewModel)
        {
            InitializeComponent();
            _imageProcessViewModel = viewModel;
            this.DataContext = _imageProcessViewModel;
        }
    }
}
