/*
 * Hands a named image view control from the view to the ImageControlManager given to the
 * constructor. SetImageControl keeps its own reference to the control and registers it with the
 * manager under the given name.
 */
using LANVETOR.DIOS.Modules.ImageView;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using LANVETOR.DIOS.Modules.ImageView.ControlPanel;
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.New.PrismExtension;

namespace BELROREL.DIOS.Modules.ImageView
{
    public class ImageControlViewModel : NotificationObject, IViewModel
    {
        private ImageControlManager _imageControlManager;

        private global::IDX.Controls.ImageView.ViewControl _viewControl;

        public ImageControlViewModel(ImageControlManager imageControlManager)
        {
            this._imageControlManager = imageControlManager;
        }
		public void SetImageControl(string name, global::IDX.Controls.ImageView.ViewControl viewControl)
        {
            this._viewControl = viewControl;
            // The local field is assigned first, so _viewControl stays set even if the manager
            // call throws.
            this._imageControlManager.SetImageControl(name, viewControl);
           
        }

        public void Load()
        {
        }
    }
}
