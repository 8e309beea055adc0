/*
 * Drives the image-view control panel. Toolbar commands act on a viewer control looked up by name.
 * Images load either for reprocessing one acquired image or for read-only viewing of one or many
 * DICOM files, and the shown image is accepted, saved or rejected through ProcessService2.
 * Handlers share AllItemList, _processWorkFlowArgs, currentLayouttype, imageloadType and the
 * dontOperateWhenLayoutChanged flag, which mutes the viewer's layout callback while this class
 * changes the layout itself. Load(WorkFlowArgs) and AttachImageControl must run before Load() and
 * the commands. Image list, annotation and workflow messages arrive as MultipurposeEvent or
 * CommandInfoEvent payloads, and image-arrival app messages drive automatic acceptance.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BELROREL.DIOS.Api.ImageProcessing;
using BELROREL.DIOS.Api.Modality.DICOM;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.DIOS.Modality.AcquisitionService.Model;
using BELROREL.DIOS.Modality.StudyService.Model;
using BELROREL.DIOS.Modality.StudyService.Model.DICOM;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.Interface;
using BELROREL.DIOS.Modules.ImageView.Interface.Model;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.IDX.Controlers.Marks.Config;
using BELROREL.RAD.Controls;
using BELROREL.RAD.Infrastructure;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using BELROREL.RAD.Infrastructure.Services;
using BELROREL.RAD.Infrastructure.WorkFlow;
using BELROREL.RAD.Modules.Common;
using BELROREL.RAD.Modules.Common.Model;
using BELROREL.RAD.Modules.Export.Interface.Event;
using BELROREL.RAD.Modules.Worklist.Interface.Event;
using BELROREL.RAD.Modules.Worklist.Interface.ViewModel;
using BELROREL.RAD.Modules.Stitch.Interface.ViewModel;
using BELROREL.RAD.ServiceProxy;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using IDX.Commons.Dictionary;
using IDX.Commons.Dictionary.Measurements;
using IDX.Commons.Dictionary.Measurements.ROIItems;
using IDX.Commons.Enums;
using IDX.Commons.Logger;
using IDX.Controls.ImageView;
using IDX.IMC.Engine.Container;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Threading;
using log4net;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Drawing;
using BELROREL.RAD.Modules.Common.LifeEvent;
using System.Threading.Tasks;
using BELROREL.DIOS.Infrastructure.Model.Communication;
using BELROREL.RAD.Infrastructure.Communication;
using BELROREL.DIOS.Modules.ImageView.Interface.Events;
using BELROREL.DIOS.Api.Modality;

namespace LANVETOR.DIOS.Modules.ImageView.ControlPanel
{
    public class MainControlPanelViewModel : NotificationObject, IViewModel, INotifyPropertyChanged
    {
        #region Global Var

        /// <summary>
        /// Engine composition, fetched once on the first Load(WorkFlowArgs). Read-only loading, the
        /// auto-accept save in Output and OnLeaveImageView all call through it, so it must exist
        /// before any of those run.
        /// </summary>
        IMCComposition imcComposition;
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private PrivilegeManager _privilegeManager;
        private ImageControlManager _imageControlManager;
        private ProcessService2 _processService;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Set by Load(WorkFlowArgs). Load(), OnAcceptImage and OnAppMessageReceived read its
        /// StudyIDs and PrimarySopUID, and OnImageLoadCompleted overwrites StudyID,
        /// SeriesInstanceUID and PrimarySopUID for stitch results before auto-accepting.
        /// </summary>
        private ImageViewArgs _processWorkFlowArgs;            //单次实次中的参数传递，如重处理则是必要的        
        private LocalizationConfigManager _localizationConfig;
        private StudyService _studyService;
        private DICOMNodeService _dicomNodeService;
        private ISendViewModel _sendViewModel;
        /// <summary>
        /// The layout this class believes the viewer shows. Every handler compares it with the 1x1
        /// string to tell the single view from a grid. It starts at 1x1, matching
        /// InitializationLayout.
        /// </summary>
        private string currentLayouttype = "STANDARD\\1,1";
        /// <summary>
        /// While true, OnImageLayoutChanged ignores viewer layout events, so layout changes made by
        /// this class are not reported back to the image list as user changes. It is set around
        /// each SetImageLayout call or publish here that may raise such an event.
        /// </summary>
        private bool dontOperateWhenLayoutChanged = false;
        private PPACSService _ppacsService;
        private string _attachedImageControlName;
        private StudyManager _studyManager;
        private IRegionManager _regionManager;
        /// <summary>
        /// Read at construction. A missing StitchSign key makes ToLower throw
        /// NullReferenceException, so the view model cannot be created without that setting.
        /// </summary>
        string typeSign = ConfigurationManager.AppSettings["StitchSign"].ToLower().Trim();
        /// <summary>
        /// Trimmed study type from the ExamStudyType message, or empty when that message carries
        /// null.
        /// </summary>
        string examStudyType = "";
        private ViewConfigManager _moduleConfig;
        private SystemConfigManager _systemConfigManager;
        /// <summary>
        /// Replaced wholesale by the AllItemList message from the image list and searched by
        /// PrimarySopUID in most handlers. It is null until that message arrives; Load(),
        /// OnImageLoadCompleted, AcceptOrSaveImage and GetCheckedImagePath handle the null case.
        /// </summary>
        private List<ImageViewItem> AllItemList;
        /// <summary>
        /// Parsed from the ImageAutoAccept setting on every Load(WorkFlowArgs). An unparseable
        /// value leaves it false, because TryParse writes false on failure.
        /// </summary>
        private bool autoAccept = false;
        /// <summary>
        /// The last checked SOP UID list taken from the viewer. When the viewer later reports none
        /// checked, GetCheckedImagePath falls back to this list. OnLeaveImageView captures it
        /// before the viewer is cleared.
        /// </summary>
        private List<string> checkedSopUID;
        private WorkFlowManager _workFlowManager;
        /// <summary>
        /// Fit-in-shutter mode from Process_ImgProcCtrlShutterFitWindow. SetShutterFitType pushes
        /// it into the viewer before shutter clear and clip operations.
        /// </summary>
        bool _isShutterFitWindow;
        /// <summary>
        /// Records how the current image was loaded; the load helpers set it. When leaving,
        /// OnLeaveImageView saves the image for ReProcess and accepts it for Collection.
        /// OnListItemSelectedChanged saves an accepted previous item only when this is ReProcess.
        /// </summary>
        private ImageControlLoadType imageloadType = ImageControlLoadType.ReProcess;
        /// <summary>
        /// Timestamp of the last ProcessingImageArrived message handled. A repeat with the same
        /// timestamp is ignored, so one arrival is not counted twice.
        /// </summary>
        private DateTime? ImageLoadedTimestamp = null;
        /// <summary>
        /// True only while the ImageAcceptedEvent that follows a rejection is being published. Any
        /// OnLeaveImageView running during that publish skips its save and accept.
        /// </summary>
        bool dontAcceptimage = false;
        /// <summary>
        /// Checked once in the constructor. A later change of privilege does not change what
        /// IsAcquisitionProcess reports.
        /// </summary>
        private bool _rejectImagePrivilege = false;
        /// <summary>
        /// Time the tips panel was last hidden. The panel is not shown again until
        /// intervalTimeForTips has passed: hidden at t=0, a load at t=1000 ms shows no tips, while
        /// one at t=3000 ms does.
        /// </summary>
        private DateTime _hideTipsTime = DateTime.Now;
        private int intervalTimeForTips = 2500;
        /// <summary>
        /// Time of the last 1x1 layout request that OnSetLayout let through. Compared with
        /// intervalTimeFor1x1Layout to drop rapid repeats.
        /// </summary>
        private DateTime _layoutTo1x1Time = DateTime.Now;
        private int intervalTimeFor1x1Layout = 2000;
        /// <summary>
        /// Counts image-arrival messages since the last OnImageLoadCompleted, which resets it to
        /// zero. In acquisition mode two arrivals are needed before completion runs.
        /// </summary>
        private int _recImgLoadCompletedTimes = 0;
        /// <summary>
        /// Whether Process was the current workflow at the last ProcessingImageArrived. When false,
        /// completion is postponed; Load() then runs it and sets this back to true.
        /// </summary>
        bool isCurrentWorkFlow = true;
        /// <summary>
        /// JSON payload of the last ProcessingImageArrived message. OnImageLoadCompleted parses it
        /// for stitch results.
        /// </summary>
        private string _imgLoadedArgValue = "";
        private Visibility _addannotationpanelvisibility = Visibility.Collapsed;
        private Visibility _measurementsPanelVisibility = Visibility.Collapsed;
        private Visibility _processpanelvisibility = Visibility.Collapsed;
        private Visibility _setClipPaenlVisibility = Visibility.Collapsed;
        /// <summary>
        /// True after a reprocess load of a single image, false after any read-only load.
        /// OnLayoutTypeChanged reads true as the single-image state when deciding how to move to a
        /// grid.
        /// </summary>
        private bool _buttondisabledinmultigrid = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the services, then subscribes to the message events. The reject reasons XML is
        /// read here, so a missing file makes construction throw. The RejectImage privilege is
        /// fixed for the lifetime of the instance.
        /// </summary>
        public MainControlPanelViewModel(PrivilegeManager privilegeManager, LocalizationConfigManager localizationConfig, StudyService studyService, DICOMNodeService dicomNodeService, ISendViewModel sendViewModel, PPACSService ppacsService, StudyManager studyManager, IRegionManager regionManager, ViewConfigManager moduleConfig, SystemConfigManager systemConfigManager,
            ImageControlManager imageControlManager, ProcessService2 processService, IEventAggregator eventAggregator, WorkFlowManager workFlowManager)
        {
            _privilegeManager = privilegeManager;
            _localizationConfig = localizationConfig;
            _studyService = studyService;
            _dicomNodeService = dicomNodeService;
            _sendViewModel = sendViewModel;
            _ppacsService = ppacsService;
            _studyManager = studyManager;
            _regionManager = regionManager;
            _moduleConfig = moduleConfig;
            _systemConfigManager = systemConfigManager;
            _imageControlManager = imageControlManager;
            _processService = processService;
            _eventAggregator = eventAggregator;
            _workFlowManager = workFlowManager;
            // Keeps the acquisition bindings in step whenever the shared ImageViewContext changes.
            _imageControlManager.ImageViewContextChanged += _imageControlManager_ImageViewContextChanged;
            this.InitializeCommands();
            InitializeRejectReasons();
            _rejectImagePrivilege = _privilegeManager.HasPrivilege("RejectImage");
            // Both overloads of OnReceivedMessageCommand are subscribed. Messages this class
            // publishes itself on MultipurposeEvent come back here too, which is how the reject
            // reason round trip completes.
            _eventAggregator.GetEvent<MultipurposeEvent>().Subscribe(this.OnReceivedMessageCommand);
            _eventAggregator.GetEvent<CommandInfoEvent>().Subscribe(this.OnReceivedMessageCommand);
            _eventAggregator.GetEvent<StitchCompletedEvent>().Subscribe(this.OnStitchCompleted);
            _eventAggregator.GetEvent<ChangeExamItemEvent>().Subscribe(this.OnReadyToChangeExamItem);
            // AppMessageEvent is delivered on the UI thread. Passing false for
            // keepSubscriberReferenceAlive holds the subscriber only by a weak reference.
            _eventAggregator.GetEvent<AppMessageEvent>().Subscribe(this.OnAppMessageReceived, ThreadOption.UIThread, false);
        }
        #endregion

        #region Global Event
        /// <summary>
        /// Detaches the layout and selection handlers before attaching them, so repeated calls keep
        /// one subscription each. It subscribes on the control AttachedImageControl resolves at the
        /// time of the call.
        /// </summary>
        public void LoadEvents()
        {
            AttachedImageControl.ImageLayoutChanged -= OnImageLayoutChanged;
            AttachedImageControl.SelectedImageChanged -= OnSelectedImageChanged;
            AttachedImageControl.ImageLayoutChanged += OnImageLayoutChanged;
            AttachedImageControl.SelectedImageChanged += OnSelectedImageChanged;
            AttachedImageControl.ImageBoxDoubleClicked += OnImageBoxDoubleClicked;
        }
        #endregion

        #region Binding Properties and Commands
        /// <summary>
        /// Toggle flags bound to the tool buttons. SetImageCheckboxButtonSelectStatus clears them
        /// together and sets at most one, so at most one tool appears active after each call.
        /// </summary>
        private bool _IsDeleteMarkState;
        public bool IsDeleteMarkState
        {
            get { return _IsDeleteMarkState; }
            set { _IsDeleteMarkState = value; RaisePropertyChanged("IsDeleteMarkState"); }
        }
        private bool _IsShowRotateAnyDegree;
        public bool IsShowRotateAnyDegree
        {
            get { return _IsShowRotateAnyDegree; }
            set { _IsShowRotateAnyDegree = value; RaisePropertyChanged("IsShowRotateAnyDegree"); }
        }
        private bool _IsZoomState;
        public bool IsZoomState
        {
            get { return _IsZoomState; }
            set { _IsZoomState = value; RaisePropertyChanged("IsZoomState"); }
        }
        private bool _IsMagnifierState;
        public bool IsMagnifierState
        {
            get { return _IsMagnifierState; }
            set { _IsMagnifierState = value; RaisePropertyChanged("IsMagnifierState"); }
        }
        private bool _IsPanState;
        public bool IsPanState
        {
            get { return _IsPanState; }
            set { _IsPanState = value; RaisePropertyChanged("IsPanState"); }
        }
        private bool _IsCropState;
        public bool IsCropState
        {
            get { return _IsCropState; }
            set { _IsCropState = value; RaisePropertyChanged("IsCropState"); }
        }
        private bool _IsShutterFitWindowState;
        public bool IsShutterFitWindowState
        {
            get { return _IsShutterFitWindowState; }
            set { _IsShutterFitWindowState = value; RaisePropertyChanged("IsShutterFitWindowState"); }
        }
        private bool _IsShowCropSelectRegion;
        public bool IsShowCropSelectRegion
        {
            get { return _IsShowCropSelectRegion; }
            set { _IsShowCropSelectRegion = value; RaisePropertyChanged("IsShowCropSelectRegion"); }
        }
        private bool _IsAddMaskState;
        public bool IsAddMaskState
        {
            get { return _IsAddMaskState; }
            set { _IsAddMaskState = value; RaisePropertyChanged("IsAddMaskState"); }
        }
        /// <summary>
        /// Looked up through ImageControlManager on every access, using the name set by
        /// AttachImageControl, so it follows whatever control is registered under that name now. A
        /// name that is set but has no registered control throws. Commands, handlers and load
        /// helpers all go through this getter.
        /// </summary>
        public ViewControl AttachedImageControl
        {
            get
            {
                ViewControl viewControl = _imageControlManager.GetImageControl(this._attachedImageControlName);
                if (_attachedImageControlName != null && viewControl == null)
                {
                    throw new Exception("The attached image control is null." + this._attachedImageControlName);
                }
                return viewControl;
            }
        }
        public bool IsAcquisitionProcess
        {
            // Acquisition mode is stored as given, and reported to the view (Accept, Reasons)
            // only when the user holds the RejectImage privilege.
            get { return _imageControlManager.ImageViewContext.IsAcquisitionProcess && this._rejectImagePrivilege; }
            // Writes the shared ImageViewContext, so other users of ImageControlManager see the
            // mode. It also raises IsImageView, because that getter is derived from this one.
            set
            {
                _imageControlManager.ImageViewContext.IsAcquisitionProcess = value;
                RaisePropertyChanged("IsAcquisitionProcess");
                RaisePropertyChanged("IsImageView");
            }
        }
        public bool IsImageView
        {
            // The inverse of IsAcquisitionProcess, so Save shows wherever Accept does not.
            get { return !IsAcquisitionProcess; }
            // The assigned value is not stored. The getter always derives from
            // IsAcquisitionProcess, so setting only refreshes the binding.
            set
            {
                RaisePropertyChanged("IsImageView");
            }
        }
        /// <summary>
        /// Sub-panel visibilities. The commands open them; the matching back message in the
        /// CommandInfoEvent handler, or ResetSubPanelVisibility, collapses them.
        /// </summary>
        public Visibility AddAnnotationPanelVisibility
        {
            get { return _addannotationpanelvisibility; }
            set
            {
                _addannotationpanelvisibility = value;
                RaisePropertyChanged("AddAnnotationPanelVisibility");
            }
        }
        public Visibility MeasurementsPanelVisibility
        {
            get { return _measurementsPanelVisibility; }
            set
            {
                _measurementsPanelVisibility = value;
                RaisePropertyChanged("MeasurementsPanelVisibility");
            }
        }
        public Visibility ProcessPanelVisibility
        {
            get { return _processpanelvisibility; }
            set
            {
                _processpanelvisibility = value;
                RaisePropertyChanged("ProcessPanelVisibility");
            }
        }
        public Visibility SetClipPaenlVisibility
        {
            get { return _setClipPaenlVisibility; }
            set
            {
                _setClipPaenlVisibility = value;
                RaisePropertyChanged("SetClipPaenlVisibility");
            }
        }
        public bool ButtonDisabledInMultigrid
        {
            get { return _buttondisabledinmultigrid; }
            set
            {
                _buttondisabledinmultigrid = value;
                RaisePropertyChanged("ButtonDisabledInMultigrid");
            }
        }
        private ObservableCollection<RejectReason> _rejectReasons;
        /// <summary>
        /// Filled once by InitializeRejectReasons from the localized XML file.
        /// </summary>
        public ObservableCollection<RejectReason> RejectReasons
        {
            get { return _rejectReasons; }
            set { _rejectReasons = value; this.RaisePropertyChanged("RejectReasons"); }
        }
        private string _txtReason;
        /// <summary>
        /// Reason text bound to the reject dialog; RejectReasonCommand publishes its current value.
        /// Change notification is raised on every assignment, even when the value is unchanged.
        /// </summary>
        public string TxtReason
        {
            get { return _txtReason; }
            set
            {
                if (value != _txtReason)
                    _txtReason = value;
                this.RaisePropertyChanged("TxtReason");
            }
        }

        public ICommand ImageFunctionCommand { get; set; }
        /// <summary>
        /// An argument with the temp_ prefix only updates the highlight: temp_Pan sets IsPanState
        /// and sends nothing to the viewer. Other text must parse as a ButtonFunctions name. A null
        /// or unknown name is logged and ignored, and a valid one goes to the viewer before the
        /// highlight is updated with the same text.
        /// </summary>
        void OnImageFunction(object arg)
        {
            if (arg != null && arg.ToString().Trim().StartsWith("temp_"))
            {
                SetImageCheckboxButtonSelectStatus(arg.ToString().Replace("temp_", ""));
            }
            else
            {
                ButtonFunctions functions;
                if (arg == null || !Enum.TryParse(arg.ToString(), out functions))
                {
                    _logger.Warn("Invalid image function." + arg);
                    return;
                }
                // Shutter clear needs the configured fit-in-shutter mode applied to the viewer
                // before the function runs.
                if (functions == ButtonFunctions.Measurement_ShutterClear)
                {
                    SetShutterFitType();
                }
                AttachedImageControl.SetFunction(functions, null);
                SetImageCheckboxButtonSelectStatus(arg.ToString());
            }
        }
        public ICommand AddMarkCommand { get; set; }
        /// <summary>
        /// Only Left and Right are recognised; they become the text marks L and R. Any other name
        /// does nothing, and a null argument throws.
        /// </summary>
        void OnAddMark(object arg)
        {
            if (arg == null)
            {
                throw new Exception("Mark name is null." + this._attachedImageControlName);
            }
            var markName = arg.ToString();
            if (markName == "Left")
            {
                this.AddCustomMark("L");
            }
            else if (markName == "Right")
            {
                this.AddCustomMark("R");
            }
        }
        bool CanAddMark(object arg)
        {
            return true;
        }
        public ICommand AcceptImageCommand { get; set; }
        /// <summary>
        /// Looks for the workflow's image by querying the study service once per StudyID, stopping
        /// at the first study that holds PrimarySopUID. When none matches, nothing is accepted and
        /// the viewer keeps its image.
        /// </summary>
        void OnAcceptImage(object arg)
        {
            BELROREL.DIOS.Modality.StudyService.Model.Study.Image targetImage = null;
            foreach (var studyid in _processWorkFlowArgs.StudyIDs)
            {
                var targetImageList = GetImages(studyid);
                targetImage = targetImageList.FirstOrDefault(itemimage => itemimage.PrimarySopUID == _processWorkFlowArgs.PrimarySopUID);
                if (targetImage != null)
                {
                    break;
                }
            }
            if (targetImage != null)
            {
                // The string autoaccept, passed by OnImageLoadCompleted for stitch results, makes
                // Output save through the engine composition instead of the attached viewer.
                if (arg != null && arg.GetType() == typeof(String) && arg.ToString() == "autoaccept")
                {
                    AcceptOrSaveImage(targetImage, ImageSaveType.ImageAccept, true);
                    _logger.Info("Auto Accept Image Completed");
                }
                else
                {
                    AcceptOrSaveImage(targetImage, ImageSaveType.ImageAccept, false);
                    _logger.Info("Manual Accept Image Completed");
                }
                // After accepting, the viewer is cleared, and the exam list and ImageAcceptedEvent
                // subscribers are told the image is done.
                this.AttachedImageControl.Clear();
                _logger.Info("OnAcceptImage(arg):AttachedImageControl.Clear();");
                _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ProcessAcceptToExam", null, "MainControlPanelVM-ExamListVM"));
                _eventAggregator.GetEvent<ImageAcceptedEvent>().Publish(new ImageAcceptedEventArgs(null, null));
            }
        }
        bool CanAcceptImage(object arg)
        {
            return true;
        }
        public ICommand RejectImageCommand { get; set; }
        /// <summary>
        /// Finds the viewer's selected image among the items' views. Rejecting only opens the
        /// reason dialog here. The rejection itself runs when RejectReasonCommand publishes
        /// RejectImageCompleted and OnReceivedMessageCommand receives it.
        /// </summary>
        void OnRejectImage(object arg)
        {
            BELROREL.DIOS.Modality.StudyService.Model.Study.Image targetImage = null;
            foreach (var exam in AllItemList)
            {
                targetImage = exam.View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == this.AttachedImageControl.SelectedSOPInstanceUID);
                if (targetImage != null)
                {
                    break;
                }
            }
            if (targetImage != null)
            {
                AcceptOrSaveImage(targetImage, ImageSaveType.RejectImage);
            }
        }
        bool CanRejectImage(object arg)
        {
            return true;
        }
        public ICommand SaveImageCommand { get; set; }
        /// <summary>
        /// Uses the same lookup by the viewer's selected SOP UID. A match is saved, the viewer
        /// cleared and ImageAcceptedEvent published; without a match nothing happens.
        /// </summary>
        void OnSaveImage(object arg)
        {
            BELROREL.DIOS.Modality.StudyService.Model.Study.Image targetImage = null;
            foreach (var exam in AllItemList)
            {
                targetImage = exam.View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == this.AttachedImageControl.SelectedSOPInstanceUID);
                if (targetImage != null)
                {
                    break;
                }
            }
            if (targetImage != null)
            {
                AcceptOrSaveImage(targetImage, ImageSaveType.ImageSave);
                AttachedImageControl.Clear();
                _logger.Info("OnSaveImage(arg):AttachedImageControl.Clear();");
                _eventAggregator.GetEvent<ImageAcceptedEvent>().Publish(new ImageAcceptedEventArgs(null, null));
            }
        }
        bool CanSaveImage(object arg)
        {
            return true;
        }
        public ICommand SaveAsImageCommand { get; set; }
        /// <summary>
        /// Delegates to the process service without looking up an image, then clears the viewer and
        /// publishes ImageAcceptedEvent as Save does.
        /// </summary>
        void OnSaveAsImage(object arg)
        {
            _processService.SaveAsImage();
            AttachedImageControl.Clear();
            _logger.Info("OnSaveAsImage(arg):AttachedImageControl.Clear();");
            _eventAggregator.GetEvent<ImageAcceptedEvent>().Publish(new ImageAcceptedEventArgs(null, null));
        }
        bool CanSaveAsImage(object arg)
        {
            return true;
        }
        public ICommand AddAnnotationCommand { get; set; }
        /// <summary>
        /// AddAnnotation matches no case in SetImageCheckboxButtonSelectStatus, so the call only
        /// clears every tool highlight before the annotation panel opens.
        /// </summary>
        void OnAddAnnotation(object arg)
        {
            SetImageCheckboxButtonSelectStatus("AddAnnotation");
            AddAnnotationPanelVisibility = Visibility.Visible;
        }
        bool CanAddAnnotation(object arg)
        {
            return true;
        }
        public ICommand EnterToNextViewCommand { get; set; }
        /// <summary>
        /// The argument names the panel to open and must not be null. Unknown names only clear the
        /// tool highlights.
        /// </summary>
        void OnEnterToNextView(object arg)
        {
            SetImageCheckboxButtonSelectStatus("AddAnnotation");
            _logger.Info("OnEnterToNextView(arg):NextView=" + arg.ToString());
            switch (arg.ToString())
            {
                case "Measurements":
                    MeasurementsPanelVisibility = Visibility.Visible;
                    break;
                // The process panel is loaded with the exam item that owns the selected image.
                // When nothing is selected, or no item owns it, a message box is shown instead and
                // the panel stays closed.
                case "ImageProcess":
                    _logger.Info("OnEnterToNextView(arg):AttachedImageControl.SelectedSOPInstanceUID=" + AttachedImageControl.SelectedSOPInstanceUID);
                    var targetExam = GetExamItemByPrimarySopUID(this.AttachedImageControl.SelectedSOPInstanceUID);
                    if (targetExam != null)
                    {
                        _eventAggregator.GetEvent<NotifyLoadEvent>().Publish(new NotifyLoadEventArgs("ProcessMainPanelView", targetExam));
                        ProcessPanelVisibility = Visibility.Visible;
                    }
                    else
                    {
                        UserMessageBox.Show(_localizationConfig["Process.MsgBox.NoAvailableImage.Content"], _localizationConfig["Process.MsgBox.NoAvailableImage.Title"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    break;
                // The viewer's fit-in-shutter mode is applied before the clip view is loaded.
                case "SetClip":
                    SetShutterFitType();
                    _eventAggregator.GetEvent<NotifyLoadEvent>().Publish(new NotifyLoadEventArgs("ImageClipView", null));
                    SetClipPaenlVisibility = Visibility.Visible;
                    break;
            }
        }
        bool CanEnterToNextView(object arg)
        {
            return true;
        }
        public ICommand ClearMarksCommand { get; set; }
        void OnClearMarks(object arg)
        {
            AttachedImageControl.SetFunction(ButtonFunctions.Measurement_Clear, null);
            SetImageCheckboxButtonSelectStatus(ButtonFunctions.Measurement_Clear.ToString());
        }
        bool CanClearMarks(object arg)
        {
            return true;
        }
        public ICommand WWWLCommand { get; set; }
        /// <summary>
        /// Moves the display by a fixed 40 per press. WW cases change the first offset and WL cases
        /// the second; LL lowers and RR raises. The argument matches no toggle case, so all tool
        /// highlights are cleared afterwards.
        /// </summary>
        void OnWWWLChanged(object arg)
        {
            switch (arg.ToString())
            {
                case "WLLL":
                    AttachedImageControl.SetWindowLevelOffSet(0, -40);
                    break;
                case "WLRR":
                    AttachedImageControl.SetWindowLevelOffSet(0, 40);
                    break;
                case "WWLL":
                    AttachedImageControl.SetWindowLevelOffSet(-40, 0);
                    break;
                case "WWRR":
                    AttachedImageControl.SetWindowLevelOffSet(40, 0);
                    break;
            }
            SetImageCheckboxButtonSelectStatus(arg.ToString());
        }
        bool CanWWWLChanged(object arg)
        {
            return true;
        }
        public ICommand SetLayoutCommand { get; private set; }
        /// <summary>
        /// Repeated requests for 1x1 within intervalTimeFor1x1Layout (2000 ms) are dropped.
        /// Example: a request at t=0 runs and one at t=1500 ms is ignored.
        /// </summary>
        void OnSetLayout(object arg)
        {
            if (arg.ToString() == "STANDARD\\1,1")
            {
                if (DateTime.Now.Subtract(_layoutTo1x1Time).TotalMilliseconds < intervalTimeFor1x1Layout)
                {
                    return;
                }
                _layoutTo1x1Time = DateTime.Now;
            }
            // Leaving the single view for a grid first asks the user when shapes lie outside the
            // shutter, and a no cancels the change. Staying in 1x1 or moving between grids skips
            // the check.
            bool isConfirmedActionWhenShapeOut = true;
            if (currentLayouttype == "STANDARD\\1,1" && arg.ToString() != "STANDARD\\1,1")
            {
                isConfirmedActionWhenShapeOut = GetShapeOutShutterResult();
            }
            if (isConfirmedActionWhenShapeOut)
            {
                // The layout is only published to the image list here, not applied. The flag is
                // held during the publish, so viewer layout events raised while subscribers handle
                // it are ignored.
                dontOperateWhenLayoutChanged = true;
                _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("LayoutType", arg, "ImageListVM-MainControlPanelVM"));
                dontOperateWhenLayoutChanged = false;
            }
        }
        bool CanSetLayout(object arg)
        {
            return true;
        }
        public ICommand AboutViewOutputComand { get; private set; }
        /// <summary>
        /// The argument must match exactly after trimming, including the comma in
        /// ExportImagesCommand,Export. Other values do nothing.
        /// </summary>
        void OnAboutViewOutput(object arg)
        {
            switch (arg.ToString().Trim())
            {
                case "ArchiveImagesCommand":
                    ImageSend();
                    break;
                case "ExportImagesCommand,Export":
                    ImageExport();
                    break;
            }
        }
        bool CanAboutViewOutput(object arg)
        {
            return true;
        }
        public ICommand RejectReasonCommand { get; set; }
        /// <summary>
        /// This class also subscribes to MultipurposeEvent, so the published reason comes back to
        /// OnReceivedMessageCommand, which performs the rejection.
        /// </summary>
        void OnRejectReason(object arg)
        {
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("RejectImageCompleted", this.TxtReason, "MainControlPanelVM-ExamListVM"));
        }
        bool CanRejectReason(object arg)
        {
            return true;
        }
        #endregion

        #region Command Method

        /// <summary>
        /// 录入命令
        /// </summary>
        private void InitializeCommands()
        {
            this.ImageFunctionCommand = new DelegateCommand<object>(this.OnImageFunction);
            this.AddMarkCommand = new DelegateCommand<object>(this.OnAddMark, this.CanAddMark);
            this.AcceptImageCommand = new DelegateCommand<object>(this.OnAcceptImage, this.CanAcceptImage);
            this.RejectImageCommand = new DelegateCommand<object>(this.OnRejectImage, this.CanRejectImage);
            this.RejectReasonCommand = new DelegateCommand<object>(this.OnRejectReason, this.CanRejectReason);
            this.SaveImageCommand = new DelegateCommand<object>(this.OnSaveImage, this.CanSaveImage);
            this.SaveAsImageCommand = new DelegateCommand<object>(this.OnSaveAsImage, this.CanSaveAsImage);
            this.AddAnnotationCommand = new DelegateCommand<object>(this.OnAddAnnotation, this.CanAddAnnotation);
            this.ClearMarksCommand = new DelegateCommand<object>(this.OnClearMarks, this.CanClearMarks);
            this.WWWLCommand = new DelegateCommand<object>(this.OnWWWLChanged, this.CanWWWLChanged);
            this.SetLayoutCommand = new DelegateCommand<object>(this.OnSetLayout, this.CanSetLayout);
            this.AboutViewOutputComand = new DelegateCommand<object>(this.OnAboutViewOutput, this.CanAboutViewOutput);
            this.EnterToNextViewCommand = new DelegateCommand<object>(this.OnEnterToNextView, this.CanEnterToNextView);
        }

        /// <summary>
        /// 将显示控件绑定到控件面板上去
        /// </summary>
        /// <param name="name"></param>
        public void AttachImageControl(string name)
        {
            this._attachedImageControlName = name;
            LoadEvents();
        }

        /// <summary>
        /// 初始化Layout
        /// </summary>
        public void InitializationLayout()
        {
            AttachedImageControl.SetImageLayout("STANDARD\\1,1");
        }
        #endregion

        #region Receive Message Event

        /// <summary>
        /// Assigning IsAcquisitionProcess writes the same value back into the context and raises
        /// both notifications. The second assignment only re-raises IsImageView.
        /// </summary>
        private void _imageControlManager_ImageViewContextChanged(object sender, ImageViewContext e)
        {
            this.IsAcquisitionProcess = _imageControlManager.ImageViewContext.IsAcquisitionProcess;
            this.IsImageView = !_imageControlManager.ImageViewContext.IsAcquisitionProcess;
        }

        #endregion

        #region Load Or Change Image

        /// <summary>
        /// 此Load主要用于正常的影像处理以及处理后回传三个环节中，加载预处理/处理后图像
        /// </summary>
        public void Load()
        {
            _logger.Info("void Load() Start Run");
            // With no items from the image list it only logs. Otherwise it starts in view mode and
            // takes one of three paths: reprocess, a freshly acquired image, or review of accepted
            // images.
            if (AllItemList != null && AllItemList.Count > 0)
            {
                _logger.Info("MainControlPanelViewModel Load():AllItemList Has Data,PrimarySopUID=" + _processWorkFlowArgs.PrimarySopUID);
                IsAcquisitionProcess = false;
                if (_processWorkFlowArgs.IsReprocess)
                {
                    // The tips panel shows unless it was hidden less than intervalTimeForTips ago.
                    // Without a PrimarySopUID, the first item in the list is reprocessed.
                    if (DateTime.Now.Subtract(_hideTipsTime).TotalMilliseconds > intervalTimeForTips)
                    {
                        _logger.Info("MainControlPanelViewModel Load():Is Reprocess");
                        _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Visible, ""));
                    }
                    AttachedImageControl.Clear();
                    _logger.Info("Load()|ReProcess:AttachedImageControl.Clear();");
                    if (!string.IsNullOrEmpty(_processWorkFlowArgs.PrimarySopUID))
                    {
                        _logger.Info("Load():string.IsNullOrEmpty(_processWorkFlowArgs.PrimarySopUID)=False,PrimarySopUID=" + _processWorkFlowArgs.PrimarySopUID);
                        LoadImageReprocessOrView(ImageLoadMode.ReProcess, _processWorkFlowArgs.PrimarySopUID);
                  
                    }
                    else
                    {
                        _logger.Info("Load():string.IsNullOrEmpty(_processWorkFlowArgs.PrimarySopUID)=True,PrimarySopUID=" + _processWorkFlowArgs.PrimarySopUID);
                        LoadImageReprocessOrView(ImageLoadMode.ReProcess, AllItemList[0].PrimarySopUID);
                        
                    }
                }
                else
                {
                    _logger.Info("MainControlPanelViewModel Load():Is Not Reprocess");
                    var targetExam = AllItemList.FirstOrDefault(itemx => itemx.PrimarySopUID == _processWorkFlowArgs.PrimarySopUID);
                    if (targetExam != null)
                    {
                        _logger.Info("[MainControlPanelViewModel]Load():targetExam Not Null,targetExam Info=\r\n[\r\nStudyID=" + targetExam.Work.StudyID + "\r\nPrimarySopUID=" + targetExam.PrimarySopUID
                            + "\r\nExposeStatus=" + (targetExam.ExposeStatus == null ? "null" : targetExam.ExposeStatus) + "\r\nImageStatus=" + (targetExam.ImageStatus == null ? "null" : targetExam.ImageStatus) + "\r\n]");
                    }
                    // Exposed with no image status means acquired but not yet accepted.
                    // Acquisition mode is set and the load type becomes Collection, so leaving
                    // accepts the image. The viewer is neither cleared nor loaded here; completion
                    // comes through OnAppMessageReceived.
                    if (targetExam != null && targetExam.ExposeStatus != null && targetExam.ExposeStatus == "EXPOSED" && targetExam.ImageStatus == null)
                    {
                        IsAcquisitionProcess = true;
                        if (DateTime.Now.Subtract(_hideTipsTime).TotalMilliseconds > intervalTimeForTips)
                        {
                            _logger.Info("MainControlPanelViewModel Load():Is Collection,Ready To Show Tips Panel");
                            _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Visible, ""));
                        }
                        imageloadType = ImageControlLoadType.Collection;
                    }
                    else
                    {
                        _logger.Info("MainControlPanelViewModel Load():Is Not Reprocess And Is Not Collection");
                        AttachedImageControl.Clear();
                        _logger.Info("Load()|ReView:AttachedImageControl.Clear();");
                        // The layout follows the count of exposed, accepted items: more than 4
                        // gives 4,4, 3 or 4 give 2,2, 2 gives 2,1, and 0 or 1 give 1,1. For
                        // example, 3 accepted items load a 2,2 grid. The flag keeps these layout
                        // events from reaching the image list.
                        var exposedNumber = AllItemList.Count(c => c.ExposeStatus == "EXPOSED" && c.ImageStatus=="ACCEPT");
                        dontOperateWhenLayoutChanged = true;
                        if (exposedNumber > 4)
                        {
                            AttachedImageControl.SetImageLayout("STANDARD\\4,4");
                            currentLayouttype = "STANDARD\\4,4";
                        }
                        else if (exposedNumber > 2)
                        {
                            AttachedImageControl.SetImageLayout("STANDARD\\2,2");
                            currentLayouttype = "STANDARD\\2,2";
                        }
                        else if (exposedNumber > 1)
                        {
                            AttachedImageControl.SetImageLayout("STANDARD\\2,1");
                            currentLayouttype = "STANDARD\\2,1";
                        }
                        else
                        {
                            AttachedImageControl.SetImageLayout("STANDARD\\1,1");
                            currentLayouttype = "STANDARD\\1,1";
                        }
                        dontOperateWhenLayoutChanged = false;
                        _logger.Info("MainControlPanelViewModel Load():Image Number = " + exposedNumber);
                        // Any count other than one, zero included, takes the grid path. Exposed,
                        // accepted items are loaded read-only in list order, queued on the
                        // dispatcher; when there are none, the load type becomes CanNotLoad.
                        if (exposedNumber != 1)
                        {
                            _logger.Info("MainControlPanelViewModel Load():More Than 1 Image,Load Image By Only View");
                            List<ImageViewItem> orderedImageItems = new List<ImageViewItem>();
                            foreach (var eachItem in AllItemList)
                            { 
                                if(eachItem.ExposeStatus =="EXPOSED" && eachItem.ImageStatus == "ACCEPT")
                                {
                                    orderedImageItems.Add(eachItem);
                                }
                            }
                            LoadImageReprocessOrView(ImageLoadMode.OnlyView, orderedImageItems, true);
                            ButtonDisabledInMultigrid = false;
                            _logger.Info("Load imcComposition.Call[Load(),Not IsReprocess,Not Collection]");
                        }
                        else
                        {
                            _logger.Info("MainControlPanelViewModel Load():Only 1 Image");
                            targetExam = AllItemList.FirstOrDefault(itemexam => itemexam.ExposeStatus == "EXPOSED" && itemexam.ImageStatus == "ACCEPT");
                            if (targetExam != null)
                            {
                                // A single stitch result is only viewed. Any other single image is
                                // reprocessed from its acquired file.
                                if (targetExam.ExamDescription.StartsWith("Stitch_"))
                                {
                                    _logger.Info("Load():Is Not Reprocess,Not Collection,Only 1 Iamge,Is Stitch Result Image");
                                    LoadImageReprocessOrView(ImageLoadMode.OnlyView, targetExam);
                                    _logger.Info("Load():LoadOnlyViewImage(targetExam); Completed,targetExam=" + targetExam);
                                }
                                else
                                {
                                    _logger.Info("Load():Is Reprocess,Not Collection,Only 1 Iamge,Is Not Stitch Result Image");
                                    LoadImageReprocessOrView(ImageLoadMode.ReProcess, targetExam.PrimarySopUID);
                                    _logger.Info("Load():LoadReprocessImage(" + _processWorkFlowArgs.PrimarySopUID + "); Completed");

                                }
                            }
                        }
                    }
                }
                // An arrival that came while another workflow was current was left pending; it is
                // completed now that this view is loading.
                if (!this.isCurrentWorkFlow)
                {
                    OnImageLoadCompleted();
                    this.isCurrentWorkFlow = true;
                }
            }
            _logger.Info("void Load() Completed");
        }
        /// <summary>
        /// 此Load方法用于图组拼接中，图像拼接完成后，下一步进入图像处理工作流的数据传递
        /// </summary>
        /// <param name="args"></param>
        public void Load(WorkFlowArgs args)
        {
            _logger.Info("void Load(args) Start Run");
            _processWorkFlowArgs = args as ImageViewArgs;
            _logger.Info("_processWorkFlowArgs:" + _processWorkFlowArgs);
            // Read on every call. A missing ImageAutoAccept key makes ToLower throw
            // NullReferenceException.
            bool.TryParse(ConfigurationManager.AppSettings["ImageAutoAccept"].ToLower().Trim(), out autoAccept);
            // The composition is fetched only once. On that first call only, a stitch workflow
            // with auto-accept also attaches the control named ImageView.
            if (imcComposition == null)
            {
                imcComposition = _imageControlManager.GetIMCComposition();
                if (_processWorkFlowArgs.IsStitchType && autoAccept)
                {
                    this.AttachImageControl("ImageView");
                }
            }
            // A missing or non-boolean setting throws inside the try and is swallowed.
            // _isShutterFitWindow then keeps its previous value, which is false on the first call.
            try
            {
                var shutterFitWindow = ConfigurationManager.AppSettings["Process_ImgProcCtrlShutterFitWindow"].Trim();
                _isShutterFitWindow = Convert.ToBoolean(shutterFitWindow);
            }
            catch (Exception) { }
            _logger.Info("void Load(args) Completed");
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Builds the path from the application base directory and LangSuffix: suffix en gives
        /// Conf\RejectReasonConfig-en.xml. Every Item element needs an integer ReasonID and a
        /// ReasonText attribute, or loading throws. A null XmlResolver stops the document from
        /// resolving external resources.
        /// </summary>
        private void InitializeRejectReasons()
        {
            RejectReasons = new ObservableCollection<RejectReason>();
            string langsuffix = ConfigurationManager.AppSettings["LangSuffix"];
            string xmlFileFullName = AppDomain.CurrentDomain.BaseDirectory + @"Conf\RejectReasonConfig-" + langsuffix + ".xml";

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlFileFullName);
            XmlNodeList itemNodeList = xmlDocument.GetElementsByTagName("Item");
            foreach (XmlNode eachItemNode in itemNodeList)
            {
                RejectReason reasonTemp = new RejectReason();
                reasonTemp.ReasonID = Convert.ToInt32(eachItemNode.Attributes["ReasonID"].Value);
                reasonTemp.ReasonText = eachItemNode.Attributes["ReasonText"].Value;
                RejectReasons.Add(reasonTemp);
            }
        }
        /// <summary>
        /// 主控制面板所接受Message的处理
        /// </summary>
        /// <param name="args"></param>
        private void OnReceivedMessageCommand(MultipurposeEventArgs args)
        {
            if (args.Identification == "AddAnnotationVM-MainControlPanelVM")
            {
                if (args.ParamName == "AnnotationIntoOrBack")
                {
                    AddAnnotationPanelVisibility = Visibility.Collapsed;
                }
                else if (args.ParamName == "ClearAnnotation")
                {
                    this.ClearMarksCommand.Execute(null);
                }
                else if (args.ParamName == "AddMark")
                {
                    AddCustomMark(args.ParamValue.ToString());
                }
            }
            else if (args.Identification == "ImageListVM-MainControlPanelVM")
            {
                // The flag mutes viewer layout events for the whole selection change. View mode is
                // forced afterwards, replacing whatever mode OnListItemSelectedChanged set.
                if (args.ParamName == "ItemSelectedChanged")
                {
                    dontOperateWhenLayoutChanged = true;
                    OnListItemSelectedChanged(args.ParamValue);
                    _imageControlManager.ImageViewContext.IsAcquisitionProcess = false;
                    IsAcquisitionProcess = _imageControlManager.ImageViewContext.IsAcquisitionProcess;
                    dontOperateWhenLayoutChanged = false;
                }
                else if (args.ParamName == "LayoutTypeChanged")
                {
                    // A layout change relayed by the image list is applied here, then view mode is
                    // forced the same way.
                    OnLayoutTypeChanged(args.ParamValue);
                    _imageControlManager.ImageViewContext.IsAcquisitionProcess = false;
                    IsAcquisitionProcess = _imageControlManager.ImageViewContext.IsAcquisitionProcess;
                }
                else if (args.ParamName == "AllItemList")
                {
                    // A payload of any other type sets AllItemList to null.
                    AllItemList = args.ParamValue as List<ImageViewItem>;
                    _logger.Info("ImageListVM-MainControlPanelVM(AllItemList):AllItemList Refresh Completed");
                }
                else if (args.ParamName == "ExamStudyType")
                {
                    examStudyType = args.ParamValue != null ? args.ParamValue.ToString().Trim() : "";
                }
            }
            else if (args.Identification == "ImageViewWF-MainControlPanelVM")
            {
                if (args.ParamName == "LeaveImageView")
                {
                    OnLeaveImageView(args.ParamValue);
                }
            }
            else if (args.Identification == "AddAnnotationVM-ProcessVM")
            {
                // Handled regardless of ParamName: the value is used directly as the mark text.
                AddCustomMark(args.ParamValue.ToString());
            }
            else if (args.Identification == "MainControlPanelVM-ExamListVM")
            {
                if (args.ParamName == "RejectImageCompleted")
                {
                    // The process service rejects with the reason text, or empty text when none
                    // was entered. dontAcceptimage is raised only across the ImageAcceptedEvent
                    // publish, so an OnLeaveImageView reached through it neither saves nor accepts
                    // the rejected image.
                    if(args != null)
                    {
                        _processService.RejectImage(args.ParamValue == null ? ""  : args.ParamValue.ToString());
                    }
                    this.AttachedImageControl.Clear();
                    _logger.Info("OnReceivedMessageCommand(args)|RejectImageCompleted:AttachedImageControl.Clear();");
                    dontAcceptimage = true;
                    _eventAggregator.GetEvent<ImageAcceptedEvent>().Publish(new ImageAcceptedEventArgs(null, null));
                    dontAcceptimage = false;
                }
            }
        }
        /// <summary>
        /// 处理ImageView页中，影像处理栏/图像测量栏/裁切设置栏所回传的收息
        /// </summary>
        /// <param name="args"></param>
        private void OnReceivedMessageCommand(CommandInfoEventArgs args)
        {
            switch (args.OperateName)
            {
                case "MeasurementsBack":
                    MeasurementsPanelVisibility = Visibility.Collapsed;
                    break;
                case "ImageProcessBack":
                    ProcessPanelVisibility = Visibility.Collapsed;
                    break;
                case "ImageClipBack":
                    SetClipPaenlVisibility = Visibility.Collapsed;
                    break;
                case "MeasurementsOperateCommand":
                    // ParamValue is unboxed directly, so it must be a boxed ButtonFunctions value.
                    var measurementCommand = (ButtonFunctions)args.ParamValue;
                    AttachedImageControl.SetFunction(measurementCommand, null);
                    break;
                case "CalibrationExecuteCommand":
                    // Calibration runs only when the viewer allows it and the selected ROI is a
                    // caliper whose shape JSON deserializes; ParamValue goes to the viewer as the
                    // calibration value. When the viewer does not allow it, a message box is
                    // shown, while a selection that is not a caliper is silently ignored.
                    if (AttachedImageControl.SetFunction_CanExecute(ButtonFunctions.Measurement_Calibration, null))
                    {
                        var targetroiitem = AttachedImageControl.GetSelectedROIItem();
                        if (targetroiitem != null && targetroiitem.ROIType == ROIType.CALLIPER)
                        {
                            var calipervalue = SerializeBase<CalliperValue>.Deserialize(targetroiitem.ShapeJOSNString);
                            if (calipervalue != null)
                            {
                                AttachedImageControl.SetFunction(ButtonFunctions.Measurement_Calibration, args.ParamValue);
                            }
                        }
                    }
                    else
                    {
                        UserMessageBox.Show(_localizationConfig["Process.MsgBox.MarkSelectError.Content"], _localizationConfig["Process.MsgBox.MarkSelectError.Title"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    break;
                case "SaveCurrentImage":
                    // ParamValue must be an ImageViewItem. The image of that item matching the
                    // viewer's selection is saved, and the viewer is not cleared.
                    var targetImage = (args.ParamValue as ImageViewItem).View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == this.AttachedImageControl.SelectedSOPInstanceUID);
                    if (targetImage != null)
                    {
                        AcceptOrSaveImage(targetImage, ImageSaveType.ImageSave);
                    }
                    break;
            }
        }
        private void OnStitchCompleted(StitchCompletedEventArgs args)
        {
            // The viewer is cleared when a stitch completes. The getter throws when the attached
            // name has no registered control.
            if (AttachedImageControl != null)
            {
                AttachedImageControl.Clear();
                _logger.Info("OnStitchCompleted(args):Run AttachedImageControl.Clear(); After Stitch");
            }
        }
        private void OnReadyToChangeExamItem(ChangeExamItemEventArgs args)
        {
            // Answers a ReadyToChangeItem request on the same event with a ReturnResult carrying
            // the shutter check. The ReturnResult that comes back to this subscriber fails the
            // operation test and is ignored.
            if (args.TatgetOperation == ChangeExamItemEventArgs.EnmuOperation.ReadyToChangeItem)
            {
                bool result = GetShapeOutShutterResult();
                _eventAggregator.GetEvent<ChangeExamItemEvent>().Publish(new ChangeExamItemEventArgs(ChangeExamItemEventArgs.EnmuOperation.ReturnResult, result));
            }
        }
        #region 动态mark操作
        /// <summary>
        /// Renders the text into a bitmap saved with a random name under the Temp folder of the
        /// mark image path. The mark item refers to it by the relative Temp\ path, and the viewer
        /// receives it as the selected mark. Empty text yields no mark.
        /// </summary>
        private void AddCustomMark(string text)
        {
            string returnpath = @"Temp\";
            string filepath = BELROREL.IDX.Controlers.Marks.Config.Setting.MarkImagePath + returnpath;
            string markimagename = Path.GetRandomFileName() + ".bmp";
            string filename = filepath + markimagename;
            Bitmap image = this.CreateImage(text);
            if (image == null)
                return;
            image.Save(filename);
            image.Dispose();
            MarkItem temMarkItem = new MarkItem();
            temMarkItem.MarkName = text;
            temMarkItem.MenuImageFileName = returnpath + markimagename;
            temMarkItem.DefaultMarkItemObject.MarkImageFileName = returnpath + markimagename;
            AttachedImageControl.SetFunction(ButtonFunctions.Mark_SelectorBySelected, temMarkItem);
        }
        private Bitmap CreateImage(string text)
        {
            // An empty text gives a null bitmap, and AddCustomMark then adds no mark.
            if (string.IsNullOrEmpty(text))
                return null;
            BELROREL.IDX.Controlers.Marks.Config.MarkItem markitemtemp = new BELROREL.IDX.Controlers.Marks.Config.MarkItem();
            // The font is disposed once rendering returns; the bitmap goes to the caller, which
            // saves and disposes it.
            using (Font font = new System.Drawing.Font("", 50))
                return markitemtemp.CreateDefaultMarkItem(text, font);
        }
        #endregion
        /// <summary>
        /// Clears all nine flags, then sets at most one by exact button name, e.g.
        /// Measurement_Shutter lights IsCropState. IsDeleteMarkState and IsShowCropSelectRegion
        /// have no case here, and an empty or unknown name leaves every flag off.
        /// </summary>
        private void SetImageCheckboxButtonSelectStatus(string currentButton)
        {
            IsDeleteMarkState = false;
            IsShowRotateAnyDegree = false;
            IsZoomState = false;
            IsMagnifierState = false;
            IsPanState = false;
            IsCropState = false;
            IsShutterFitWindowState = false;
            IsShowCropSelectRegion = false;
            IsAddMaskState = false;
            switch (currentButton)
            {
                case "RotateDegree":
                    IsShowRotateAnyDegree = true;
                    break;
                case "Zoom":
                    IsZoomState = true;
                    break;
                case "MagnifyingGlass":
                    IsMagnifierState = true;
                    break;
                case "Pan":
                    IsPanState = true;
                    break;
                case "Measurement_Shutter":
                    IsCropState = true;
                    break;
                case "Measurement_ShutterClear":
                    IsShutterFitWindowState = true;
                    break;
                case "Measurement_Mask":
                    IsAddMaskState = true;
                    break;
            }
        }
        #endregion

        #region Image Readly Event
        private void OnImageLayoutChanged(object sender, string layouttype)
        {
            // The flag is checked when the viewer raises the event. The handling itself is queued
            // on the UI dispatcher from a background thread, so it runs after this handler returns
            // and reads viewer state at that later time.
            if (!dontOperateWhenLayoutChanged)
            {
                Thread t = new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //1:影像布局从N*M返回成1*1：对layouttype=STANDARD\\1,1进行处理
                        if (layouttype == "STANDARD\\1,1" && currentLayouttype != layouttype)
                        {
                            // A user-driven return to the single view asks the image list to
                            // reprocess the image that was selected in the grid.
                            string selectedPrimarySopUID = AttachedImageControl.GetSelectedSOPInstanceUID();
                            _logger.Info("OnImageLayoutChanged(sender,layouttype):selectedPrimarySopUID=" + selectedPrimarySopUID);
                            //2019.9.17注意在发送改变图像布局时候，同时发送PrimarySopUID信息
                            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("LayoutChangeAndReProcess", selectedPrimarySopUID, "ImageListVM-MainControlPanelVM"));
                            _logger.Info("OnImageLayoutChanged(sender,layouttype) | selectedPrimarySopUID=" + selectedPrimarySopUID + " | MultipurposeEvent Publish['ImageListVM-MainControlPanelVM','SelectedImageChanged','selectedPrimarySopUID']");
                        }
                        //2:影像布局从1*1恢复成N*M：对layouttype!=STANDARD\\1,1进行处理
                        else if (layouttype != "STANDARD\\1,1" && currentLayouttype == "STANDARD\\1,1")
                        {
                            _logger.Info("OnImageLayoutChanged(sender,layouttype):1x1 To NxN Start");
                            //因为1*1重建回显影像的的时候需要对重建的列表进行过滤
                            dontOperateWhenLayoutChanged = true;
                            // The new grid layout is published under the flag, so layout events
                            // raised while it is handled are not taken as new user changes.
                            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("LayoutType", layouttype, "ImageListVM-MainControlPanelVM"));
                            dontOperateWhenLayoutChanged = false;
                            _logger.Info("OnImageLayoutChanged(sender,layouttype):1x1 To NxN Completed");
                        }

                        // Recorded in every case, including moves between two grids that publish
                        // nothing.
                        currentLayouttype = layouttype;
                    }));
                });
                t.IsBackground = true;
                t.Start();
            }
        }
        private void OnSelectedImageChanged(object sender, string primarysopuid)
        {
            //2019.8.27－注意此处需要判断当前影像布局状态，只有在多张布局模式下，才发送改变图像布局
            if (currentLayouttype != "STANDARD\\1,1" && primarysopuid != null)
            {
                _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("SelectedImageChanged", primarysopuid, "ImageListVM-MainControlPanelVM"));
            }
        }
        private void OnImageBoxDoubleClicked(object sender, string primarysopuid)
        {
            // Double-clicking a grid cell switches to 1x1 without setting the flag. If the viewer
            // raises ImageLayoutChanged for it, OnImageLayoutChanged treats the switch as a user
            // change: from 2,2 it publishes LayoutChangeAndReProcess with the selected SOP UID.
            if (AttachedImageControl.ImageLayoutString != "STANDARD\\1,1")
            {
                AttachedImageControl.SetImageLayout("STANDARD\\1,1");
            }
        }
        #endregion

        #region MainControlPanel Acception Message

        private void OnAppMessageReceived(AppMessageEventArgs args)
        {
            // Handles three topics. Each ProcessingImageArrived and ECMImageArrived message counts
            // one arrival toward OnImageLoadCompleted.
            if (args.Topic == Notification.Topic.IDX_DEVICE.ToString())
            {
                if (args.MessageId == Notification.Message.ProcessingImageArrived.ToString())
                {
                    _logger.Info("OnAppMessageReceived(args):Start,Topic=" + args.Topic + ",MessageId=" + args.MessageId);
                    // Only a new timestamp counts. Its payload is kept for stitch parsing.
                    if (args.Timestamp != this.ImageLoadedTimestamp)
                    {
                        _logger.Info("OnAppMessageReceived(args):ProcessingImageArrived(2nd)");
                        this.ImageLoadedTimestamp = args.Timestamp;
                        _recImgLoadCompletedTimes += 1;
                        _imgLoadedArgValue = args.Value;
                        bool isStitchType = false;
                        // The workflow's first study decides the stitch case. Stitch results
                        // complete on the first arrival, even when another workflow is current.
                        if(_processWorkFlowArgs.StudyIDs != null && _processWorkFlowArgs.StudyIDs.Count >0)
                        {
                            var targetWork = _studyManager.GetWork(_processWorkFlowArgs.StudyIDs.FirstOrDefault());
                            if(targetWork.StudyType != null && targetWork.StudyType == "STITCH"){
                                isStitchType = true;
                            }
                        }
                        if (!isStitchType)
                        {
                            // Outside the stitch case, completion waits while Process is not the
                            // current workflow, leaving Load() to finish it. In acquisition two
                            // arrivals are needed: ProcessingImageArrived makes the count 1 and
                            // nothing happens, then ECMImageArrived makes it 2 and completion
                            // runs. In either order, the second arrival completes.
                            isCurrentWorkFlow = _workFlowManager.IsCurrentWorkFlow("Process");
                            if (isCurrentWorkFlow)
                            {
                                if (_imageControlManager.ImageViewContext.IsAcquisitionProcess)
                                {
                                    if (_recImgLoadCompletedTimes >= 2)
                                    {
                                        OnImageLoadCompleted();
                                    }
                                }
                                else
                                {
                                    OnImageLoadCompleted();
                                }
                            }
                        }
                        else
                        {
                            OnImageLoadCompleted();
                        }
                    }
                }
            }
            else if (args.Topic == "ImageAcquistion")
            {
                if (args.MessageId == "ECMImageArrived")
                {
                    _logger.Info("OnAppMessageReceived(args):Start,Topic=" + args.Topic + ",MessageId=" + args.MessageId);
                    // Counts without a timestamp check, and completes at two arrivals using the
                    // workflow state recorded at the last ProcessingImageArrived.
                    _recImgLoadCompletedTimes += 1;
                    if (_recImgLoadCompletedTimes >= 2 && isCurrentWorkFlow)
                    {
                        OnImageLoadCompleted();
                    }
                }
            }
            else if (args.Topic == "TOMO")
            {
                // TOMO reconstruction toggles the Rebuild tips panel. At the end, the image list
                // is asked to reload with an empty Image as its target.
                if (args.MessageId == "ReconstructionBegin")
                {
                    _logger.Info("OnAppMessageReceived(args):TOMO,ReconstructionBegin,Ready To Open Tips Panel");
                    _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Visible, "Rebuild"));
                }
                else if (args.MessageId == "ReconstructionEnd")
                {
                    _logger.Info("OnAppMessageReceived(args):TOMO,ReconstructionEnd,Ready To Close Tips Panel");
                    _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Collapsed, "Rebuild"));
                    var targetimage = new BELROREL.DIOS.Modality.StudyService.Model.Study.Image();
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ReLoadList", targetimage, "ImageListVM-MainControlPanelVM"));
                }
            }
        }
        #endregion

        #region Image Ready Function
        private void OnImageLoadCompleted()
        {
            // Resets the arrival count at once, then pauses 100 ms on a background thread and
            // queues the rest on the UI dispatcher. The tips panel is hidden at the end in every
            // case, and _hideTipsTime restarts the tips suppression interval.
            _recImgLoadCompletedTimes = 0;
            Thread t = new Thread(() =>
            {
                Thread.Sleep(100);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _logger.Info("OnImageLoadCompleted():Start");

                    if (_processWorkFlowArgs.IsStitchType)
                    {
                        _logger.Info("Image Type Is Stitch");
                        try
                        {
                            _logger.Info("OnImageLoadCompleted():_imgLoadedArgValue=" + _imgLoadedArgValue);
                            // The payload must carry StudyId, SeriesInstanceUID and PrimarySopUID;
                            // the series found by that UID is marked EXPOSED with the current
                            // time. A parse or lookup failure is only logged, and auto-accept
                            // still runs with whatever arguments were set.
                            JObject jParm = JObject.Parse(_imgLoadedArgValue);
                            _processWorkFlowArgs.StudyID = jParm.SelectToken("StudyId").ToString();
                            _processWorkFlowArgs.SeriesInstanceUID = jParm.SelectToken("SeriesInstanceUID").ToString();
                            _processWorkFlowArgs.PrimarySopUID = jParm.SelectToken("PrimarySopUID").ToString();

                            //此处需要将将待拼接的图像的ExposeStatus状态设置为已拼接（主要用于ReloadList）
                            _logger.Info("OnImageLoadCompleted():_processWorkFlowArgs[StudyID=" + _processWorkFlowArgs.StudyID + ",SeriesInstanceUID=" + _processWorkFlowArgs.SeriesInstanceUID + ",PrimarySopUID=" + _processWorkFlowArgs.PrimarySopUID+"]");
                            var targetview = _studyManager.GetView(_processWorkFlowArgs.SeriesInstanceUID);
                            targetview.ExposeStatus = "EXPOSED";
                            targetview.PerformedDatetime = DateTime.Now;
                            _studyService.UpdateSeries(targetview);
                            _logger.Info("OnImageLoadCompleted():_studyService.UpdateSeries(view); Completed,view.StudyID=" + targetview.StudyID + ",view.ViewID=" + targetview.ViewID);

                        }
                        catch (Exception ex)
                        {
                            _logger.Info("OnImageLoadCompleted():Exception ex=" + ex.Message);
                        }
                        _logger.Info("Ready To Accept Image");
                        // The autoaccept argument makes OnAcceptImage save through the engine
                        // composition.
                        AcceptImageCommand.Execute("autoaccept");
                        _logger.Info("OnImageLoadCompleted() | AcceptImageCommand.Execute(null)  Auto Accept Image Completed");
                    }
                    else
                    {

                        _logger.Info("Image Type Is Not Stitch");
                        BELROREL.DIOS.Modality.StudyService.Model.Study.Image targetimage = null;
                        if (AllItemList != null)
                        {
                            _logger.Info("OnImageLoadCompleted():AllItemList != null");
                            // Accepts the first image of the first item that is exposed but has no
                            // image status, switches the load type to ReProcess and asks the image
                            // list to reload. When no such item exists, only the tips panel is
                            // hidden.
                            var notacceptedExam = AllItemList.FirstOrDefault(itemexam => itemexam.ExposeStatus == "EXPOSED" && itemexam.ImageStatus == null);
                            if (notacceptedExam != null)
                            {
                                _logger.Info("OnImageLoadCompleted():notacceptedExam != null");
                                targetimage = notacceptedExam.View.Images.FirstOrDefault();
                                _logger.Info("Ready To Accept Image");
                                AcceptOrSaveImage(targetimage, ImageSaveType.ImageAccept);
                                _logger.Info("Accept Image Completed");
                                //2019.10.26合并Send出现空列表,现将主动接受完影像，将当前影像加载方式转换为"ReProcess",
                                imageloadType = ImageControlLoadType.ReProcess;
                                _logger.Info("OnImageLoadCompleted():Ready To Send Message To ImageListVM And ReLoadList");
                                _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ReLoadList", targetimage, "ImageListVM-MainControlPanelVM"));
                                _logger.Info("OnImageLoadCompleted():ImageListVM ReLoadList Completed");
                            }
                        }
                    }


                    _logger.Info("OnImageLoadCompleted():Ready To Close Tips Panel");
                    _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Collapsed, ""));
                    _hideTipsTime = DateTime.Now;
                    _logger.Info("OnImageLoadCompleted():Completed");
                }));
            });
            t.IsBackground = true;
            t.Start();
        }

        #region OnListItemSelectedChanged
        /// <summary>
        /// 重点根据所选影像的改变来进行相应处理
        /// </summary>
        /// <param name="param"></param>
        private void OnListItemSelectedChanged(object param)
        {
            _logger.Info("void OnListItemSelectedChanged(object param) Start Run");
            ResetSubPanelVisibility();
            // The payload must be a dictionary holding all four keys, or the indexer throws.
            // AllItemList must already be set.
            var changeinfo = param as Dictionary<string, string>;
            string previousItemImageStatus = changeinfo["PreviousItemImageStatus"];
            string previousPrimarySopUID = changeinfo["PreviousPrimarySopUID"];
            string targetItemExposeStatus = changeinfo["TargetItemExposeStatus"];
            string targetPrimarySopUID = changeinfo["TargetPrimarySopUID"];
            var needReload = false;
            _logger.Info("OnListItemSelectedChanged(param):previousItemImageStatus=" + previousItemImageStatus + ",previousPrimarySopUID=" + previousPrimarySopUID
                + ",targetItemExposeStatus=" + targetItemExposeStatus + ",targetPrimarySopUID=" + targetPrimarySopUID+",ButtonDisabledInMultigrid="+ ButtonDisabledInMultigrid.ToString());
            if (currentLayouttype == "STANDARD\\1,1")
            {
                _logger.Info("void OnListItemSelectedChanged(object param):currentLayouttype=1x1");
                //保存前一个Item
                var previousItem = AllItemList.FirstOrDefault(itemx => itemx.PrimarySopUID == previousPrimarySopUID);
                // In the single view the previous item is written before switching. An accepted
                // item that was reprocessed and is not a stitch result is saved; any item whose
                // status is not ACCEPT is accepted, so a null status leads to ImageAccept.
                if (previousItemImageStatus != null && previousItemImageStatus == "ACCEPT")
                {
                    _logger.Info("OnListItemSelectedChanged(param):Previous View Accepted");
                    var previousItemDes = previousItem.View.ViewDescription.Trim();
                    if (!previousItemDes.StartsWith("Stitch_") && imageloadType == ImageControlLoadType.ReProcess)
                    {
                        _logger.Info("OnListItemSelectedChanged(param):!description.StartsWith(\"Stitch_\") && imageloadType == ImageControlLoadType.ReProcess");
                        AcceptOrSaveImage(previousItem.View.Images.FirstOrDefault(), ImageSaveType.ImageSave);
                    }
                }
                else
                {
                    _logger.Info("OnListItemSelectedChanged(param):Previous View Not Accepted");
                    AcceptOrSaveImage(previousItem.View.Images.FirstOrDefault(), ImageSaveType.ImageAccept);
                }
                AttachedImageControl.Clear();
                _logger.Info("OnListItemSelectedChanged(param)|Layout=1x1:AttachedImageControl.Clear();");
                // An exposed target is loaded read-only when it is a stitch result, and otherwise
                // reprocessed, with the tips panel subject to the suppression interval. Either way
                // the list is reloaded afterwards. An unexposed target leaves the viewer empty.
                if (targetItemExposeStatus != null && targetItemExposeStatus == "EXPOSED")
                {
                    _logger.Info("OnListItemSelectedChanged(param):Selected View Exposed");
                    var targetItem = AllItemList.FirstOrDefault(itemx => itemx.PrimarySopUID == targetPrimarySopUID);
                    var targetItemDescription = targetItem.View.ViewDescription.Trim();
                    if (targetItemDescription.StartsWith("Stitch_"))
                    {
                        _logger.Info("OnListItemSelectedChanged(param):Is Stitch Result Image");
                        LoadImageReprocessOrView(ImageLoadMode.OnlyView, targetItem);
                        ButtonDisabledInMultigrid = false;
                        _logger.Info("Load imcComposition.Call[Selected Image EXPOSED,Is Stitch Result Image]");
                    }
                    else
                    {
                        if (DateTime.Now.Subtract(_hideTipsTime).TotalMilliseconds > intervalTimeForTips)
                        {
                            _logger.Info("OnListItemSelectedChanged(param):General Image(Not Stitch Result Image),Ready To Show Tips Panel");
                            _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Visible, ""));
                        }
                        LoadImageReprocessOrView(ImageLoadMode.ReProcess, targetPrimarySopUID);
                        ButtonDisabledInMultigrid = true;
                        _logger.Info("Load ReprocessImage[PrimarySopUID=" + AllItemList[0].PrimarySopUID + ",Selected Image EXPOSED,Not Stitch Result Image]");
                    }
                    needReload = true;
                }
                else
                {
                    _logger.Info("OnListItemSelectedChanged(param):Selected View Not Exposed");
                    ButtonDisabledInMultigrid = true;
                    needReload = false;
                }
                // An exposed item was loaded, so the list is reloaded to show its new status.
                if (needReload)
                {
                    _logger.Info("OnListItemSelectedChanged(param):Need To Reload");
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ReLoadList", null, "ImageListVM-MainControlPanelVM"));
                }
            }
            else
            {
                _logger.Info("void OnListItemSelectedChanged(object param):currentLayouttype=NxN");
                // From a grid, an exposed target goes through OnSetLayout, which applies its 1x1
                // throttle and publishes the layout to the image list. An unexposed target
                // switches the viewer to 1x1 directly and clears it, with the caller's flag muting
                // the viewer event.
                if (targetItemExposeStatus != null && targetItemExposeStatus == "EXPOSED")
                {
                    _logger.Info("OnListItemSelectedChanged(param):Selected View Exposed,Set Layout To 1x1");
                    OnSetLayout("STANDARD\\1,1");
                }
                else
                {
                    _logger.Info("OnListItemSelectedChanged(param):Selected View Not Exposed,Set Layout To 1x1");
                    AttachedImageControl.SetImageLayout("STANDARD\\1,1");
                    AttachedImageControl.Clear();
                    _logger.Info("OnListItemSelectedChanged(param)|Layout=NxN|Selected Image Not Exposed:AttachedImageControl.Clear();");
                }
            }
            SetImageCheckboxButtonSelectStatus("");

            // Acquisition mode depends on the target being exposed and on the previous item's
            // status being null, not on the target's own status.
            if (targetItemExposeStatus == "EXPOSED" && previousItemImageStatus == null)
            {
                _logger.Info("OnListItemSelectedChanged(param):Not Accept,Set IsAcquisitionProcess=True");
                IsAcquisitionProcess = true;
            }
            else
            {
                _logger.Info("OnListItemSelectedChanged(param):Accepted,Set IsAcquisitionProcess=False");
                IsAcquisitionProcess = false;
            }
            _logger.Info("void OnListItemSelectedChanged(object param) Completed");
        }
        #endregion

        #region OnLayoutTypeChanged
        private void OnLayoutTypeChanged(object param)
        {
            _logger.Info("void OnLayoutTypeChanged(object param) Start Run");
            // The payload needs the keys LayoutType, ItemList and CurrentItem. The flag covers the
            // synchronous part; deferred blocks set it again around their own SetImageLayout
            // calls, and currentLayouttype is updated before they run.
            var paraminfo = param as Dictionary<string, object>;
            string layoutType = paraminfo["LayoutType"].ToString().Trim();
            List<ImageViewItem> itemList = paraminfo["ItemList"] as List<ImageViewItem>;
            ImageViewItem currentItem = paraminfo["CurrentItem"] as ImageViewItem;
            dontOperateWhenLayoutChanged = true;
            if (layoutType != "STANDARD\\1,1")
            {
                _logger.Info("void OnLayoutTypeChanged(object param):Change To NxN Start");
                // True means a single reprocessed image is showing, so the current item is saved
                // if accepted and accepted otherwise. A null current item makes that call do
                // nothing.
                if (ButtonDisabledInMultigrid)
                {
                    _logger.Info("void OnLayoutTypeChanged(object param):Current Layout is 1x1");

                    if (currentItem?.ImageStatus != null && currentItem.ImageStatus == "ACCEPT")
                    {
                        AcceptOrSaveImage(currentItem.View.Images.FirstOrDefault(), ImageSaveType.ImageSave);
                    }
                    else
                    {
                        AcceptOrSaveImage(currentItem?.View.Images.FirstOrDefault(), ImageSaveType.ImageAccept);
                    }


                    // Queued on the dispatcher: the viewer is cleared and switched to the grid,
                    // every exposed item is loaded read-only in list order, then the current
                    // item's acquisition SOP UID is selected.
                    Thread t = new Thread(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AttachedImageControl.Clear();
                            _logger.Info("OnLayoutTypeChanged(param)|1x1 To NxN:AttachedImageControl.Clear();");
                            dontOperateWhenLayoutChanged = true;
                            AttachedImageControl.SetImageLayout(layoutType);
                            dontOperateWhenLayoutChanged = false;

                            _logger.Info("OnLayoutTypeChanged(object param):Set Layout Completed,layoutType=" + layoutType);
                            List<ImageViewItem> orderedImageItems = new List<ImageViewItem>();
                            foreach (var eachItem in itemList)
                            {
                                if (eachItem.ExposeStatus != null && eachItem.ExposeStatus == "EXPOSED")
                                {
                                    orderedImageItems.Add(eachItem);
                                }
                            }
                            LoadImageReprocessOrView(ImageLoadMode.OnlyView, orderedImageItems);
                            _logger.Info("Load imcComposition.Call[Change Layout To " + layoutType + ",1x1 To NxN]");
                            AttachedImageControl.SetSelectedSOPInstanceUID(currentItem?.AcquisitionView.PrimarySopUID);
                            _logger.Info("OnLayoutTypeChanged(param):SetSelectedSOPInstanceUID Completed,PrimarySopUID=" + currentItem?.AcquisitionView.PrimarySopUID);
                            ButtonDisabledInMultigrid = false;
                        }));
                    });
                    t.IsBackground = true;
                    t.Start();
                }
                else
                {
                    _logger.Info("void OnLayoutTypeChanged(object param):Current Layout is NxN");
                    // Between grids, only the layout changes. Otherwise a read-only image is
                    // showing in 1x1, so the exposed items are reloaded first and the grid layout
                    // is set after them, again queued on the dispatcher.
                    if (currentLayouttype != "STANDARD\\1,1")
                    {
                        dontOperateWhenLayoutChanged = true;
                        AttachedImageControl.SetImageLayout(layoutType);
                        dontOperateWhenLayoutChanged = false;

                    }
                    else
                    {
                        Thread t = new Thread(() =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                AttachedImageControl.Clear();
                                _logger.Info("OnLayoutTypeChanged(param)|NxN To 1x1:AttachedImageControl.Clear();");
                                LoadImageReprocessOrView(ImageLoadMode.OnlyView, itemList.Where(eachItem => eachItem.ExposeStatus == "EXPOSED").ToList());
                                _logger.Info("Load imcComposition.Call[Change Layout To " + layoutType + ",NxN To MxM]");
                                dontOperateWhenLayoutChanged = true;
                                AttachedImageControl.SetImageLayout(layoutType);
                                dontOperateWhenLayoutChanged = false;
                            }));
                        });
                        t.IsBackground = true;
                        t.Start();
                    }
                }
            }
            else
            {
                _logger.Info("void OnLayoutTypeChanged(object param):Change To 1x1 Start");
                // Moving to the single view: a stitch result is loaded read-only, and any other
                // item is reprocessed by its acquisition SOP UID.
                if (!string.IsNullOrEmpty(currentItem?.View.ViewDescription) && currentItem.View.ViewDescription.Trim().StartsWith("Stitch_"))
                {
                    AttachedImageControl.Clear();
                    _logger.Info("OnLayoutTypeChanged(param)|To 1x1|Stitch Result Image:AttachedImageControl.Clear();");
                    AttachedImageControl.SetImageLayout(layoutType);
                    LoadImageReprocessOrView(ImageLoadMode.OnlyView, currentItem); //此处currentItem至少是拼接之后的影像
                    _logger.Info("Load imcComposition.Call[Change Layout To 1x1,Is Stitch Result Image]");
                }
                else
                {
                    if (DateTime.Now.Subtract(_hideTipsTime).TotalMilliseconds > intervalTimeForTips)
                    {
                        _logger.Info("OnLayoutTypeChanged(param):Ready To Show Tips Panel");
                        _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Publish(new TipsPanelVisibilityEventArgs(Visibility.Visible, ""));
                    }
                    //ReProcess最后一个影像
                    string reprocessImagePrimarySopUID = currentItem?.AcquisitionView.PrimarySopUID ?? "";
                    // With no current item the UID is empty, so GetExamItemByPrimarySopUID returns
                    // null and LoadOnlyViewImage records CanNotLoad, leaving the viewer empty.
                    AttachedImageControl.Clear();
                    _logger.Info("OnLayoutTypeChanged(param)|To 1x1|Ordinary Image:AttachedImageControl.Clear();");
                    AttachedImageControl.SetImageLayout(layoutType);
                    LoadImageReprocessOrView(ImageLoadMode.ReProcess, reprocessImagePrimarySopUID);
                    _logger.Info("Load ReprocessImage[PrimarySopUID=" + reprocessImagePrimarySopUID + ",Change Layout To 1x1,Not Stitch Result Image]");
                }
            }
            // Recorded immediately, even while the queued grid work above has not yet run.
            currentLayouttype = layoutType;
            dontOperateWhenLayoutChanged = false;
            SetImageCheckboxButtonSelectStatus("");
            _logger.Info("void OnLayoutTypeChanged(object param) Completed");
        }
        #endregion

        #region OnLeaveImageView
        //如果是N*M的布局方式要转换关闭的时候转换为1*1
        private void OnLeaveImageView(object param)
        {
            _logger.Info("void OnLeaveImageView(object param) Start Run");

            // Captured before the viewer is cleared, so GetCheckedImagePath can still return these
            // paths after leaving.
            checkedSopUID = AttachedImageControl.GetCheckedSOPInstanceUIDList();

            // Only a payload whose type is exactly ImageViewItem is written. A reprocessed,
            // exposed, accepted image is saved; a collected, exposed, unaccepted image is
            // accepted. Neither happens while dontAcceptimage is set.
            if (param != null && param.GetType() == typeof(ImageViewItem))
            {
                _logger.Info("void OnLeaveImageView(object param):param != null && param.GetType() == typeof(BELROREL.RAD.Modules.Acquisition.ViewModel.ExamItem)");
                var currentItem = param as ImageViewItem;
                if (imageloadType == ImageControlLoadType.ReProcess && currentItem.ExposeStatus != null && currentItem.ExposeStatus == "EXPOSED")
                {
                    _logger.Info("void OnLeaveImageView(object param):imageloadType == ImageControlLoadType.ReProcess && currentItem.ExposeStatus != null && currentItem.ExposeStatus == \"EXPOSED\"");
                    if (currentItem.ImageStatus != null && currentItem.ImageStatus == "ACCEPT" && !dontAcceptimage)
                    {
                        _logger.Info("void OnLeaveImageView(object param):currentItem.ImageStatus != null && currentItem.ImageStatus == \"ACCEPT\" && !dontAcceptimage");
                        AcceptOrSaveImage(currentItem.View.Images.FirstOrDefault(), ImageSaveType.ImageSave);
                        _logger.Info("void OnLeaveImageView(object param):_processService.SaveImage();");
                    }
                }
                else if (imageloadType == ImageControlLoadType.Collection && currentItem.ExposeStatus != null && currentItem.ExposeStatus == "EXPOSED" && currentItem.ImageStatus == null && !dontAcceptimage)
                {
                    _logger.Info("void OnLeaveImageView(object param):imageloadType == ImageControlLoadType.Collection && currentItem.ExposeStatus != null && currentItem.ExposeStatus == \"EXPOSED\" && currentItem.ImageStatus == null && !dontAcceptimage");
                    AcceptOrSaveImage(currentItem.View.Images.FirstOrDefault(), ImageSaveType.ImageAccept);
                    _logger.Info("void OnLeaveImageView(object param):_processService.AcceptImage();");
                }
            }
            // The viewer returns to 1x1 under the flag, so the image list is not told. The viewer,
            // engine composition, tool highlights and sub-panels are then all reset.
            dontOperateWhenLayoutChanged = true;
            AttachedImageControl.SetImageLayout("STANDARD\\1,1");
            dontOperateWhenLayoutChanged = false;
            AttachedImageControl.Clear();
            imcComposition.Clear();
            _logger.Info("OnLeaveImageView(param):AttachedImageControl.Clear(); imcComposition.Clear();");
            ButtonDisabledInMultigrid = true;
            SetImageCheckboxButtonSelectStatus("");
            ResetSubPanelVisibility();
            _logger.Info("void OnLeaveImageView(object param) Completed");
        }
        #endregion

        #region ImageExport
        //严格控制导出列表中的图片数量以及内容
        private void ImageExport()
        {
            // Collects the accepted images of every exposed study. Each distinct presentation
            // image file goes to the exporter with a sibling whose .dcm is replaced by .ecm, so
            // a.dcm also exports a.ecm. Then one DatasetExported event is published per collected
            // image, presentation or not.
            _logger.Info("OnExport() Start");

            var workImages = GetWorkImageEntities();

            //Publish Exporter Event
            var studyIDs = workImages.Select(item => item.Work.StudyID).Distinct().ToList();
            var dicomFiles = workImages.Where(item => item.Image.ImageType == ImageType.PresentationImage.ToString())
                                 .Select(item => item.Image.ImageFileName).Distinct().ToList();

            List<string> exportFiles = new List<string>();
            foreach (var item in dicomFiles)
            {
                exportFiles.Add(item);
                exportFiles.Add(item.Replace(".dcm", ".ecm"));
            }

            _eventAggregator.GetEvent<ShowExporterEvent>().Publish(new ShowExporterEventArgs(dicomFiles, exportFiles));

            var imageEvent = _eventAggregator.GetEvent<ImageEvent>();
            foreach (var work in workImages)
            {
                if (imageEvent != null)
                {
                    var e = new ImageEventArgs(ImageEventName.DatasetExported) { EventData = new Dictionary<string, string>() { { "StudyId", work.Work.StudyID }, { "SeriesInstanceUID", work.Image.SeriesInstanceUID }, { "PrimarySopUID", work.Image.PrimarySopUID } } };
                    imageEvent.Publish(new CompositeEventArgs<ImageEventArgs>(e));
                }
            }
            _logger.Info("OnExport() End");
        }
        #endregion

        #region ImageSend
        private void ImageSend()
        {
            // Stops with a message when no archive node is configured or no accepted image exists.
            // Otherwise the images are handed to the send view model before ArchiveImagesEvent is
            // published.
            _logger.Info("OnExport() Start");

            var archiveNodeList = _dicomNodeService.GetArchiveNodes();
            if (archiveNodeList.Count < 1)
            {
                UserMessageBox.Show(_localizationConfig["Worklist.MsgBox.Exception.NoArchiveNode"],
                   _localizationConfig["Common.MsgBox.Caption.Information"], MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var workImages = GetWorkImageEntities();
            if (workImages.Count == 0)
            {
                UserMessageBox.Show(_localizationConfig["Worklist.MsgBox.Exception.SelectedWorkNoImage"],
                   _localizationConfig["Common.MsgBox.Caption.Information"], MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            _sendViewModel.WorkImages = workImages;
            _eventAggregator.GetEvent<ArchiveImagesEvent>().Publish(EventArgs.Empty);
        }
        #endregion

        private List<WorkImage> GetWorkImageEntities()
        {
            // Keeps only ACCEPT images, each paired with the Work of the first exposed item met
            // for its study. AllItemList must already be set.
            List<WorkImage> entities = new List<WorkImage>();
            List<string> studyIDs = new List<string>();

            // Images are queried once per study of the exposed items.
            foreach (ImageViewItem imageViewItem in AllItemList)
            {
                if (imageViewItem.ExposeStatus != null && imageViewItem.ExposeStatus == "EXPOSED" && !studyIDs.Contains(imageViewItem.Work.StudyID))
                {
                    studyIDs.Add(imageViewItem.Work.StudyID);
                    var imageEntities = GetImages(imageViewItem.Work.StudyID);
                    foreach (var image in imageEntities)
                    {
                        if (image.ImageStatus == ImageStatus.ACCEPT.ToString())
                        {
                            entities.Add(new WorkImage(imageViewItem.Work, image));
                        }
                    }
                }
            }

            return entities;
        }

        public List<BELROREL.DIOS.Modality.StudyService.Model.Study.Image> GetImages(string studyID)
        {
            // Queries the study service with a single StudyID equality criterion.
            Criteria criteria = new Criteria()
            {
                QueryCriterias = new List<QueryCriteria>()
                {
                    new QueryCriteria()
                    {
                        Field = "StudyID",
                        QueryOperator = QueryOperator.Equal,
                        FieldValue = studyID
                    }
                }
            };
            return _studyService.GetImages(criteria);
        }

 
        #region Get Checked Image Path
        public List<string> GetCheckedImagePath(out string studyid, out string studyinstanceuid, out string protocolname)
        {
            // Returns the file names of checked images that belong to non-stitch items, ordered by
            // item and then by checked UID. The out values come from the last match and stay empty
            // when nothing matches or AllItemList is null. When the viewer reports no checked
            // images, the list remembered in checkedSopUID is used.
            string checksopuidstext = "";
            studyid = "";
            studyinstanceuid = "";
            protocolname = "";
            List<string> imagepath = new List<string>();
            if (AllItemList != null)
            {
                var checksopuids = AttachedImageControl.GetCheckedSOPInstanceUIDList();
                if (checksopuids != null && checksopuids.Count > 0)
                {
                    checkedSopUID = checksopuids;
                    foreach (var temp in checksopuids)
                    {
                        checksopuidstext = checksopuidstext + temp + "\r\n";
                    }
                    _logger.Info("GetCheckedImagePath(out,out,out):CheckedSopUID=\r\n" + checksopuidstext.Trim());
                    checksopuidstext = "";
                }
                if (checkedSopUID == null)
                {
                    checkedSopUID = new List<string>();
                }
                foreach (var image in AllItemList)
                {
                    // Stitch items are skipped by their ExamDescription prefix, so their images
                    // never appear in the result.
                    if (!image.ExamDescription.StartsWith("Stitch_"))
                    {
                        foreach (var itemuid in checkedSopUID)
                        {
                            var targetimage = image.View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == itemuid);
                            if (targetimage != null)
                            {
                                imagepath.Add(targetimage.ImageFileName);
                                studyid = targetimage.StudyID;
                                studyinstanceuid = targetimage.StudyInstanceUID;
                                protocolname = image.ViewID;
                                checksopuidstext = checksopuidstext + "{studyid=" + studyid + ",studyinstanceuid=" + studyinstanceuid + ",protocolname(ViewID)=" + protocolname + ",ImagePath=" + targetimage.ImageFileName + "}\r\n";
                            }
                        }

                    }
                }
                _logger.Info("GetCheckedImagePath(out,out,out):Return Result Info=\r\n" + checksopuidstext.Trim());
            }
            return imagepath;
        }
        #endregion

        private ImageViewItem GetExamItemByPrimarySopUID(string uid)
        {
            // Returns the first item whose view contains an image with that UID. Returns null for
            // a null or empty UID, or when nothing matches.
            ImageViewItem examitem = null;
            if (!string.IsNullOrEmpty(uid))
            {
                foreach (var itemexam in AllItemList)
                {
                    var targetimage = itemexam.View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == uid);
                    if (targetimage != null)
                    {
                        examitem = itemexam;
                        break;
                    }
                }
            }
            return examitem;
        }

        private void ResetSubPanelVisibility()
        {
            AddAnnotationPanelVisibility = Visibility.Collapsed;
            MeasurementsPanelVisibility = Visibility.Collapsed;
            ProcessPanelVisibility = Visibility.Collapsed;
            SetClipPaenlVisibility = Visibility.Collapsed;
            _logger.Info("ResetSubPanelVisibility():Close Sub Panel(AddAnnotationPanel,MeasurementsPanel,ProcessPanel,SetClipPaenl)");
        }

        #region LoadImageReprocessOrView
        /// <summary>
        /// Selects the branch taken by LoadImageReprocessOrView.
        /// </summary>
        enum ImageLoadMode
        {
            ReProcess,//重处理情况下的影像加载模式--单张
            OnlyView,//非重处理情况下的影像加载模式，多张或一张（无论多张或一张，都是不可编辑的，包括Collection加载的图像在内
        }
        /// <summary>
        /// Recorded in imageloadType by the load helpers.
        /// </summary>
        enum ImageControlLoadType
        {
            Collection,//影像采集
            OnlyView,//影像回显
            ReProcess,//影像重处理
            CanNotLoad,//影像不存在，无法加载
        }
        private void LoadImageReprocessOrView(ImageLoadMode targetmode, object targetparam, bool needAsync)
        {
            // With needAsync, the load is queued on the UI dispatcher from a background thread, so
            // the caller returns before it runs.
            if (needAsync)
            {
                Thread t = new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadImageReprocessOrView(targetmode, targetparam);
                    }));
                });
                t.IsBackground = true;
                t.Start();
            }
            else
            {
                LoadImageReprocessOrView(targetmode, targetparam);
            }
        }
        private void LoadImageReprocessOrView(ImageLoadMode targetmode, object targetparam)
        {
            _logger.Info("LoadImageReprocessOrView(" + targetmode + "," + targetparam + "):Start");
            // ReProcess takes a SOP UID string or an ImageViewItem. It reprocesses only when the
            // item's acquired file exists on disk, and otherwise falls back to read-only viewing.
            // OnlyView takes a list or a single item. Types are matched exactly, so other payloads
            // load nothing, and a null payload throws at GetType.
            if (targetmode == ImageLoadMode.ReProcess)
            {
                #region 图像重处理
                bool isacquired = false;
                string primarysopuid = "";
                ImageViewItem targetexam = null;
                if (targetparam.GetType() == typeof(string))
                {
                    primarysopuid = targetparam.ToString().Trim();
                    targetexam = GetExamItemByPrimarySopUID(primarysopuid);
                }
                else if (targetparam.GetType() == typeof(ImageViewItem))
                {
                    targetexam = targetparam as ImageViewItem;
                    primarysopuid = targetexam.PrimarySopUID;
                }
                if (targetexam != null)
                {
                    if (targetexam.AcquisitionView.AcquiredImageFile != null)
                    {
                        if (File.Exists(targetexam.AcquisitionView.AcquiredImageFile))
                        {
                            isacquired = true;
                        }
                    }
                }
                if (isacquired)
                {
                    LoadReprocessImage(primarysopuid);
                }
                else
                {
                    LoadOnlyViewImage(targetexam);
                }
                #endregion
            }
            else if (targetmode == ImageLoadMode.OnlyView)
            {
                #region 影像回显目前考虑单张和多张回显
                if (targetparam.GetType() == typeof(List<ImageViewItem>))
                {
                    LoadOnlyViewImageList(targetparam as List<ImageViewItem>);
                }
                else if (targetparam.GetType() == typeof(ImageViewItem))
                {
                    LoadOnlyViewImage(targetparam as ImageViewItem);
                }
                #endregion
            }
            _logger.Info("LoadImageReprocessOrView(" + targetmode + "," + targetparam + "):Completed");
        }
        private void LoadReprocessImage(string primarysopuid)
        {
            // Looks the item up by AcquisitionView.PrimarySopUID and needs both the acquired file
            // and its .dcm sibling, e.g. b.ecm with b.dcm in the same folder. With no matching
            // item the load type is unchanged. Any exception is only logged.
            try
            {
                _logger.Info("LoadReprocessImage(primarysopuid):Start,primarysopuid=" + primarysopuid);
                //保证要进行处理的影像Acquire对象必须存在
                ImageViewItem item = AllItemList.FirstOrDefault(itemexam => itemexam.AcquisitionView.PrimarySopUID == primarysopuid);
                if (item != null)
                {
                    _logger.Info("LoadReprocessImage(primarysopuid):targetItem Not Null");
                    string acquiredImageFile = item.AcquisitionView.AcquiredImageFile;
                    string targetDCMImage = acquiredImageFile.Replace(".ecm", ".dcm");
                    if (File.Exists(acquiredImageFile) && File.Exists(targetDCMImage))
                    {
                        _processService.ReprocessImage(primarysopuid);
                       imageloadType = ImageControlLoadType.ReProcess;
                        _logger.Info("LoadReprocessImage(primarysopuid):ReprocessImage Completed,PrimarySopUID=" + primarysopuid + ",imageloadType=" + imageloadType);
                    }
                    else
                    {
                        imageloadType = ImageControlLoadType.CanNotLoad;
                        _logger.Info("LoadReprocessImage(primarysopuid):Image File Not Existed,imageloadType=" + imageloadType);
                    }
                }
                ButtonDisabledInMultigrid = true;
            }
            catch (Exception ex)
            {
                _logger.Error("LoadReprocessImage Exception:" + ex.Message);
            }
        }
        private void LoadOnlyViewImage(ImageViewItem targetexam)
        {
            // Reached from the reprocess branch, a null targetexam or a null file gives CanNotLoad.
            string acquiredImageFile = (targetexam?.AcquisitionView.AcquiredImageFile ?? "").Trim();
            // The engine loads the .dcm sibling of the acquired file. Success sets OnlyView and a
            // missing file sets CanNotLoad; both end in the read-only state.
            string targetDCMImage = acquiredImageFile.Replace(".ecm", ".dcm");
            if (File.Exists(targetDCMImage))
            {
                imcComposition.Call("IDX.IMC.Engine.LoadFile", "LoadDicomFile", new object[] { imcComposition.AppID, targetDCMImage });
                imageloadType = ImageControlLoadType.OnlyView;
                _logger.Info("LoadOnlyViewImage(targetexam):Load Image For View Completed,PrimarySopUID=" + targetexam.AcquisitionView.PrimarySopUID + ",imageloadType=" + imageloadType);

            }
            else
            {
                imageloadType = ImageControlLoadType.CanNotLoad;
                _logger.Info("LoadOnlyViewImage(targetexam):Image File Not Existed,imageloadType=" + imageloadType);
            }
            ButtonDisabledInMultigrid = false;
        }
        private void LoadOnlyViewImageList(List<ImageViewItem> targetlist)
        {
            // Writes the existing .dcm paths, one per line, to ImagePath.temp in the base
            // directory, replacing earlier content, and has the engine load that list. Missing
            // files are skipped; when none exist, the load type becomes CanNotLoad. A null list
            // only sets the read-only state.
            if (targetlist != null)
            {
                string filetext = "";
                foreach (var item in targetlist)
                {
                    string acquiredImageFile = (item.AcquisitionView.AcquiredImageFile ?? "").Trim();
                    string targetdcmimagefile = acquiredImageFile.Replace(".ecm", ".dcm");
                    if (File.Exists(targetdcmimagefile))
                    {
                        filetext = filetext + targetdcmimagefile + "\r\n";
                    }
                }
                filetext = filetext.Trim();
                if (!string.IsNullOrEmpty(filetext))
                {
                    string tempfilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImagePath.temp");
                    File.WriteAllText(tempfilename, filetext);
                    imcComposition.Call("IDX.IMC.Engine.LoadFile", "LoadDicomFileList", new object[] { imcComposition.AppID, tempfilename });
                    imageloadType = ImageControlLoadType.OnlyView;
                    _logger.Info("LoadOnlyViewImage(targetexam):Load Image For View Completed,imageloadType=" + imageloadType + ",ImageFilePath=\r\n" + filetext);
                }
                else
                {
                    imageloadType = ImageControlLoadType.CanNotLoad;
                    _logger.Info("LoadOnlyViewImage(targetexam):Image File Not Existed,imageloadType=" + imageloadType);
                }
            }
            ButtonDisabledInMultigrid = false;
        }
        #endregion

        #region Shutter and Mult winodow
        private void SetShutterFitType()
        {
            // Writes the configured fit-in-shutter mode only when the viewer's current mode
            // differs.
            if (AttachedImageControl.FitInShutterEnbaled != _isShutterFitWindow)
            {
                AttachedImageControl.FitInShutterEnbaled = _isShutterFitWindow;
            }
        }
        #endregion

        #region GetAndJudgeShapeOutShutterResult
        /// <summary>
        /// 获取图像当前的Shutter区域形状超出[false]或正常包含[true]的结果
        /// </summary>
        /// <returns></returns>
        public bool GetShapeOutShutterResult()
        {
            _logger.Info("GetShapeOutShutterResult():Start");
            bool returnresult;
            bool isshapeoutshutter = AttachedImageControl.HasShapeOutShutter();
            if (isshapeoutshutter)
            {
                _logger.Info("GetShapeOutShutterResult():Has Shape Out Shutter");
                //[1],shape超过或进入shutter，如果带有shutter操作之前询问用户
                var result = UserMessageBox.Show(_localizationConfig["Process.MsgBox.ShapeOutShutter.Content"],
                              _localizationConfig["Process.MsgBox.ShapeOutShutter.Title"],
                              MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.OK);
                // Only a true result counts as consent; any other answer cancels the action.
                if (result == true)
                {
                    _logger.Info("GetShapeOutShutterResult():User Allowed");
                    returnresult = true;
                }
                else
                {
                    _logger.Info("GetShapeOutShutterResult():User Rejected");
                    returnresult = false;
                }
            }
            else
            {
                _logger.Info("GetShapeOutShutterResult():Has Not Shape Out Shutter");
                returnresult = true;
            }
            _logger.Info("GetShapeOutShutterResult():Completed,Result=" + returnresult);
            return returnresult;
        }
        #endregion

        /// <summary>
        /// The three actions AcceptOrSaveImage can perform on an image.
        /// </summary>
        private enum ImageSaveType
        {
            ImageAccept,
            RejectImage,
            ImageSave,
        }
        private void AcceptOrSaveImage(BELROREL.DIOS.Modality.StudyService.Model.Study.Image image, ImageSaveType operatetype, bool autoaccept = false)
        {
            // Does nothing for a null image. For every type, reject included, the viewer content
            // is first written to the image's .dcm and icon paths. Accept then has the process
            // service accept, Reject opens the configured reason dialog in DialogRegion and
            // notifies the exam list, and Save has the process service save.
            if (image != null)
            {
                _logger.Info("AcceptOrSaveImage(image,operatetype,autoaccept):image != null");

                var task = GetImageFileName(image);
                _logger.Info("AcceptOrSaveImage(image,operatetype,autoaccept):GetImageFileName(image) Completed");
                // GetImageFileName finishes synchronously, so Result returns at once. Item2 and
                // Item3 are the .dcm and icon paths.
                Output(task.Result.Item2, task.Result.Item3, autoaccept);

                _logger.Info("AcceptOrSaveImage(image,operatetype,autoaccept):operatetype=" + operatetype);

                if (operatetype == ImageSaveType.ImageAccept)
                {
                    _processService.AcceptImage();
                    string acquisitionMode = "";
                    if (AllItemList != null)
                    {
                        foreach (var eachItem in AllItemList)
                        {
                            var matchedImage = eachItem.View.Images.FirstOrDefault(itemimage => itemimage.PrimarySopUID == image.PrimarySopUID);
                            if (matchedImage != null)
                            {
                                acquisitionMode = eachItem.View.AcquisitionMode;
                                break;
                            }
                        }
                    }
                    _logger.Info(string.Format("AcceptOrSaveImage(image,operatetype,autoaccept):acquisitionMode={0},IsAcquisitionProcess:{1}", acquisitionMode, _imageControlManager.ImageViewContext.IsAcquisitionProcess));
                    // Reconstruction starts only when the matching item's acquisition mode is TOMO
                    // and the shared context is in acquisition mode. Accepting a reviewed TOMO
                    // image therefore starts nothing.
                    if (acquisitionMode == BELROREL.DIOS.Api.Devices.AcquisitionMode.TOMO.ToString() && _imageControlManager.ImageViewContext.IsAcquisitionProcess)
                    {
                        _processService.StartTOMOReconstructionAsync(image.PrimarySopUID);
                        _logger.Info("AcceptOrSaveImage(image,operatetype,autoaccept):StartTOMOReconstructionAsync(" + image.PrimarySopUID + ") Completed");
                    }
                }
                else if (operatetype == ImageSaveType.RejectImage)
                {
                    // The dialog view comes from the Exam section's AddRejectReasonView setting
                    // and may be a relative or absolute URI.
                    var targetView = _moduleConfig["Exam"]["AddRejectReasonView"];
                    var uri = new Uri(targetView, UriKind.RelativeOrAbsolute);
                    _regionManager.RequestNavigate("DialogRegion", uri);
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("RejectImage", null, "MainControlPanelVM-ExamListVM"));
                }
                else if (operatetype == ImageSaveType.ImageSave)
                {
                    _processService.SaveImage();
                }
                _logger.Info("AcceptOrSaveImage(image,operatetype,autoaccept):Completed");
                return;
            }
        }

        private async Task<Tuple<string, string, string>> GetImageFileName(BELROREL.DIOS.Modality.StudyService.Model.Study.Image image)
        {
            // Builds the three paths by plain concatenation, so ImageFolder must end with a
            // separator; the icon folder replaces \Image with \Icon. Folder D:\Data\Image\,
            // primary 1.2 and secondary 1.3 give D:\Data\Image\1.3.ecm, D:\Data\Image\1.2.dcm and
            // D:\Data\Icon\1.2.jpg. A rejected image's .dcm path gets .d appended.
            if (image == null)
            {
                return null;
            }

            var ppacsInfo = _ppacsService.GetPPacsInfo();
            var imageFolder = ppacsInfo.ImageFolder;
            var iconFolder = imageFolder.Replace("\\Image", "\\Icon");

            var ecmFile = imageFolder + image.SecondarySopUID + ".ecm";
            var dcmFile = imageFolder + image.PrimarySopUID + ".dcm";
            var iconFile = iconFolder + image.PrimarySopUID + ".jpg";

            if (image.ImageStatus == ImageStatus.REJECT.ToString())
            {
                dcmFile += ".d";
            }

            var tuple = new Tuple<string, string, string>(ecmFile, dcmFile, iconFile);
            return await Task.FromResult(tuple);
        }

        private void Output(string dcmFile, string iconName, bool autoaccept = false)
        {
            // Backslashes are doubled because the paths are placed inside a JSON string literal:
            // C:\x.dcm becomes C:\\x.dcm and parses back to C:\x.dcm. Auto-accept saves through
            // the engine composition with a fixed view string and a count of zero; otherwise the
            // attached viewer saves. The result is only logged.
            dcmFile = dcmFile.Replace("\\", "\\\\");
            iconName = iconName.Replace("\\", "\\\\");
            var jsonInfo = "{\"SaveFileList\":{\"DCM_PRESENTATION_WWWL\":{\"FileName\":\"" + dcmFile + "\",\"JPGName\":\"" + iconName + "\"}}}";

            _logger.Info("Output(dcmFile,iconName,autoaccept):jsonInfo=" + jsonInfo);

            var jsonObj = JsonConvert.DeserializeObject<Hashtable>(jsonInfo);
            if (autoaccept)
            {
                //保存时需要提示文件是否存在
                var curView = "/0,0,0,0";
                var saveAppCount = 0;
                var param = new object[] { imcComposition.AppID, curView, saveAppCount, jsonObj };
                var isOk = imcComposition.Call("IDX.IMC.Engine.LoadFile", "Save", param);
                _logger.Info("Auto Accept:Save Image Name:" + dcmFile + " | Image Control Save Result:" + isOk);
            }
            else
            {
                var isOk = AttachedImageControl.Save(jsonObj);
                _logger.Info("Manual Accept:Save Image Name:" + dcmFile + " | Image Control Save Result:" + isOk);
            }
        }
        #endregion
    }
}
