/*
 * Sets the injected view model as the data context and, once the view has loaded, calls its Load
 * and then its OnViewLoaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELROREL.DIOS.Modules.ImageView.ImageList
{
    /// <summary>
    /// ImageListView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageListView
    {

        public ImageListView(ImageListViewModel viewmodel)
        {
            InitializeComponent();

            DataContext = viewmodel;
            Loaded += OnLoaded;
            
        }
        /// <summary>
        /// Load runs before OnViewLoaded, and both act on whatever view model is in DataContext
        /// when Loaded fires.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ImageListViewModel).Load();
            (DataContext as ImageListViewModel).OnViewLoaded();
        }

    }
}
