/*
 * Code-behind for the advanced processing panel: it builds the XAML content, then makes the
 * ImageProcessViewModel passed in its data context, which supplies all bindings and commands.
 */
using System.Windows.Controls;

namespace BELROREL.DIOS.Modules.ImageView.ImageProcess
{
    /// <summary>
    /// AdvanceProcessView.xaml 的交互逻辑
    /// </summary>
    public partial class AdvanceProcessView : UserControl
    {
        private ImageProcessViewModel _imageProcessViewModel;

        public AdvanceProcessView(ImageProcessViewModel viewModel)
        {
            InitializeComponent();
            _imageProcessViewModel = viewModel;
            this.DataContext = _imageProcessViewModel;
        }
    }
}
