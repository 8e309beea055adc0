/*
 * Runs the "Process" workflow, which shows the image view screen and decides how the user may
 * leave it. Invoke loads the image list and control panel view models from ImageViewArgs and,
 * unless the args are of stitch type, navigates three UI regions on the dispatcher thread.
 * NavigateTo is the entry point for every move. For any target other than "Process" it first runs
 * CanNavigateToOthers, then usually publishes leave and selection events through
 * BeforeNavigateToOthers. It then fills the target's args with study IDs or images and passes them
 * to the workflow manager. Subscriptions to ImageAcceptedEvent and MultipurposeEvent let other
 * modules send the screen back or on to Exam.
 */
using BELROREL.RAD.Infrastructure;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.WorkFlow;
using BELROREL.IDX.Controlers.Marks.Config;
using BELROREL.RAD.Modules.Acquisition.Interface.Interface;
using BELROREL.RAD.Modules.Export.Interface;
using BELROREL.RAD.Modules.Print.Interface;
using BELROREL.RAD.Modules.Stitch.Interface;
using BELROREL.RAD.Modules.Worklist.Interface;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using LANVETOR.DIOS.Modules.ImageView.ControlPanel;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BELROREL.RAD.Infrastructure.Events;
using log4net;
using System.Windows;

using BELROREL.DIOS.Modules.ImageView.Interface.Model;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.DIOS.Modules.ImageView.MainView;
using BELROREL.DIOS.Modules.ImageView.ImageList;
using BELROREL.DIOS.Api.ImageProcessing;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.RAD.Controls;
using IDX.Commons.Enums;
using BELROREL.DIOS.Modules.ImageView.Interface.Events;
using BELROREL.DIOS.Api.Modality.Acquisition;


namespace BELROREL.DIOS.Modules.ImageView
{
    public class ImageViewWorkFlow : WorkFlow
    {
        #region fields
        ScreenConfigManager _screenConfig;
        SystemConfigManager _systemConfigManager;
        LocalizationConfigManager _localizationConfigManager;
        ViewConfigManager _viewConfigManager;
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        ProcessService2 _processService2;
        private IEventAggregator _eventAggregator = null;
        IRegionManager _regionManager = null;
        ImageViewArgs _processWorkFlowArgs;
        /// <summary>
        /// Public and shared: the same singleton ImageControlManager receives a fresh
        /// ImageViewContext on every Invoke.
        /// </summary>
        public ImageControlManager _imageControlManager;
        ImageMainViewModel _imageMainViewModel;
        ImageListViewModel _imageListViewModel;
        MainControlPanelViewModel _mainControlPanelViewModel;
        /// <summary>
        /// Set to true at the end of a successful Invoke, and cleared after any NavigateTo whose
        /// target is not "Process".
        /// </summary>
        bool _isInImageView = false;
        StudyService _studyService;
        AcquisitionService _acquisitionService;

        /// <summary>
        /// Source of every message, title and button label shown by this class; lookups go through
        /// its string indexer.
        /// </summary>
        LocalizationConfigManager _localizationConfig;
        #endregion

        #region ctor
        /// <summary>
        /// Only stores the injected services, then subscribes to events. The Module registers this
        /// class as a singleton, so there is one set of subscriptions for the application's
        /// lifetime.
        /// </summary>
        public ImageViewWorkFlow(WorkFlowManager workFlowManager, IEventAggregator eventAggregator,
            ScreenConfigManager screenConfigManager, IRegionManager regionManager,
            SystemConfigManager systemConfigManager, LocalizationConfigManager localizationConfigManager,
            ViewConfigManager viewConfigManager, ProcessService2 processService, ImageControlManager imageControlManager, LocalizationConfigManager localizationConfig, ImageMainViewModel imageMainViewModel, ImageListViewModel imageListViewModel, StudyService studyService, MainControlPanelViewModel mainControlPanelViewModel, AcquisitionService acquisitionService) : base(workFlowManager, eventAggregator, screenConfigManager, localizationConfigManager)
        {
            _eventAggregator = eventAggregator;
            _screenConfig = screenConfigManager;
            _regionManager = regionManager;
            _systemConfigManager = systemConfigManager;
            _viewConfigManager = viewConfigManager;
            this._processService2 = processService;
            this._imageControlManager = imageControlManager;
            this._localizationConfig = localizationConfig;
            this._imageMainViewModel = imageMainViewModel;
            this._imageListViewModel = imageListViewModel;
            this._studyService = studyService;
            this._mainControlPanelViewModel = mainControlPanelViewModel;
            this._acquisitionService = acquisitionService;
            SubscribeEvents();
        }



        /// <summary>
        /// The name "Process" is what NavigateTo tests for and what OnImageAcceptedEvent passes to
        /// IsCurrentWorkFlow. The Module calls this before RegisterWorkFlow, so the name is set
        /// when the manager first sees the workflow.
        /// </summary>
        public void Initialize()
        {
            WorkFlowName = "Process";
        }

        void SubscribeEvents()
        {
            _eventAggregator.GetEvent<ImageAcceptedEvent>().Subscribe(OnImageAcceptedEvent);
            _eventAggregator.GetEvent<MultipurposeEvent>().Subscribe(OnReceivedMessageCommand);
        }

        /// <summary>
        /// Stitch and Worklist are always allowed, and Exam depends on the loaded works. Any other
        /// name, including Print and unknown names, falls through and returns true.
        /// </summary>
        public  override  bool CanNavigateTo(string workFlowName, WorkFlowArgs workFlowArgs)
        {       
            switch (workFlowName)
            {                
                case "Stitch": return true;
                case "Worklist": return true;
                case "Exam": return CanNavigateToExam(workFlowArgs);
            }


            return true;
        }

        /// <summary>
        /// Returns early if a previous step already cancelled the args. A failed
        /// CanNavigateToOthers check sets Cancel, so the caller sees the refusal.
        /// </summary>
        public override void NavigateTo(string workFlowName, WorkFlowArgs args)
        {
            if (args.Cancel) return;
            if (workFlowName != "Process")
            {
                bool canNavigateToOthers = CanNavigateToOthers(workFlowName, args);
                if (!canNavigateToOthers)
                {
                    args.Cancel = true;
                    return;
                }
            }
            _logger.Info("[ImageView]NavigateTo(workFlowName,args):Start,workFlowName=" + workFlowName);
            // Worklist is the only outgoing target that does not call BeforeNavigateToOthers here.
            // NavigateToWorklist calls it itself, after its exit prompt, so a cancelled prompt
            // publishes no leave events.
            switch (workFlowName)
            {
                case "Process":
                    Invoke(args);
                    break;
                case "Exam":
                    BeforeNavigateToOthers();
                    NavigateToExam(args);
                    break;
                case "Print":
                    BeforeNavigateToOthers();
                    NavigateToPrint(args);
                    break;
                case "Worklist":
                    NavigateToWorklist(args);
                    break;
                case "Stitch":
                    BeforeNavigateToOthers();
                    NavigateToStitch(args);
                    break;
                default:
                    BeforeNavigateToOthers();
                    base.NavigateTo(workFlowName, args);
                    break;
            }

            _logger.Info("[ImageView]NavigateTo(workFlowName,args):Completed,workFlowName=" + workFlowName);
            // This runs for any outgoing target, even if the target method set Cancel because the
            // args had the wrong type.
            if (workFlowName != "Process")
            {
                _isInImageView = false;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Builds the args other workflows receive when coming from here, holding the distinct
        /// StudyIDs of the exam items in first-seen order. For example, items with studies A, A, B
        /// give [A, B]. StudyIDs stays null when the collection is null or empty.
        /// </summary>
        public override WorkFlowArgs GetWorkFlowEventArgs()
        {
            ImageViewArgs args = new ImageViewArgs();
            if (_imageListViewModel.ExamItemCollection != null && _imageListViewModel.ExamItemCollection.Count > 0)
            {
                args.StudyIDs = new List<string>();
                foreach (var itemExam in _imageListViewModel.ExamItemCollection)
                {
                    if (!args.StudyIDs.Contains(itemExam.Work.StudyID))
                    {
                        args.StudyIDs.Add(itemExam.Work.StudyID);
                    }
                }
            }
            return args;
        }
        /// <summary>
        /// Exam is allowed only when at least one work is loaded and no work has RegSource
        /// "Import". For example, two works, one of them imported, give false at the first imported
        /// one.
        /// </summary>
        private bool CanNavigateToExam(WorkFlowArgs arg)
        {
            bool bEnable = false;
            if (this._imageListViewModel != null && this._imageListViewModel.Works != null && this._imageListViewModel.Works.Count > 0)
            {
                bEnable = true;
                foreach (BELROREL.DIOS.Modality.StudyService.Model.Study.Work itemWork in this._imageListViewModel.Works)
                {
                    if (itemWork.RegSource != null && itemWork.RegSource == "Import")
                    {
                        bEnable = false;
                        break;
                    }
                }
            }
            return bEnable;
        }
        /// <summary>
        /// Anything other than ImageViewArgs cancels the call. The context is set on the control
        /// manager before the list loads, and IsAcquisitionProcess is true unless the args mark a
        /// reprocess.
        /// </summary>
        public override void Invoke(WorkFlowArgs args)
        {
            _processWorkFlowArgs = args as ImageViewArgs;
            if (_processWorkFlowArgs == null)
            {
                args.Cancel = true;
                return;
            }
            ImageViewContext imageViewContext = new ImageViewContext();
            imageViewContext.IsAcquisitionProcess = !_processWorkFlowArgs.IsReprocess;
            _imageControlManager.SetImageViewContext(imageViewContext);
            _imageListViewModel.Load(_processWorkFlowArgs);
            if (!_processWorkFlowArgs.IsStitchType)
            {
                // Dispatcher.Invoke runs the region navigation on the UI thread and blocks until
                // it is done. The control panel therefore loads after the views have been
                // requested.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var uri = new Uri(_viewConfigManager["ImageView"]["ImageMainView"], UriKind.RelativeOrAbsolute);
                    _regionManager.RequestNavigate("ShellView_MainContentRegion", uri);

                    var controlUri = new Uri(_viewConfigManager["ImageView"]["MainControlPanelView"], UriKind.RelativeOrAbsolute);
                    _regionManager.RequestNavigate("ImageControl_MainControlPanel", controlUri);
                    var ListUri = new Uri(_viewConfigManager["ImageView"]["ImageViewList"], UriKind.RelativeOrAbsolute);
                    _regionManager.RequestNavigate("ImageView_ImageList", ListUri);
                });
            }
            // The control panel is loaded even for stitch-type args, which skip the region
            // navigation above.
            _mainControlPanelViewModel.Load(_processWorkFlowArgs);

            _logger.Info("Invoke()  ImageViewViews Load Completed");
            _isInImageView = true;            
        }

        /// <summary>
        /// Both conditions must hold. The shutter result from the control panel is checked for
        /// every outgoing target, including Worklist. The stitch check only applies to "Stitch",
        /// and a non-empty message both shows the box and blocks navigation.
        /// </summary>
        private bool CanNavigateToOthers(string workflowname, WorkFlowArgs args)
        {
            bool bnavigateflag = _mainControlPanelViewModel.GetShapeOutShutterResult();

            bool bstitchflag = true;

            #region
            if (workflowname == "Stitch")
            {
                string canNavigateResult = this.CanNavigateToStitchForNavigate();

                if (canNavigateResult != "")
                {
                    UserMessageBox.Show(canNavigateResult, _localizationConfig["Process.Message.CanNotNavigateToStitch.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                    bstitchflag = false;
                }
            }
            #endregion
            return bnavigateflag && bstitchflag;
        }
        /// <summary>
        /// Tells the other view models that the screen is being left, and hands them the currently
        /// selected item, or null when the view is missing or its index is -1. ExamItemCollection
        /// must not be null, because FirstOrDefault is called on it.
        /// </summary>
        private void BeforeNavigateToOthers()
        {
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("LeaveImageView", _imageListViewModel.ExamItemCollectionView != null && _imageListViewModel.ExamItemCollectionViewIndex != -1 ? _imageListViewModel.ExamItemCollectionView.GetItemAt(_imageListViewModel.ExamItemCollectionViewIndex) : null, "ImageViewWF-MainControlPanelVM"));
            var selectItem = _imageListViewModel.ExamItemCollection.FirstOrDefault(itemexam => itemexam.ExposeStatus == null);
            // A selection event is sent only when every exam item already has an ExposeStatus,
            // that is, when none is still pending. It uses the current view item, or the first
            // item when the index is -1.
            if (selectItem == null)
            {
                if (_imageListViewModel.ExamItemCollectionView != null && _imageListViewModel.ExamItemCollectionView.Count > 0)
                {
                    object currentitem;
                    if (_imageListViewModel.ExamItemCollectionViewIndex != -1)
                    {
                        currentitem = _imageListViewModel.ExamItemCollectionView.GetItemAt(_imageListViewModel.ExamItemCollectionViewIndex);
                    }
                    else
                    {
                        currentitem = _imageListViewModel.ExamItemCollectionView.GetItemAt(0);
                    }
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("SelectedItemInView", currentitem, "ImageViewWF-ExamListVM"));
                }
            }
            // Published last, so listeners see the leave and selection events before the notice
            // that "Process" was left.
            _eventAggregator.GetEvent<NavigateFromEvent>().Publish(new NavigateFromEventArgs("Process", null));
        }

        /// <summary>
        /// Any StudyIDs the caller put in the ExamArgs are replaced by the distinct study IDs of
        /// the current exam items. Wrong args types are cancelled rather than converted.
        /// </summary>
        private void NavigateToExam(WorkFlowArgs arg)
        {
            ExamArgs args = arg as ExamArgs;
            if (args == null)
            {
                arg.Cancel = true;
                return;
            }
            args.StudyIDs = new List<string>();
            foreach (var itemexam in this._imageListViewModel.ExamItemCollection)
            {
                if (!args.StudyIDs.Contains(itemexam.Work.StudyID))
                {
                    args.StudyIDs.Add(itemexam.Work.StudyID);
                }
            }
            _workFlowManager.Invoke("Exam", args);
        }

        /// <summary>
        /// Unlike Exam, this keeps caller-supplied values. StudyIDs are filled from Works, not from
        /// exam items, and only when they are null and works exist. Images are fetched only when
        /// WorkImageEntities is null.
        /// </summary>
        public void NavigateToPrint(WorkFlowArgs arg)
        {
            PrintArgs args = arg as PrintArgs;
            if (args == null)
            {
                arg.Cancel = true;
                return;
            }
            else
            {
                if (args.StudyIDs == null && this._imageListViewModel.Works != null && this._imageListViewModel.Works.Count > 0)
                {
                    args.StudyIDs = new List<string>();
                    foreach (BELROREL.DIOS.Modality.StudyService.Model.Study.Work itemWork in this._imageListViewModel.Works)
                    {
                        if (!args.StudyIDs.Contains(itemWork.StudyID))
                        {
                            args.StudyIDs.Add(itemWork.StudyID);
                        }
                    }
                }

                if (args.WorkImageEntities == null)
                {
                    args.WorkImageEntities = GetWorkFlowArgImages();
                }

                _workFlowManager.Invoke("Print", args);
            }
        }

        /// <summary>
        /// Picks how the loaded studies are closed, based on two facts: whether any item is
        /// "EXPOSED" and whether any has a null status.
        /// </summary>
        private void NavigateToWorklist(WorkFlowArgs arg)
        {
            WorklistArgs worklistargs = arg as WorklistArgs;
            if (worklistargs == null)
            {
                arg.Cancel = true;
                return;
            }
            var exposeItem = this._imageListViewModel.ExamItemCollection.FirstOrDefault(itemexam => itemexam.ExposeStatus == "EXPOSED");
            var selectItem = _imageListViewModel.ExamItemCollection.FirstOrDefault(itemexam => itemexam.ExposeStatus == null);
            // Holds one entry per work, so a study with several works appears more than once.
            List<string> studyIDList = new List<string>();

            if (this._imageListViewModel.Works != null)
            {
                this._imageListViewModel.Works.ForEach(itemwork => studyIDList.Add(itemwork.StudyID));
            }

            bool navigateflag = false;
            // When some items are exposed and others still pending, the user must choose in a
            // three-button prompt. When items are exposed and none are pending, ExitToTask
            // receives false. When nothing is exposed, it receives true.
            if (exposeItem != null)
            {
                if (selectItem != null)
                {
                    var result = CustomMessageBox.Show
                        (_localizationConfig["Common.Label.ExitExamTips.Content"],
                        "",
                        MessageBoxButton.YesNoCancel,
                        new List<object>(){650, double.NaN,
                            _localizationConfig["Common.Button.ExitExamTips.Suspend.Content"],
                             _localizationConfig["Common.Button.ExitExamTips.Finish.Content"],
                             _localizationConfig["Common.Button.ExitExamTips.Cancel.Content"]});
                    // A null result from the YesNoCancel prompt cancels navigation before any
                    // events are published or Worklist is invoked.
                    if (result == null)
                    {
                        arg.Cancel = true;
                        return;
                    }
                    if (result == true)
                    {
                        this._imageMainViewModel.ExitToTask(studyIDList, true);
                    }
                    else if (result == false)
                    {
                        this._imageMainViewModel.ExitToTask(studyIDList, false);
                    }
                    navigateflag = true;
                }
                else
                {
                    this._imageMainViewModel.ExitToTask(studyIDList, false);
                    navigateflag = true;
                }
            }
            else
            {
                this._imageMainViewModel.ExitToTask(studyIDList, true);
                navigateflag = true;
            }
            // Refreshes the worklist search and clears its date before the usual leave events are
            // published.
            if (navigateflag)
            {
                _eventAggregator.GetEvent<SearchWorkListEvent>().Publish(EventArgs.Empty);
                _eventAggregator.GetEvent<ClearDateEvent>().Publish(EventArgs.Empty);
                BeforeNavigateToOthers();
            }
            _workFlowManager.Invoke("Worklist", worklistargs);
        }

        /// <summary>
        /// Missing or wrong-typed args are replaced with new StitchArgs instead of being cancelled.
        /// If at most one image is checked, nothing is invoked and the args are not cancelled
        /// either.
        /// </summary>
        public void NavigateToStitch(WorkFlowArgs arg)
        {
            StitchArgs stitchargs = arg as StitchArgs;
            if (stitchargs == null)
            {
                stitchargs = new StitchArgs();  
            }
            stitchargs.ManualStitch = true;
            string tempStudyID, tempStudyInstanceUID, tempProtocolName;
            // Reads the study ID, study instance UID and protocol name of the checked images
            // through out parameters, together with their paths.
            stitchargs.ImagePathList = this._mainControlPanelViewModel.GetCheckedImagePath(out tempStudyID, out tempStudyInstanceUID, out tempProtocolName);
            if (stitchargs.ImagePathList.Count > 1)
            {
                stitchargs.IsDualStitch = false;
                stitchargs.StudyID = tempStudyID;
                stitchargs.StudyInstanceUID = tempStudyInstanceUID;
                stitchargs.ProtocolName = tempProtocolName;
                _workFlowManager.Invoke("Stitch", stitchargs);
            }
        }

        /// <summary>
        /// An empty string means stitching is allowed. With fewer than two checked images, the
        /// localized message is returned, or "-" when that text is empty, so the caller still sees
        /// a non-empty result and blocks.
        /// </summary>
        private string CanNavigateToStitchForNavigate()
        {
            string resultmessage = "";
            string tempStudyID, tempStudyInstanceUID, tempProtocolName;
            var imagePathList = this._mainControlPanelViewModel.GetCheckedImagePath(out tempStudyID, out tempStudyInstanceUID, out tempProtocolName);
            _logger.Info("CanNavigateToStitchForNavigate():\r\n" +
                         "tempStudyID=" + tempStudyID + "\r\n" + "tempStudyInstanceUID=" + tempStudyInstanceUID + "\r\n" + "tempProtocolName=" + tempProtocolName + "\r\n" + "imagePathList.Count=" + imagePathList.Count);
            if (imagePathList.Count < 2)
            {
                resultmessage = string.IsNullOrEmpty(this._localizationConfig["Process.Message.CanNotNavigateToStitch.Content"]) ? "-" : this._localizationConfig["Process.Message.CanNotNavigateToStitch.Content"];
            }
            return resultmessage.Trim();
        }

        /// <summary>
        /// Works must not be null, because GroupBy is called on it. With works for studies A, A and
        /// B, two GetImages queries run, and every accepted image of study A is paired with the
        /// first A work. The list is empty when no study has accepted images.
        /// </summary>
        private List<BELROREL.RAD.Infrastructure.Model.WorkImage> GetWorkFlowArgImages()
        {
            List<BELROREL.RAD.Infrastructure.Model.WorkImage> argsImages = new List<BELROREL.RAD.Infrastructure.Model.WorkImage>();
            // Runs one GetImages query per study, filtered by its StudyID, and pairs its images
            // with the first work of that study.
            foreach (var itemWork in this._imageListViewModel.Works.GroupBy(work => work.StudyID).Select(group => group.First()))
            {
                BELROREL.DIOS.Infrastructure.Model.Communication.Criteria c = new BELROREL.DIOS.Infrastructure.Model.Communication.Criteria()
                {
                    QueryCriterias = new List<DIOS.Infrastructure.Model.Communication.QueryCriteria>()
                    {
                        new BELROREL.DIOS.Infrastructure.Model.Communication.QueryCriteria()
                        {
                            Field = "StudyID",
                            QueryOperator = DIOS.Infrastructure.Model.Communication.QueryOperator.Equal,
                            FieldValue = itemWork.StudyID
                        }
                    }
                };
                List<BELROREL.DIOS.Modality.StudyService.Model.Study.Image> images = this._studyService.GetImages(c);
                foreach (BELROREL.DIOS.Modality.StudyService.Model.Study.Image image in images)
                {
                    // Only accepted images are passed to Print.
                    if (image.ImageStatus == BELROREL.DIOS.Modality.StudyService.Model.Study.ImageStatus.ACCEPT.ToString())
                        argsImages.Add(new BELROREL.RAD.Infrastructure.Model.WorkImage(itemWork, image));
                }
            }
            return argsImages;
        }

        /// <summary>
        /// Acts only while this workflow is the current one. It first selects the sender item in
        /// the exam list, then goes back using the screen of the workflow registered as "Process".
        /// </summary>
        private void OnImageAcceptedEvent(ImageAcceptedEventArgs args)
        {
            _logger.Info("OnImageAcceptedEvent(args):Start | WorkFlowName=" + WorkFlowName);
            if (_workFlowManager.IsCurrentWorkFlow(this.WorkFlowName))
            {
                WorkFlow wfProceess = _workFlowManager.WorkFlows["Process"];

                if (args != null && args.Sender != null)
                {
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("SelectedItemInView", args.Sender, "ImageViewWF-ExamListVM"));
                }
                _logger.Info("OnImageAcceptedEvent(args):Ready To Go Back");

                _workFlowManager.GoBack(wfProceess.Screen);
                _logger.Info("OnImageAcceptedEvent(args):Go Back Completed");
            }
        }


        /// <summary>
        /// Only "TurnToExam" messages addressed from the image list to this workflow are handled.
        /// ParamValue must be a dictionary with both "TargetItem" and "StudyIDs" keys, because its
        /// indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        private void OnReceivedMessageCommand(MultipurposeEventArgs args)
        {
            if (args.Identification == "ImageListVM-ImageViewWF")
            {
                if (args.ParamName == "TurnToExam")
                {
                    Dictionary<string, object> WFargs = args.ParamValue as Dictionary<string, object>;
                    if (WFargs["TargetItem"] != null)
                    {
                        // The selection is published before Goto, so the exam list already holds
                        // the target item when Exam opens.
                        _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("SelectedItemInView", WFargs["TargetItem"], "ImageViewWF-ExamListVM"));
                    }
                    _workFlowManager.Goto("Exam", new ExamArgs(WFargs["StudyIDs"] as List<string>), false);
                }
            }
        }
        #endregion

    }
}
