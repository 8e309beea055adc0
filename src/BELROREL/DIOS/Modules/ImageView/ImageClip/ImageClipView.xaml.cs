/*
 * Hosts the image clip panel and its view model, which switches the shared image viewer between
 * crop and other functions. The view model gets the viewer lazily: only after a NotifyLoadEvent
 * naming "ImageClipView" does it fetch the control called "ImageView" from ImageControlManager.
 * The shutter and function commands then call SetFunction on that control and update IsCropState
 * and IsAddMaskState, so the buttons show which tool is active. The back command publishes
 * "ImageClipBack" on CommandInfoEvent.
 */
using BELROREL.DIOS.Modules.ImageView.Consts;
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using IDX.Commons.Enums;
using IDX.Controls.ImageView;
using Prism.Commands;
using Prism.Events;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELROREL.DIOS.Modules.ImageView.ImageClip
{
    /// <summary>
    /// ImageClipView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageClipView : UserControl
    {
        private ImageClipViewModel _imageClipViewModel;
        public ImageClipView(ImageClipViewModel viewModel)
        {
            InitializeComponent();
            _imageClipViewModel = viewModel;
            this.DataContext = _imageClipViewModel;

        }
    }

    public class ImageClipViewModel : NotificationObject
    {
        private IEventAggregator _eventAggregator;
        private ImageControlManager _imageControlManager;
        public ImageClipViewModel(IEventAggregator eventAggregator, ImageControlManager imageControlManager)
        {
            _eventAggregator = eventAggregator;
            _imageControlManager = imageControlManager;
            LoadCommand();

        }

        #region 变量定义

        /// <summary>
        /// Stays null until the first matching load message arrives; later messages reuse the
        /// cached control.
        /// </summary>
        ViewControl _viewControl;
        string _viewControlName = "ImageView";

        private bool _isCropState = false;
        public bool IsCropState
        {
            get { return _isCropState; }
            set
            {
                _isCropState = value;
                this.RaisePropertyChanged("IsCropState");
            }
        }

        private bool _isAddMaskState = false;
        public bool IsAddMaskState
        {
            get { return _isAddMaskState; }
            set
            {
                _isAddMaskState = value;
                this.RaisePropertyChanged("IsAddMaskState");
            }
        }

        #endregion

        public ICommand GoBackCommand { get; set; }     //返回按钮
        private void OnGoBack(object arg)
        {
            _eventAggregator.GetEvent<CommandInfoEvent>().Publish(new CommandInfoEventArgs("ImageClipBack"));
        }

        public ICommand ShutterCommand { get; set; }        //图像裁切
        private void OnShutter(object arg)
        {
            // Any exception is swallowed and the checked state is left unchanged, for example when
            // _viewControl is still null before the load message or when arg is null.
            try
            {
                // The trimmed command parameter is passed as the view name for the crop function.
                string viewName = arg.ToString().Trim();
                this._viewControl.SetFunction(ButtonFunctions.Shutter, viewName);  // IDX 图片裁切设置

                SetCheckedStatus(ButtonFunctions.Shutter);
            }
            catch (Exception)
            {
                //ignore
            }
        }

        public ICommand ImageFunctionCommand { get; set; }       //图像功能（去噪、骨架..）
        private void OnImageFunction(object arg)
        {
            try
            {
                // Enum.Parse accepts a member name or a number string and is case-sensitive. An
                // unknown name throws, the exception is swallowed below, and nothing changes.
                ButtonFunctions functiontype = (ButtonFunctions)Enum.Parse(typeof(ButtonFunctions), arg.ToString());
                this._viewControl.SetFunction(functiontype, null);

                SetCheckedStatus(functiontype);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        #region 私有方法

        private void LoadCommand()
        {
            GoBackCommand = new DelegateCommand<object>(OnGoBack, (obj) => { return true; });
            ShutterCommand = new DelegateCommand<object>(OnShutter, (obj) => { return true; });
            ImageFunctionCommand = new DelegateCommand<object>(OnImageFunction, (obj) => { return true; });
            // Subscribed with Prism defaults, so the handler runs on the publisher's thread.
            _eventAggregator.GetEvent<NotifyLoadEvent>().Subscribe(OnReceivedMessageCommand);
        }

        private void OnReceivedMessageCommand(NotifyLoadEventArgs args)
        {
            // ViewName must be non-null because it is trimmed; all other view names are ignored.
            if (args.ViewName.Trim() == "ImageClipView") // 影像裁切ImageClipView
            {
                if (this._viewControl == null)
                {
                    this._viewControl = _imageControlManager.GetImageControl(_viewControlName);
                }
            }
        }

        private void SetCheckedStatus(ButtonFunctions btntype = ButtonFunctions.None)
        {
            // 默认都未check
            IsCropState = false;
            // Both flags are cleared first, so at most one is true afterwards; for example,
            // Shutter leaves crop true and mask false.
            IsAddMaskState = false;

            switch (btntype)
            {
                case ButtonFunctions.Shutter:    // 影像裁切
                    IsCropState = true;
                    break;
                case ButtonFunctions.AxisSrf:   // 骨架标记
                    IsAddMaskState = true;
                    break;
                default:    //以上之外的操作   UI会使用其他模块，使其他模块残留会此页的部分选中状态。故此处全取消
                    break;
            }
        }
        #endregion
    }
}
