/*
 * Code-behind for the image processing view: after building its XAML content, it binds to the
 * supplied ImageProcessViewModel, which provides every value and command shown.
 */
using System.Windows.Controls;

namespace BELROREL.DIOS.Modules.ImageView.ImageProcess
{
    /// <summary>
    /// ImageProcessView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageProcessView : UserControl
    {
        private ImageProcessViewModel _imageProcessViewModel;

        public ImageProcessView(ImageProcessViewModel viewModel)
        {
            InitializeComponent();
            _imageProcessViewModel = viewModel;
            this.DataContext = _imageProcessViewModel;
        }
    }
}
