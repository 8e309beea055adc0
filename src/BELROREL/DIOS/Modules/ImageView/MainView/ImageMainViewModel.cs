/*
 * Turns a list of study IDs into the steps for leaving the image view. GetWorkList loads the
 * studies, GetExamItemList builds one display item per view, and ArchiveImage sorts the items by
 * exposure state. ArchiveImage then updates each study's status through ExamManager, publishes the
 * matching study events and archives newly exposed images in the background.
 * ExitAndCloseExamController then closes the acquisition controller chosen from the first study.
 * ExitToTask calls these steps in that order, and each step works only on the lists passed to it.
 * OnTipsPanelVisibilityChanged separately moves a visibility change onto the UI dispatcher for the
 * tips panel binding.
 */
using BELROREL.DIOS.Api.Devices;
using BELROREL.DIOS.Api.Modality.Acquisition;
using BELROREL.DIOS.Infrastructure.Model.Communication;
using BELROREL.DIOS.Modality.AcquisitionService.Model;
using BELROREL.DIOS.Modality.ProtocolService.Model.Resources;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.DIOS.Modules.ImageView;
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using BELROREL.RAD.Modules.Common.LifeEvent;
using BELROREL.RAD.ServiceProxy;
using VALNORIX.Commons.Enums;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using System.Reflection;
using System.Configuration;

namespace BELROREL.DIOS.Modules.ImageView.MainView
{
    public class ImageMainViewModel : NotificationObject
    {
        private readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private IEventAggregator _eventAggregator;
        private ExamManager _examManager;
        private ImageEvent _imageEvent;
        private StudyEvent _studyEvent;
        private LocalizationConfigManager _localizationConfigManager;
        private ProtocolManager _protocolManager;
        private StudyManager _studyManager;
        private AcquisitionService _acquisitionService;

        /// <summary>
        /// Starts collapsed; it changes only through the TipsPanelVisibility setter.
        /// </summary>
        private Visibility _tipsPanelVisibility = Visibility.Collapsed;

        public ImageMainViewModel(IEventAggregator eventAggregator, ExamManager examManager, ImageEvent imageEvent, StudyEvent studyEvent, LocalizationConfigManager localizationConfigManager
                                  , ProtocolManager protocolManager, StudyManager studyManager, AcquisitionService acquisitionService)
        {
            _eventAggregator = eventAggregator;
            _examManager = examManager;
            _imageEvent = imageEvent;
            _studyEvent = studyEvent;

            _localizationConfigManager = localizationConfigManager;
            _protocolManager = protocolManager;
            _studyManager = studyManager;
            _acquisitionService = acquisitionService;
        }
        public Visibility TipsPanelVisibility
        {
            get
            {
                return this._tipsPanelVisibility;
            }
            set
            {
                this._tipsPanelVisibility = value;
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged("TipsPanelVisibility");
            }
        }
        private void OnTipsPanelVisibilityChanged(TipsPanelVisibilityEventArgs args)
        {
            _logger.Info("OnTipsPanelVisibilityChanged(args):Start");
            // The worker thread only queues the change on the application dispatcher, so the
            // property is set on the UI thread. This method returns before the new visibility is
            // applied.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                Action action = () =>
                {
                    this.TipsPanelVisibility = args.TargetVisibility;
                    _logger.Info("OnTipsPanelVisibilityChanged(args):Set TipsPanelVisibility Completed,TipsPanelVisibility=" + this.TipsPanelVisibility);
                };
                Application.Current.Dispatcher.BeginInvoke(action);
            });
            // As a background thread it does not keep the process alive if the application shuts
            // down before it runs.
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// The order matters: statuses are updated and archiving starts before the acquisition
        /// controller is closed. With issuspend true, unfinished studies are suspended or kept in
        /// progress; with false, they are marked completed.
        /// </summary>
        public void ExitToTask(List<string> studyidlist, bool issuspend = true)
        {
            List<Work> workList = this.GetWorkList(studyidlist);
            List<ImageViewItem> itemList = GetExamItemList(workList);
            ArchiveImage(workList, itemList, issuspend);
            ExitAndCloseExamController(workList, issuspend);
        }

        /// <summary>
        /// 获取检查的工作列表
        /// </summary>
        /// <param name="studyidlist"></param>
        /// <returns></returns>
        private List<Work> GetWorkList(List<string> studyidlist)
        {
            List<Work> works = new List<Work>();
            // A null or empty ID list yields an empty work list, so every later step has nothing
            // to process.
            if (studyidlist != null && studyidlist.Count > 0)
            {
                foreach (var studyid in studyidlist)
                {
                    try
                    {
                        // Loads one study at a time; a study that throws is logged and left out,
                        // and the studies after it are still loaded.
                        works.AddRange(_studyManager.LoadWork(new List<string>() { studyid }));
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
        /// Views described as "Radiation Dose Information" get no item, so they are never archived,
        /// printed or counted as exposed or unexposed. A work with null Views adds nothing.
        /// </summary>
        private List<ImageViewItem> GetExamItemList(List<Work> works)
        {
            List<ImageViewItem> examItemList = new List<ImageViewItem>();

            foreach (Work work in works)
            {
                if (work.Views != null)
                {
                    foreach (View view in work.Views)
                    {
                        if (view.ViewDescription != "Radiation Dose Information")
                        {
                            ImageViewItem examItem = this.GetExamItemFromView(work, view);
                            examItemList.Add(examItem);
                        }
                    }
                }
            }

            return examItemList;
        }



        /// <summary>
        /// Combines protocol data (body part, procedure view, procedure) with the view to fill an
        /// ImageViewItem. It picks the acquisition app type and mode, resolves the thumbnail path
        /// and dose text, and attaches an existing or new AcquisitionView. A missing protocol entry
        /// leaves order fields at 0 and text fields empty instead of failing.
        /// </summary>
        private ImageViewItem GetExamItemFromView(Work work, View view)
        {
            BodyPart bodyPart = _protocolManager.GetBodyPart(view.BodyPart);
            ProcedureView procedureView = _protocolManager.GetProcedureView(view.ViewID);
            Procedure procedure = null;
            // The procedure is looked up only when the view has a procedure code; when several
            // match, the first returned is used.
            if (!string.IsNullOrEmpty(view.ProcedureCode))
            {
                List<Procedure> procedures = _protocolManager.GetProcedures(new Criteria()
                {
                    QueryCriterias = new List<QueryCriteria>()
                    {
                        new QueryCriteria()
                        {
                           Field= "ProcedureCode",
                           QueryOperator = BELROREL.DIOS.Infrastructure.Model.Communication.QueryOperator.Equal,
                           FieldValue= view.ProcedureCode
                        }
                    }
                });
                if (procedures != null && procedures.Count > 0)
                {
                    procedure = procedures[0];
                }
            }
            ImageViewItem item = new ImageViewItem()
            {
                Work = work,
                BodyPartOrder = bodyPart != null ? bodyPart.Order : 0,
                ProcedureOrder = procedure != null ? procedure.Order : 0,
                ProcedureType = procedure != null ? procedure.ProcedureType : string.Empty,
                Modality = procedure != null ? procedure.Modality : string.Empty,
                ViewBigIconName = procedureView != null ? procedureView.ViewBigIconName : string.Empty,
                ViewCoachName = procedureView != null ? procedureView.ViewCoachName : string.Empty,
                ViewIconName = procedureView != null ? procedureView.ViewIconName : string.Empty,
                ViewPosition = procedureView != null ? procedureView.ViewPosition : string.Empty,
                ApplicationID = procedureView != null ? procedureView.ApplicationID : string.Empty,
                View = view,
            };

            //获取图像的AcquisitionAppType AcquisitionMode
            item.AcquisitionAppType = "DX_Exam";
            // The view's own acquisition mode is kept only when no procedure view is found;
            // otherwise the ApplicationID switch below always overwrites it.
            if (!string.IsNullOrEmpty(view.AcquisitionMode))
            {
                item.AcquisitionMode = view.AcquisitionMode;
            }
            else
            {
                item.AcquisitionMode = AcquisitionMode.SingleExposure.ToString();
            }
            if (procedureView != null)
            {
                // Only the DirectRadiography modality changes the app type by procedure type;
                // every other case keeps "DX_Exam".
                if (item.Modality == ModalityType.DirectRadiography.ToString())
                {
                    switch (item.ProcedureType)
                    {
                        case "NORMAL":
                            item.AcquisitionAppType = "DX_Exam";
                            break;
                        case "STITCH":
                            item.AcquisitionAppType = "DX_Stitch";
                            break;
                        case "TOMO":
                            item.AcquisitionAppType = "DX_Tomo";
                            break;
                        default:
                            item.AcquisitionAppType = "DX_Exam";
                            break;
                    }
                }
                else if (item.Modality == ModalityType.Rf.ToString())
                {
                }
                // The application ID decides the mode: "NORMAL" gives SingleExposure, "STITCH"
                // gives Stitch, "TOMO" gives Topo and "PulseSerial" gives PulseSerial. Any other
                // value falls back to SingleExposure.
                switch (item.ApplicationID)
                {
                    case "NORMAL":
                        item.AcquisitionMode = AcquisitionMode.SingleExposure.ToString();
                        break;
                    case "STITCH":
                        item.AcquisitionMode = AcquisitionMode.Stitch.ToString();
                        break;
                    case "TOMO":
                        item.AcquisitionMode = AcquisitionMode.Topo.ToString();
                        break;
                    case "PulseSerial":
                        item.AcquisitionMode = AcquisitionMode.PulseSerial.ToString();
                        break;
                    default:
                        item.AcquisitionMode = AcquisitionMode.SingleExposure.ToString();
                        break;
                }
            }



            string theme = ConfigurationManager.AppSettings["Theme"];

            string imagePath;

            //检查是否有定位图片 很重要
            if (string.IsNullOrEmpty(item.ViewIconName))
            {
                imagePath = @"\Image\Common\NoReferenceImage.png";
            }
            else
            {
                // Drops the first character of the icon name so the rest is appended after the
                // theme folder separator below.
                imagePath = item.ViewIconName.Substring(1, item.ViewIconName.Length - 1);
            }

            // Exposed items show the DICOM icon for their primary SOP UID; unexposed ones show the
            // theme's position image.
            if (item.IsExposed)
            {
                item.ImagePath = _examManager.GetDCMImageIconPath(item.PrimarySopUID);
            }
            else
            {
                // Resolved against the application base folder and the "Theme" app setting. If the
                // file is missing, the theme's Image\Position\NoImage.png is used.
                string temIconPath = AppDomain.CurrentDomain.BaseDirectory + "Themes\\" + theme + "\\" + imagePath;
                if (!File.Exists(temIconPath))
                {
                    temIconPath = AppDomain.CurrentDomain.BaseDirectory + "Themes\\" + theme + "\\Image\\Position\\NoImage.png";
                }
                item.ImagePath = temIconPath;
            }
            // The instruction text is a localization lookup keyed by view ID, e.g.
            // "ProcedureView.Description.<ViewID>".
            item.Instruction = _localizationConfigManager[String.Format("ProcedureView.Description.{0}", item.ViewID)];
            // A description such as "DOSE_2500" carries the dose after the five-character prefix:
            // 2500 / 1000 = 2.5, shown as "2.5µGy" on a new line under the label. A suffix that is
            // not an integer makes Int32.Parse throw.
            if (item.View.ViewDescription.StartsWith("DOSE_"))
            {
                string tmpDoseInfo = item.View.ViewDescription.Substring(5);
                item.FpdEntryDose = "FPD Entry Dose:" + Environment.NewLine + Math.Round((Int32.Parse(tmpDoseInfo) / 1000f), 2) + "µGy";
            }
            else
            {
                item.FpdEntryDose = string.Empty;
            }
            // The dose label is visible only while the item is not exposed.
            item.FpdEntryDoseVisible = item.IsExposed ? Visibility.Collapsed : Visibility.Visible;

            // The acquisition view is reused by series instance UID and created only if none
            // exists, so repeated calls for the same series do not add duplicates.
            AcquisitionView acquisitionView = _examManager.GetAcquisitionView(item.SeriesInstanceUID);
            if (acquisitionView == null)
            {
                acquisitionView = _examManager.AddAcquisitionView(item.AcquisitionAppType, item.Work, item.View);
            }
            item.AcquisitionView = acquisitionView;
            _logger.Info("getExamItemFromView() End");

            return item;
        }

        /// <summary>
        /// Works in three passes: it classifies items into queues, applies status changes through
        /// Suspend or Finish and then CompleteWorkChangeStatus, and finally archives images on a
        /// background task. The status updates run on the calling thread before archiving starts.
        /// </summary>
        private void ArchiveImage(List<Work> Works, List<ImageViewItem> itemList, bool isSuspended = true)
        {
            List<ImageViewItem> archiveExamItems = new List<ImageViewItem>();
            List<ImageViewItem> printExamItems = new List<ImageViewItem>();
            HashSet<string> queueInProgress = new HashSet<string>();
            HashSet<string> queueCompleted = new HashSet<string>();

            _logger.Info("OnGoBack() Start");

            //检查项 的状态 根据不同状态分成两队列
            foreach (ImageViewItem item in itemList)
            {
                string studyID = item.View.StudyID;

                //胶片状态
                if (item.IsExposed)
                {
                    // Only exposed images not yet sent are archived; already sent ones are
                    // skipped.
                    if (!item.HadSent)
                    {
                        archiveExamItems.Add(item);
                    }
                    // Keeps only the first exposed item of each study, so printExamItems has at
                    // most one entry per study.
                    if (printExamItems.Find(item2 => item2.View.StudyID == studyID) == null)
                        printExamItems.Add(item);

                    // A study with any unexposed view is treated as not finished; once listed in
                    // queueInProgress it is never put back into queueCompleted, whatever the item
                    // order.
                    if (!queueInProgress.Contains(studyID))
                    {
                        queueCompleted.Add(studyID);
                    }
                }
                else //停留状态
                {
                    // For example, items of study A in the order exposed, unexposed, exposed leave
                    // A only in queueInProgress. A study whose items are all exposed ends only in
                    // queueCompleted.
                    queueCompleted.Remove(studyID);
                    queueInProgress.Add(studyID);
                }
            }

            _logger.Debug("queueInProgress=" + queueInProgress.ToString());
            _logger.Debug("queueCompleted=" + queueCompleted.ToString());

            // Either path handles only queueInProgress; studies in queueCompleted are always
            // marked completed by the next call.
            if (isSuspended)
            {
                //获得Study 实体
                this.Suspend(Works, queueInProgress);
            }
            else
            {
                this.Finish(printExamItems, Works, queueInProgress);
            }

            this.CompleteWorkChangeStatus(Works, queueCompleted);
            if (archiveExamItems.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    // The try wraps the whole loop, so an exception on one item stops archiving of
                    // the rest and is logged as fatal.
                    try
                    {
                        foreach (ImageViewItem item in archiveExamItems)
                        {
                            // Archives one image per call, and publishes an Archive event right
                            // after each image.
                            _examManager.ArchiveImageToDefaultNode(new List<string>() { item.PrimarySopUID });
                            //发布事件
                            if (_imageEvent != null)
                            {
                                ImageEventArgs imageEventArgs = new ImageEventArgs(ImageEventName.Archive)
                                {
                                    EventData = new Dictionary<string, string>() {
                                        { "StudyId", item.Work.StudyID },
                                        { "SeriesInstanceUID", item.View.SeriesInstanceUID },
                                        { "PrimarySopUID", item.View.Images[0].PrimarySopUID },
                                    }
                                };
                                _imageEvent.Publish(new CompositeEventArgs<ImageEventArgs>(imageEventArgs));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Fatal(ex.Message, ex);
                    }
                });
            }
        }

        /// <summary>
        /// 挂起
        /// </summary>
        /// <param name="Works"></param>
        /// <param name="queueInProgress"></param>
        private void Suspend(List<Work> Works, HashSet<string> queueInProgress)
        {
            List<Work> queueInProgressWorks = new List<Work>();
            foreach (var key in queueInProgress)
            {
                //获得Study 实体

                Work work = Works.FirstOrDefault(work2 => work2.StudyID == key);

                if (work != null)
                {
                    if (work.Views.FirstOrDefault(view => view.ExposeStatus == "EXPOSED") != null)
                    {
                        StudyStatus status = StudyStatus.InProgress;
                        if (work.StudyStatus != status.ToString())
                        {
                            _examManager.UpdateWorkStatus(key, status);
                            queueInProgressWorks.Add(work);
                        }

                    }
                    else
                    {
                        StudyStatus status = StudyStatus.Suspended;
                        if (work.StudyStatus != status.ToString())
                        {
                            _examManager.UpdateWorkStatus(key, status);
                            queueInProgressWorks.Add(work);
                        }
                    }

                }

            }
            // SuspendImageView events are published on a background task after all status updates
            // have been made on the calling thread.
            Task.Factory.StartNew(() =>
            {
                foreach (Work work in queueInProgressWorks)
                {

                    //发布事件
                    if (_studyEvent != null)
                    {
                        StudyEventArgs studyEventArgs = new StudyEventArgs(StudyEventName.SuspendImageView)
                        {
                            EventData = new Dictionary<string, string>() {
                                        { "StudyId", work.StudyID }
                                    }
                        };
                        _studyEvent.Publish(new CompositeEventArgs<StudyEventArgs>(studyEventArgs));
                    }
                }
            });
        }

        /// <summary>
        /// Marks every unfinished study as Completed unless it already is, and publishes
        /// FinishImageView for each changed one on a background task. Then it checks the
        /// notification switches in the app settings.
        /// </summary>
        private void Finish(List<ImageViewItem> printExamItems, List<Work> Works, HashSet<string> queueInProgress)
        {
            List<Work> queueInProgressWorks = new List<Work>();

            foreach (var key in queueInProgress)
            {
                //获得Study 实体

                Work work = Works.FirstOrDefault(work2 => work2.StudyID == key);

                if (work != null)
                {
                    if (work.StudyStatus != StudyStatus.Completed.ToString())
                    {
                        _examManager.UpdateWorkStatus(key, StudyStatus.Completed);
                        queueInProgressWorks.Add(work);


                    }
                }
            }

            Task.Factory.StartNew(() =>
            {
                foreach (Work work in queueInProgressWorks)
                {

                    //发布事件
                    if (_studyEvent != null)
                    {
                        StudyEventArgs studyEventArgs = new StudyEventArgs(StudyEventName.FinishImageView)
                        {
                            EventData = new Dictionary<string, string>() {
                                        { "StudyId", work.StudyID }
                                    }
                        };
                        _studyEvent.Publish(new CompositeEventArgs<StudyEventArgs>(studyEventArgs));
                    }
                }
            });

            string needSMS = ConfigurationManager.AppSettings["SMSEnable"];
            // The setting must equal Boolean.TrueString ("True") exactly; "true" or a missing key
            // leaves it off.
            if (needSMS == Boolean.TrueString)
            {
                this.SendSMS();
            }

            string needWeChat = ConfigurationManager.AppSettings["WeChatEnable"];
            if (needWeChat == Boolean.TrueString)
            {
                this.SendWeChatMessage();
            }
        }

        private void SendSMS()
        {
        }

        private void SendWeChatMessage()
        {
        }


        /// <summary>
        /// Marks the studies whose items were all exposed as Completed and publishes
        /// FinishImageView only for those whose status actually changed. A study already Completed
        /// causes no update and no event.
        /// </summary>
        private void CompleteWorkChangeStatus(List<Work> Works, HashSet<string> queueCompleted)
        {
            List<string> changeSatusIDs = new List<string>();
            foreach (var key in queueCompleted)
            {
                //获得Study 实体

                Work work = Works.FirstOrDefault(work2 => work2.StudyID == key);

                if (work != null)
                {
                    if (work.StudyStatus != StudyStatus.Completed.ToString())
                    {
                        _examManager.UpdateWorkStatus(key, StudyStatus.Completed);
                        changeSatusIDs.Add(key);
                    }
                }
            }
            Task.Factory.StartNew(() =>
            {
                foreach (var key in changeSatusIDs)
                {
                    // The work is looked up again inside the task by ID; only studies updated
                    // above are in changeSatusIDs.
                    Work work = Works.FirstOrDefault(work2 => work2.StudyID == key);
                    if (work != null)
                    {
                        //发布事件
                        if (_studyEvent != null)
                        {
                            StudyEventArgs studyEventArgs = new StudyEventArgs(StudyEventName.FinishImageView)
                            {
                                EventData = new Dictionary<string, string>() {
                                        { "StudyId", work.StudyID }
                                    }
                            };
                            _studyEvent.Publish(new CompositeEventArgs<StudyEventArgs>(studyEventArgs));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Only the first work's modality and study type choose the controller to close. An empty
        /// or null list gives an empty app type, so nothing is closed.
        /// </summary>
        private void ExitAndCloseExamController(List<Work> worklist, bool issuspend)
        {
            string acquisitionAppType = string.Empty;
            if (worklist != null && worklist.Count > 0)
            {
                acquisitionAppType = GetAcquisitionAppType(worklist[0].Modality, worklist[0].StudyType);
            }
            if (issuspend)
            {
                // 退出采集界面
                this.ExitImageAcquisition(acquisitionAppType);
            }
            else
            {
                // 关闭采集界面
                this.ExitImageAcquisition(acquisitionAppType);
            }
        }

        /// <summary>
        /// "DX" maps "NORMAL", "STITCH" and "TOMO" to "DX_Exam", "DX_Stitch" and "DX_Tomo", and
        /// "RF" maps to "DX_Tomo". Any other pairing, including a DX study with another type,
        /// returns an empty string.
        /// </summary>
        private string GetAcquisitionAppType(string modality, string studyType)
        {
            if (modality == "DX")
            {
                if (studyType == "NORMAL")
                {
                    return "DX_Exam";
                }
                else if (studyType == "STITCH")
                {
                    return "DX_Stitch";
                }
                else if (studyType == "TOMO")
                {
                    return "DX_Tomo";
                }
            }
            else if (modality == "RF")
            {
                return "DX_Tomo";
            }
            return string.Empty;
        }

        /// <summary>
        /// Calibration uses CloseCalibrationController, while the other known types use
        /// CloseExamController. An unknown or empty type closes nothing but is still logged as
        /// completed.
        /// </summary>
        private void ExitImageAcquisition(string acquisitionAppType)
        {
            if (acquisitionAppType == "DX_Exam")
            {
                _acquisitionService.CloseExamController("DX_Exam");
            }
            else if (acquisitionAppType == "DX_Stitch")
            {
                _acquisitionService.CloseExamController("DX_Stitch");
            }
            else if (acquisitionAppType == "DX_Calibration")
            {
                _acquisitionService.CloseCalibrationController("DX_Calibration");
            }
            else if(acquisitionAppType == "DX_Tomo")
            {

                _acquisitionService.CloseExamController("DX_Tomo");
            }

            _logger.Info("ExitImageAcquisition(acquisitionAppType):CloseExamController Completed,acquisitionAppType=" + acquisitionAppType);
        }
    }
}
