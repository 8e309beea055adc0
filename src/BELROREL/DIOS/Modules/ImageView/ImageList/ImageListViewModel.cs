/*
 * Turns the studies named in the workflow arguments into a sorted list of image thumbnails and
 * tracks which thumbnail is selected. Load(WorkFlowArgs) stores the arguments and loads the works.
 * Load() and ReLoad() turn each work view into an ImageViewItem, exposed through a collection view
 * sorted by body part order, protocol code and image ID. A change of the selected index publishes
 * ChangeExamItemEvent and reads back the permission that OnGetCanChangeExamItemResultReceived
 * stores. If permitted, OnListSelectedChanged announces the new item on MultipurposeEvent; if
 * refused, the list snaps back. The flags permitExecutionSelecteChanged, allowListItemChanged,
 * keepIndex and forceChangedItemWhenDClickImage, shared by these paths, decide which of these
 * steps run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Threading;
using Prism.Events;
using log4net;
using System.Configuration;
using System.IO;
using System.Windows.Threading;

using BELROREL.RAD.Infrastructure.New.PrismExtension;
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.WorkFlow;
using BELROREL.RAD.Infrastructure.Events;
using BELROREL.RAD.Infrastructure.Configuration;

using BELROREL.RAD.ServiceProxy;

using BELROREL.DIOS.Api.DeviceManagement;

using BELROREL.DIOS.Modules.ImageView.Interface;
using BELROREL.DIOS.Modules.ImageView.Interface.Model;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.DIOS.Modules.ImageView.Events;

using BELROREL.DIOS.Modality.StudyService.Model;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.DIOS.Modality.ProtocolService.Model;
using BELROREL.DIOS.Modality.ProtocolService.Model.Resources;
using BELROREL.DIOS.Modality.AcquisitionService.Model;

using BELROREL.DIOS.Api.Devices;
using BELROREL.DIOS.Api.Modality;
using BELROREL.DIOS.Api.ImageProcessing;

namespace BELROREL.DIOS.Modules.ImageView.ImageList
{
    public class ImageListViewModel : NotificationObject, IViewModel
    {
        #region fields

        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IEventAggregator _eventAggregator;
        private ProtocolManager _protocolManager;
        private ExamManager _examManager;
        private StudyManager _studyManager;
        private LocalizationConfigManager _localizationConfigManager;
        private ImageViewArgs _processWorkFlowArgs;
        private DeviceManager _deviceManager;
        /// <summary>
        /// Read and lower-cased once, when the view model is built;
        /// GetExamItemFromViewForStitchResult upper-cases it again for ProcedureType.
        /// </summary>
        private string typeSign= ConfigurationManager.AppSettings["StitchSign"].ToLower().Trim();

        /// <summary>
        /// Filled by GetWorks on every load. Load() compares it with the current items to decide
        /// whether the list must be rebuilt.
        /// </summary>
        public List<Work> Works = null;
        /// <summary>
        /// One-shot suppression: while false, the next accepted index change only sets it back to
        /// true instead of calling OnListSelectedChanged.
        /// </summary>
        private bool allowListItemChanged;
        /// <summary>
        /// When true, the index setter runs its full path even if the new index equals the current
        /// one.
        /// </summary>
        private bool forceChangedItemWhenDClickImage;
        /// <summary>
        /// While false, the index setter skips the ChangeExamItemEvent handshake, and
        /// OnListSelectedChanged returns without publishing anything.
        /// </summary>
        private bool permitExecutionSelecteChanged = true;
        /// <summary>
        /// -10 is the "nothing kept" value, because -1 is already a valid index that means no
        /// selection.
        /// </summary>
        private int keepIndex = -10;
        private ObservableCollection<ImageViewItem> _examItemCollection;
        private CollectionView _examItemCollectionView;
        /// <summary>
        /// Fires only after ReLoadList with an Image parameter, and stops itself on its first tick,
        /// so it acts as a one-shot 10 ms delay.
        /// </summary>
        private DispatcherTimer repairIndexTimer = new DispatcherTimer();
        #endregion

        #region constructor
        public ImageListViewModel(IEventAggregator eventAggregator, ExamManager examManager, LocalizationConfigManager localizationConfigManager,
            StudyManager studyManager, ProtocolManager protocolManager, DeviceManager deviceManager)
        {
            // The subscriptions below are made with the default Subscribe call, so each handler
            // here is called by every Publish of its event, including this class's own publishes.
            this._eventAggregator = eventAggregator;
            this._examManager = examManager;
            this._localizationConfigManager = localizationConfigManager;
            this._protocolManager = protocolManager;
            this._studyManager = studyManager;
            this._deviceManager = deviceManager;
            this._eventAggregator.GetEvent<MultipurposeEvent>().Subscribe(OnReceivedMessageCommand);
            this._eventAggregator.GetEvent<ChangeExamItemEvent>().Subscribe(OnGetCanChangeExamItemResultReceived);
            this._eventAggregator.GetEvent<NavigateFromEvent>().Subscribe(OnNavigateFromWhere);
            repairIndexTimer.Interval = TimeSpan.FromMilliseconds(10);
            repairIndexTimer.Tick += RepairItemCollectionViewIndex;
        }
        #endregion

        #region properties
        /// <summary>
        /// The items that should be displayed as an image thumbnail on the left side of the image view.
        /// </summary>
        public ObservableCollection<ImageViewItem> ExamItemCollection
        {
            get { return _examItemCollection; }
            set
            {
                _examItemCollection = value;

                if (_examItemCollection == null)
                {
                    _examItemCollection = new ObservableCollection<ImageViewItem>();
                }
                // Every assignment gets the default view of the new collection, so
                // ExamItemCollectionView stays null only until the first assignment.
                ExamItemCollectionView = CollectionViewSource.GetDefaultView(_examItemCollection) as CollectionView;

                RaisePropertyChanged("ExamItemCollection");
                _logger.Info("ExamItemCollection Set Completed");
            }
        }

        public CollectionView ExamItemCollectionView
        {
            get { return _examItemCollectionView; }
            set
            {
                _examItemCollectionView = value;
                // Sort descriptions are appended on each set, never cleared. Indexes used
                // elsewhere in this class count positions in this sorted view, not in
                // ExamItemCollection.
                _examItemCollectionView.SortDescriptions.Add(new SortDescription("View.BodyPartOrder", ListSortDirection.Ascending));
                _examItemCollectionView.SortDescriptions.Add(new SortDescription("Work.PerformedProtocolCodeValue", ListSortDirection.Ascending));
                _examItemCollectionView.SortDescriptions.Add(new SortDescription("ImageID", ListSortDirection.Ascending));

                RaisePropertyChanged("ExamItemCollectionView");
                _logger.Info("ExamItemCollectionView Set Completed");
            }
        }

        /// <summary>
        /// Written only by OnGetCanChangeExamItemResultReceived and read by the index setter right
        /// after it publishes ReadyToChangeItem.
        /// </summary>
        private bool canChangeExamItem = false;
        /// <summary>
        /// Set by OnNavigateFromWhere after a Stitch navigation. It makes GetCurrentlyImageID pick
        /// an accepted image instead of the one named in the arguments.
        /// </summary>
        private bool backFromStitchAndSaved =false;
        private int _examItemCollectionViewIndex = -1;
        public int ExamItemCollectionViewIndex
        {
            get { return _examItemCollectionViewIndex; }
            set
            {
                // A value equal to or above the view count is dropped without raising
                // PropertyChanged. Any negative value passes, so -1 clears the selection. This
                // also dereferences the view, so the view must be set first.
                if (value < ExamItemCollectionView.Count)
                {
                    #region Keep Index //測量中，此切換畫面會發生異常，因此須暫時保留Index。
                    if (this.keepIndex != -10)
                    {
                        value = this.keepIndex;
                    }
                    #endregion

                    int previousIndex = _examItemCollectionViewIndex;
                    // Example: the current index is 2 and the value is 2. Nothing runs unless the
                    // force flag is on, but PropertyChanged is still raised below.
                    if (_examItemCollectionViewIndex != value || this.forceChangedItemWhenDClickImage == true)
                    {
                        if (permitExecutionSelecteChanged == true)//當不允許OnListSelectedChanged時，在此三行程式碼執行前都不會執行OnListSelectedChanged,主要是為了避免重複呼叫。
                        {
                            // Asks the other listeners whether the current item may be left. Their
                            // ReturnResult reply is stored in canChangeExamItem before the next
                            // line reads it.
                            _eventAggregator.GetEvent<ChangeExamItemEvent>().Publish(new ChangeExamItemEventArgs(ChangeExamItemEventArgs.EnmuOperation.ReadyToChangeItem, false));

                            if (canChangeExamItem == true)
                            {
                                _examItemCollectionViewIndex = value;
                                if (allowListItemChanged == true)
                                {
                                    OnListSelectedChanged(previousIndex, _examItemCollectionViewIndex);
                                }
                                else
                                {
                                    allowListItemChanged = true;
                                }
                            }
                            else
                            {
                                // When refused, the field keeps its old value. A re-set of -1 and
                                // then the old index is queued on the UI dispatcher, so it runs
                                // after this setter returns and pushes two change notifications to
                                // the bound list.
                                Thread setItemSelectedValueThread = new Thread(delegate()
                                {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Both flags are turned off for the re-set, so it takes
                                        // the else branch below: no handshake and no
                                        // OnListSelectedChanged call. Their earlier values are
                                        // then put back.
                                        bool tempAllowListItemChanged = this.allowListItemChanged;
                                        bool tempPermitExecutionSelecteChanged = this.permitExecutionSelecteChanged;
                                        this.allowListItemChanged = false;
                                        this.permitExecutionSelecteChanged = false;

                                        // This reads the property, which still holds the index
                                        // from before the refused change, so the list is set back
                                        // to that item.
                                        int index = ExamItemCollectionViewIndex;
                                        ExamItemCollectionViewIndex = -1;
                                        ExamItemCollectionViewIndex = index;

                                        if (this.allowListItemChanged != tempAllowListItemChanged)
                                        {
                                            this.allowListItemChanged = tempAllowListItemChanged;
                                        }
                                        if (this.permitExecutionSelecteChanged != tempPermitExecutionSelecteChanged)
                                        {
                                            this.permitExecutionSelecteChanged = tempPermitExecutionSelecteChanged;
                                        }
                                    }));
                                });
                                setItemSelectedValueThread.IsBackground = true;
                                setItemSelectedValueThread.Start();
                            }
                        }
                        else
                        {
                            // This direct path is taken while selection side effects are off, for
                            // example during Load, ReLoad or RepairItemCollectionViewIndex.
                            // OnListSelectedChanged also returns early here because
                            // permitExecutionSelecteChanged is false.
                            _examItemCollectionViewIndex = value;
                            if (allowListItemChanged == true)
                            {
                                OnListSelectedChanged(previousIndex, _examItemCollectionViewIndex);
                            }
                            else
                            {
                                allowListItemChanged = true;
                            }
                        }
                    }
                    RaisePropertyChanged("ExamItemCollectionViewIndex");
                    _logger.Info("ExamItemCollectionViewIndex Set Completed(ExamItemCollectionViewIndex=" + _examItemCollectionViewIndex + ")");
                }
            }
        }
        #endregion

        #region method
        /// <summary>
        /// Depends on Load(WorkFlowArgs) having set _processWorkFlowArgs. It reloads the works and
        /// then decides whether the current thumbnail list can be kept. Finally it selects an image
        /// and announces the study type, with permitExecutionSelecteChanged left true at the end.
        /// </summary>
        public void Load()
        {
            _logger.Info("Load() Start");
            // When a specific image is named, the list is always rebuilt and the selection is
            // applied without the handshake.
            if (_processWorkFlowArgs.PrimarySopUID != null && _processWorkFlowArgs.SeriesInstanceUID != null)
            {
                permitExecutionSelecteChanged = false;
                allowListItemChanged = true;

                _logger.Info("[ImageListViewModel]Load():PrimarySopUID != null && SeriesInstanceUID != null,permitExecutionSelecteChanged=false;allowListItemChanged=true; Completed");
            }
            else
            {
                allowListItemChanged = false;

                if (ExamItemCollectionView == null)
                {
                    permitExecutionSelecteChanged = false;
                    _logger.Info("[ImageListViewModel]Load():!(PrimarySopUID != null && SeriesInstanceUID != null),allowListItemChanged=false;permitExecutionSelecteChanged=false; Completed");
                }
                else
                {
                    permitExecutionSelecteChanged = true;
                    // The field is cleared directly, so the selection made later through the
                    // property counts as a change even if it lands on the old position.
                    _examItemCollectionViewIndex = -1;
                    _logger.Info("[ImageListViewModel]Load():!(PrimarySopUID != null && SeriesInstanceUID != null),allowListItemChanged=false;permitExecutionSelecteChanged=true; Completed");
                }
            }

            Works = GetWorks();
            _logger.Info("[ImageListViewModel]Load():GetWorks(); Completed");

            #region Recover Current PrimarySopUID 檢查是重新登入 或是 是否影像列表發生異動
            // This check only runs when the existing list is a candidate for reuse. Any study in
            // Works that no current item belongs to forces a rebuild.
            if (allowListItemChanged == false && permitExecutionSelecteChanged == true)//當不允許列表選取時且允許執行
            {
                _logger.Info("[ImageListViewModel]Load():!allowListItemChanged && permitExecutionSelecteChanged");
                List<string> oldStudyIDList = new List<string>();
                foreach (ImageViewItem item in ExamItemCollection)
                {
                    if (!(oldStudyIDList.Contains(item.Work.StudyID)))
                    {
                        oldStudyIDList.Add(item.Work.StudyID);
                    }
                }
                foreach (Work work in Works)
                {
                    if (!(oldStudyIDList.Contains(work.StudyID)))
                    {
                        permitExecutionSelecteChanged = false;
                        break;
                    }
                }
            }
            if (permitExecutionSelecteChanged == true)
            {
                _logger.Info("[ImageListViewModel]Load():permitExecutionSelecteChanged==true");
                int totalViewCount = 0;
                foreach (Work work in Works)
                {
                    totalViewCount = totalViewCount + work.Views.Count;
                }

                // Example: two works with 2 and 3 views give 5, so a list of 5 items is kept and
                // any other count forces a rebuild.
                if (totalViewCount != ExamItemCollection.Count)
                {
                    permitExecutionSelecteChanged = false;
                    _logger.Info("[ImageListViewModel]Load():permitExecutionSelecteChanged==false");
                }
            }
            #endregion

            if (permitExecutionSelecteChanged == false)
            {
                _logger.Info("[ImageListViewModel]Load():Ready To SetExamProtocolList");
                // Reached when a rebuild was chosen above. permitExecutionSelecteChanged is false
                // here, so the selection below is applied without the handshake or
                // ItemSelectedChanged.
                SetExamProtocolList(Works);
                _logger.Info("[ImageListViewModel]Load():SetExamProtocolList(Works); Completed");
            }

            string currentImageid = GetCurrentlyImageID();
            SetItemSelected(currentImageid);
            _logger.Info("[ImageListViewModel]Load():SetItemSelected(currentImageid); Completed,currentImageid=" + currentImageid);

            JudgeAndNotifyExamType();
            _logger.Info("[ImageListViewModel]Load():JudgeAndNotifyExamType(); Completed");

            permitExecutionSelecteChanged = true;
            _logger.Info("Load() Completed,Set permitExecutionSelecteChanged=true");
        }

        /// <summary>
        /// Stores the arguments that GetWorks, GetCurrentlyImageID and OnListSelectedChanged read,
        /// and loads the works. This overload must run before Load() or ReLoad(), which dereference
        /// the stored arguments.
        /// </summary>
        public void Load(WorkFlowArgs args)
        {
            _logger.Info("Load(args) Start");

            _processWorkFlowArgs = args as ImageViewArgs;
            Works = GetWorks();

            _logger.Info("Load(args) End  Record WorkFlowArgs Completed");
        }

        /// <summary>
        /// Rebuilds the list with selection side effects off, then pushes the new items to
        /// listeners through OnViewLoaded. It does not select an item itself.
        /// </summary>
        public void ReLoad()
        {
            _logger.Info("ReLoad() Start");
            permitExecutionSelecteChanged = false;
            Works = GetWorks();
            SetExamProtocolList(Works);
            permitExecutionSelecteChanged = true;
            OnViewLoaded();
            _logger.Info("ReLoad() Completed");
        }

        /// <summary>
        /// 將最新的ExamItemCollection推送到MainControlPanelVM
        /// 等待菜單模式調整完畢後再推送，如果傳遞方式太快，會導致現有的Stitch模式顯示異常。
        /// </summary>
        public void OnViewLoaded()
        {
            // Copied in the sorted view order, so listeners receive the same order the thumbnail
            // list shows.
            List<ImageViewItem> newExamItemCollection = new List<ImageViewItem>();
            foreach (ImageViewItem newItem in ExamItemCollectionView)
            {
                newExamItemCollection.Add(newItem);
            }
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("AllItemList", newExamItemCollection, "ImageListVM-MainControlPanelVM"));
        }

        private List<Work> GetWorks()
        {
            List<Work> works = new List<Work>();
            // Studies are loaded one at a time. A study that throws is logged and left out, and
            // the studies after it are still loaded.
            if (_processWorkFlowArgs.StudyIDs != null && _processWorkFlowArgs.StudyIDs.Count > 0)
            {
                foreach (string studyID in _processWorkFlowArgs.StudyIDs)
                {
                    try
                    {
                        works.AddRange(_studyManager.LoadWork(new List<string>() { studyID }));
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                    }
                }
            }

            return works;
        }

        /// <summary>
        /// Resolves the image to select. It starts from the study, series and SOP UID in the
        /// arguments; if any step is not found, the NullReferenceException is swallowed and the
        /// result stays empty. An accepted image may then replace it. Returns an empty string when
        /// nothing matches.
        /// </summary>
        private string GetCurrentlyImageID()
        {
            string currentImageid = "";
            bool isPostProc = false;
            #region Get Currently Image ID
            try
            {
                currentImageid = Works.FirstOrDefault(work => work.StudyID == _processWorkFlowArgs.StudyID).Views
                    .FirstOrDefault(view => view.SeriesInstanceUID == _processWorkFlowArgs.SeriesInstanceUID).Images
                    .FirstOrDefault(image => image.PrimarySopUID == _processWorkFlowArgs.PrimarySopUID).ImageID;
            }
            catch (NullReferenceException)
            {
            }
            RADSubsystem radSubsystem = _deviceManager.GetFirstDevice<RADSubsystem>();
            // In the PostProc sequence state, without a return from Stitch, the image named in the
            // arguments is kept even if it is empty.
            if (radSubsystem.SequenceState == SequenceState.PostProc) {
                isPostProc = true;
            }

            if (backFromStitchAndSaved == true)
            {
                // No break here, so the last item in view order with an ACCEPT image wins.
                // Example: items 0 and 2 both have accepted images, so the image ID from item 2 is
                // returned.
                foreach (ImageViewItem Item in ExamItemCollectionView)
                {
                    Image Stitch_image = Item.View.Images.FirstOrDefault(itemimage => itemimage.ImageStatus != null && itemimage.ImageStatus == "ACCEPT");
                    if (Stitch_image != null)
                    {
                        currentImageid = Stitch_image.ImageID;
                    }
                }

            }
            else
            {
                if (!isPostProc)
                {
                    try
                    {
                        // Unless this is a reprocess that resolved an image, the first ACCEPT
                        // image in view order is chosen. If none is accepted, the value resolved
                        // above is kept.
                        if (currentImageid == string.Empty || _processWorkFlowArgs.IsReprocess == false)
                        {
                            if (ExamItemCollectionView != null)
                            {
                                foreach (ImageViewItem examItem in ExamItemCollectionView)
                                {
                                    Image accept_image = examItem.View.Images.FirstOrDefault(itemimage => itemimage.ImageStatus != null && itemimage.ImageStatus == "ACCEPT");
                                    if (accept_image != null)
                                    {
                                        currentImageid = accept_image.ImageID;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }
            #endregion

            return currentImageid;
        }

        /// <summary>
        /// Rebuilds the thumbnail list from every view of every work. It leaves out views described
        /// as "Radiation Dose Information" and items whose ImageStatus is "REJECT". Assigning
        /// ExamItemCollection replaces the sorted view as well.
        /// </summary>
        public void SetExamProtocolList(List<Work> works)
        {
            ObservableCollection<ImageViewItem> list = new ObservableCollection<ImageViewItem>();
            foreach (Work work in works)
            {
                if (work.Views != null)
                {
                    foreach (View view in work.Views)
                    {
                        if (view.ViewDescription != "Radiation Dose Information")
                        {
                            ImageViewItem imageViewItem;
                            imageViewItem = GetExamItemFromView(work, view);
                            if (imageViewItem.ImageStatus == null || imageViewItem.ImageStatus != "REJECT")
                            {
                                list.Add(imageViewItem);
                            }
                        }
                    }
                }
            }
            ExamItemCollection = list;
        }

        /// <summary>
        /// Selects the item whose trimmed image ID equals the target. If the target is blank or not
        /// found, the selection is cleared to -1.
        /// </summary>
        private void SetItemSelected(string targetImageid = "")
        {
            int currentIndex = -1;
            if (targetImageid.Trim() != "")
            {
                currentIndex = 0;
                foreach (ImageViewItem imageViewItem in ExamItemCollectionView)
                {
                    if (imageViewItem.ImageID.Trim() == targetImageid)
                    {
                        break;
                    }
                    currentIndex++;
                }
            }

            // A failed search leaves currentIndex equal to Count. Example: items A, B, C with
            // target "Z" end at 3, so -1 is set; target "B" gives 1.
            if (currentIndex < ExamItemCollectionView.Count)
            {
                ExamItemCollectionViewIndex = currentIndex;
            }
            else
            {
                ExamItemCollectionViewIndex = -1;
            }
        }

        /// <summary>
        /// Builds one thumbnail item from protocol lookups. A body part, view or procedure that is
        /// not found gives 0 or an empty string, not an error. It also finds or creates the
        /// AcquisitionView that the selection events use.
        /// </summary>
        private ImageViewItem GetExamItemFromView(Work work, View view)
        {
            BELROREL.DIOS.Modality.ProtocolService.Model.Resources.BodyPart bodyPart = _protocolManager.GetBodyPart(view.BodyPart);
            BELROREL.DIOS.Modality.ProtocolService.Model.Resources.ProcedureView procedureView = _protocolManager.GetProcedureView(view.ViewID);
            BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Procedure procedure = null;
            if (!string.IsNullOrEmpty(view.ProcedureCode))
            {
                List<BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Procedure> procedures = this._protocolManager.GetProcedures(new BELROREL.DIOS.Infrastructure.Model.Communication.Criteria
                {
                    QueryCriterias = new List<BELROREL.DIOS.Infrastructure.Model.Communication.QueryCriteria>()
                        {
                            new BELROREL.DIOS.Infrastructure.Model.Communication.QueryCriteria
                            {
                                Field = "ProcedureCode",
                                QueryOperator = BELROREL.DIOS.Infrastructure.Model.Communication.QueryOperator.Equal,                     
                             FieldValue=view.ProcedureCode
                            }
                        }
                });
                // When several procedures share the code, the first one returned is used.
                if (procedures != null && procedures.Count > 0)
                {
                    procedure = procedures[0];
                }
            }

            ImageViewItem imageViewItem = new ImageViewItem
            {
                Work = work,

                BodyPartOrder = bodyPart == null ? 0 : bodyPart.Order,
                ProcedureOrder = procedure == null ? 0 : procedure.Order,
                ProcedureType = procedure == null ? string.Empty : procedure.ProcedureType,
                Modality = procedure == null ? string.Empty : procedure.Modality,
                ViewBigIconName = procedureView == null ? string.Empty : procedureView.ViewBigIconName,
                ViewCoachName = procedureView == null ? string.Empty : procedureView.ViewCoachName,
                ViewIconName = procedureView == null ? string.Empty : procedureView.ViewIconName,
                ViewPosition = procedureView == null ? string.Empty : procedureView.ViewPosition,
                ApplicationID = procedureView == null ? string.Empty : procedureView.ApplicationID,

                View = view
            };
            // This default stays unless the procedure view is known and the modality is XA.
            imageViewItem.AcquisitionAppType = "DX_Exam";
            if (string.IsNullOrEmpty(view.AcquisitionMode))
            {
                imageViewItem.AcquisitionMode = AcquisitionMode.Normal.ToString();
            }
            else
            {
                imageViewItem.AcquisitionMode = view.AcquisitionMode;
            }

            // When the procedure view is known, its ApplicationID replaces the mode stored on the
            // view. An unrecognised ApplicationID also falls back to Normal.
            if (procedureView != null)
            {
                if (imageViewItem.Modality == ModalityType.XA.ToString())
                {

                    #region Determine "AcquisitionAppType" | Procedure's ProcedureType 與 View's ApplicationID 先做比對，其次才是給系統預設值
                    switch (imageViewItem.ProcedureType)
                    {
                        case "NORMAL":
                            imageViewItem.AcquisitionAppType = "DX_Exam";
                            break;
                        case "STITCH":
                            imageViewItem.AcquisitionAppType = "DX_Stitch";
                            break;
                        case "TOMO":
                            imageViewItem.AcquisitionAppType = "DX_Tomo";
                            break;
                        default:
                            imageViewItem.AcquisitionAppType = "DX_Exam";
                            break;
                    }
                    #endregion

                }

                #region Determine "AcquisitionMode" | Procedure's ProcedureType 與 View's ApplicationID 先做比對，其次才是給系統預設值
                switch (imageViewItem.ApplicationID)
                {
                    case "NORMAL":
                        imageViewItem.AcquisitionMode = AcquisitionMode.Normal.ToString();
                        break;
                    case "STITCH":
                        imageViewItem.AcquisitionMode = AcquisitionMode.Stitch.ToString();
                        break;
                    case "TOMO":
                        imageViewItem.AcquisitionMode = AcquisitionMode.Tomo.ToString();
                        break;
                    case "PulseSerial":
                        imageViewItem.AcquisitionMode = AcquisitionMode.PulseSerial.ToString();
                        break;
                    default:
                        imageViewItem.AcquisitionMode = AcquisitionMode.Normal.ToString();
                        break;
                }
                #endregion

            }
            string theme = ConfigurationManager.AppSettings["Theme"];
            string viewIconName;
            if (string.IsNullOrEmpty(imageViewItem.ViewIconName))
            {
                viewIconName = @"\Image\Common\NoReferenceImage.png";
            }
            else
            {
                // Drops only the first character of the stored icon name before it is joined to
                // the theme folder path.
                viewIconName = imageViewItem.ViewIconName.Substring(1, imageViewItem.ViewIconName.Length - 1);
            }
            
            if (imageViewItem.IsExposed)
            {
                // Exposed items show the DICOM image icon from ExamManager. Unexposed ones show
                // the theme's position icon, or the theme's NoImage.png if that file does not
                // exist.
                imageViewItem.ImagePath = _examManager.GetDCMImageIconPath(imageViewItem.PrimarySopUID);
            }
            else
            {
                string processingIconPath = AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + theme + @"\" + viewIconName;
                if (!File.Exists(processingIconPath))
                {
                    processingIconPath = AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + theme + @"\Image\Position\NoImage.png";
                }
                imageViewItem.ImagePath = processingIconPath;
            }
            
            imageViewItem.Instruction = _localizationConfigManager[string.Format("ProcedureView.Description.{0}",imageViewItem.ViewID)];
            // The text after "DOSE_" must parse as an int; int.Parse throws otherwise. Example:
            // "DOSE_2500" gives 2500 / 1000 = 2.5, shown as "2.5µGy".
            if (imageViewItem.View.ViewDescription.StartsWith("DOSE_"))
            {
                string dose = imageViewItem.View.ViewDescription.Substring(5);
                imageViewItem.FpdEntryDose= "FPD Entry Dose:" + Environment.NewLine + Math.Round((int.Parse(dose) / 1000f), 2) + "µGy";
            }
            else
            {
                imageViewItem.FpdEntryDose = string.Empty;
            }
            imageViewItem.FpdEntryDoseVisible = imageViewItem.IsExposed ? Visibility.Collapsed : Visibility.Visible;
            AcquisitionView acquisitionView = _examManager.GetAcquisitionView(imageViewItem.SeriesInstanceUID);
            // Reuses the AcquisitionView registered for this series, and registers a new one with
            // this item's AcquisitionAppType only when none exists.
            if (acquisitionView == null)
            {
                acquisitionView = _examManager.AddAcquisitionView(imageViewItem.AcquisitionAppType, imageViewItem.Work, imageViewItem.View);
            }
            imageViewItem.AcquisitionView = acquisitionView;

            _logger.Info("getExamItemFromView() End");
            return imageViewItem;
        }

        /// <summary>
        /// Builds an item for a view with no protocol lookup. It uses fixed order values of 999,
        /// the configured stitch sign as procedure type, XA modality and the DICOM icon. Any new
        /// AcquisitionView it creates is registered as DX_Stitch.
        /// </summary>
        private ImageViewItem GetExamItemFromViewForStitchResult(Work work, View view)
        {
            _logger.Info("getExamItemFromView() Start");
            ImageViewItem imageViewItem = new ImageViewItem
            {
                Work = work,

                BodyPartOrder = 999,
                ProcedureOrder = 999,
                ProcedureType = typeSign.ToUpper().Trim(),
                Modality = ModalityType.XA.ToString(),
                ViewBigIconName = string.Empty,
                ViewCoachName = string.Empty,
                ViewIconName = string.Empty,
                ViewPosition = string.Empty,

                View = view
            };
            imageViewItem.ImagePath = _examManager.GetDCMImageIconPath(imageViewItem.PrimarySopUID);
            imageViewItem.Instruction = string.Empty;
            imageViewItem.FpdEntryDose =string.Empty;
            imageViewItem.FpdEntryDoseVisible = imageViewItem.IsExposed ? Visibility.Collapsed : Visibility.Visible;
            AcquisitionView acquisitionView = _examManager.GetAcquisitionView(imageViewItem.SeriesInstanceUID);
            if (acquisitionView == null)
            {
                acquisitionView = _examManager.AddAcquisitionView("DX_Stitch", imageViewItem.Work, imageViewItem.View);
            }
            imageViewItem.AcquisitionView = acquisitionView;
            _logger.Info("getExamItemFromView() End");
            return imageViewItem;
        }

        /// <summary>
        /// The study type comes from the first item in collection order, not in sorted view order.
        /// An empty string is published when the list is empty.
        /// </summary>
        private void JudgeAndNotifyExamType()
        {
            string type = string.Empty;
            if (ExamItemCollection != null && ExamItemCollection.Count > 0)
            {
                type = ExamItemCollection.FirstOrDefault().Work.StudyType;
            }

            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ExamStudyType", type, "ImageListVM-MainControlPanelVM"));
        }
        #endregion

        #region Event Response
        /// <summary>
        /// Publishes the previous and target items' status and SOP UIDs. If the target has no
        /// expose status, it also asks the workflow to switch to the exam screen. Both index
        /// arguments must point inside the view.
        /// </summary>
        private void OnListSelectedChanged(int previousIndex, int targetIndex)
        {
            _logger.Info("OnListSelectedChanged(previousIndex,targetIndex) Start | previousIndex=" + previousIndex + ";targetIndex=" + targetIndex);
            if (permitExecutionSelecteChanged == true)
            {
                _logger.Info("OnListSelectedChanged | permitExecutionSelecteChanged=true");
                // On a first selection there is no previous item, so the target is reported as its
                // own previous item.
                if (previousIndex < 0)
                {
                    previousIndex = targetIndex;
                }

                ImageViewItem previousItem = ExamItemCollectionView.GetItemAt(previousIndex) as ImageViewItem;
                ImageViewItem targetItem = ExamItemCollectionView.GetItemAt(targetIndex) as ImageViewItem;

                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    { "PreviousItemImageStatus", previousItem.ImageStatus},
                    { "PreviousPrimarySopUID", previousItem.AcquisitionView.PrimarySopUID},
                    { "TargetItemExposeStatus", targetItem.ExposeStatus},
                    { "TargetPrimarySopUID", targetItem.AcquisitionView.PrimarySopUID }
                };
                _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("ItemSelectedChanged", dic, "ImageListVM-MainControlPanelVM"));
                _logger.Info("OnListSelectedChanged | MultipurposeEvent Publish['ImageListVM-MainControlPanelVM','ItemSelectedChanged','" + dic + "']");

                #region 當點選的是未曝光縮圖
                // Only unexposed thumbnails trigger TurnToExam. Selecting an exposed one publishes
                // just ItemSelectedChanged.
                if (targetItem.ExposeStatus == null || string.IsNullOrEmpty(targetItem.ExposeStatus))//未曝光的縮圖，需要挪到AcquisitionViewModel顯示
                {
                    Dictionary<string, object> paraDic = new Dictionary<string, object> { 
                    {"TargetItem",targetItem},
                    {"StudyIDs", _processWorkFlowArgs.StudyIDs }
                };
                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("TurnToExam", paraDic, "ImageListVM-ImageViewWF"));
                    _logger.Info("OnListSelectedChanged | targetItem.ExposeStatus=null | ImageAcceptedEvent Publish");
                }
                #endregion
            }
        }

        /// <summary>
        /// Handles only messages tagged "ImageListVM-MainControlPanelVM" and dispatches on
        /// ParamName; any other name is ignored.
        /// </summary>
        private void OnReceivedMessageCommand(MultipurposeEventArgs args)
        {
            if (args.Identification == "ImageListVM-MainControlPanelVM")
            {
                _logger.Info("MultipurposeEvent Subscribe OnReceivedMessageCommand(args) | Identification=ImageListVM-MainControlPanelVM");
                if (args.ParamName == "ReLoadList")
                {
                    _logger.Info("MultipurposeEvent Subscribe OnReceivedMessageCommand(args) | ParamName=ReLoadList Start");
                    // While keepIndex holds the current index, the index setter replaces every
                    // value written during ReLoad with it. Resetting it to -10 afterwards turns
                    // that off.
                    keepIndex = ExamItemCollectionViewIndex;
                    ReLoad();
                    keepIndex = -10;

                    if (args.ParamValue != null && args.ParamValue.GetType() == typeof(BELROREL.DIOS.Modality.StudyService.Model.Study.Image))
                    {
                        // The timer re-applies the selection 10 ms later, through
                        // RepairItemCollectionViewIndex.
                        repairIndexTimer.Start();
                    }
                }
                else if (args.ParamName == "LayoutType")
                {
                    List<ImageViewItem> allItemCollection = new List<ImageViewItem>();
                    foreach (ImageViewItem item in ExamItemCollectionView)
                    {
                        allItemCollection.Add(item);
                    }
                    Dictionary<string, object> paraDic = new Dictionary<string, object>
                        {
                            { "LayoutType", args.ParamValue},
                            { "ItemList",allItemCollection},
                            { "CurrentItem",ExamItemCollectionViewIndex >= 0 ? ExamItemCollectionView.GetItemAt(ExamItemCollectionViewIndex) : null }
                        };

                    _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("LayoutTypeChanged", paraDic, "ImageListVM-MainControlPanelVM"));
                }
                else if (args.ParamName == "SelectedImageChanged")
                {
                    string forceChangedPrimarySopUID = args.ParamValue.ToString();
                    int index = 0;
                    foreach (ImageViewItem item in ExamItemCollectionView)
                    {
                        if (item.AcquisitionView.PrimarySopUID == forceChangedPrimarySopUID)
                        {
                            break;
                        }
                        index++;
                    }

                    // A SOP UID that is not found leaves index equal to Count, and the message is
                    // ignored.
                    if (index < ExamItemCollectionView.Count)
                    {
                        if (permitExecutionSelecteChanged == true)
                        {
                            // Turning permitExecutionSelecteChanged off here moves the selection
                            // without the handshake and without publishing ItemSelectedChanged or
                            // TurnToExam.
                            permitExecutionSelecteChanged = false;
                            ExamItemCollectionViewIndex = index;
                            permitExecutionSelecteChanged = true;
                        }
                        else
                        {
                            ExamItemCollectionViewIndex = index;
                        }
                    }
                }
                else if (args.ParamName == "LayoutChangeAndReProcess")
                {
                    string forceChangedPrimarySopUID = args.ParamValue.ToString();
                    int index = 0;
                    foreach (ImageViewItem item in ExamItemCollectionView)
                    {
                        if (item.AcquisitionView.PrimarySopUID == forceChangedPrimarySopUID)
                        {
                            break;
                        }
                        index++;
                    }

                    if (index < ExamItemCollectionView.Count)
                    {
                        // Forcing the change makes the setter run the handshake and
                        // OnListSelectedChanged even when this item is already selected.
                        this.forceChangedItemWhenDClickImage = true;
                        ExamItemCollectionViewIndex = index;
                        this.forceChangedItemWhenDClickImage = false;
                    }
                }
            }
        }

        private void OnGetCanChangeExamItemResultReceived(ChangeExamItemEventArgs args)
        {
            // ReadyToChangeItem messages, including this class's own publish, are ignored; only
            // ReturnResult replies update the permission.
            if (args.TatgetOperation == ChangeExamItemEventArgs.EnmuOperation.ReturnResult)
            {
                canChangeExamItem = args.ReturnResult;
            }
        }

        private void OnNavigateFromWhere(NavigateFromEventArgs args)
        {
            if (args.ComeFrom != null)
            {
                // Each Stitch navigation first clears the flag, and only a parameter of "1" or "2"
                // sets it again. Navigations from anywhere else leave it as it was.
                if (args.ComeFrom == "Stitch")
                {
                    this.backFromStitchAndSaved = false;
                    if (args.Parameter != null)
                    {
                        string result = args.Parameter.ToString().Trim();
                        if (result == "1" || result == "2")
                        {
                            this.backFromStitchAndSaved = true;
                        }
                    }
                }
            }
        }

        private void RepairItemCollectionViewIndex(object sender, EventArgs e)
        {
            // Stopped first, so each Start gives exactly one repair.
            repairIndexTimer.Stop();
            // With side effects off, the -1 and back re-set only raises two PropertyChanged
            // notifications for the bound list. No handshake and no selection events are
            // published.
            this.permitExecutionSelecteChanged = false;
            int index = ExamItemCollectionViewIndex;
            ExamItemCollectionViewIndex = -1;
            ExamItemCollectionViewIndex = index;
            this.permitExecutionSelecteChanged = true;
        }
        #endregion
    }
}
