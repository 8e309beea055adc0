/*
 * Registers this view's ImageControl element with the view model whenever the Prism region context
 * changes, using the context value as the registration name.
 */
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView;
using BELROREL.RAD.Infrastructure;
using IDX.Controls.ImageView;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;

namespace LANVETOR.DIOS.Modules.ImageView
{
    /// <summary>
    /// ImageControlView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageControlView : UserControl
    {
        private ImageControlViewModel _imageControlViewModel;

        public ImageControlView(ImageControlViewModel imageControlViewModel)
        {
            _imageControlViewModel = imageControlViewModel;
            InitializeComponent();
            this.DataContext = imageControlViewModel;
            var container = RegionContext.GetObservableContext(this);
            // Registration happens only in this handler, so the control is not registered until
            // the region context raises PropertyChanged.
            container.PropertyChanged += ImageControlView_PropertyChanged;
        }

        private void ImageControlView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var region = (ObservableObject<object>)sender;
            var name = ImageControl.Name;
            // A null context falls back to the element's XAML Name; for example, a context value
            // of "Left" registers the control under "Left".
            if(region.Value!=null)
                name = region.Value.ToString();
            _imageControlViewModel.SetImageControl(name, ImageControl);
        }
    }
}
