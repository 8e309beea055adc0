/*
 * Serves the image view with exam data held by other services. It resolves icon files for images,
 * tracks acquisition records built from a study's views, and forwards archive and worklist
 * requests. Icons come from the image file service as bytes, become a stream, and are written to a
 * timestamped file under the application's Temp\Icon folder, with a theme placeholder image when
 * that fails. Acquisition records live only in an in-memory list, so GetAcquisitionView finds only
 * records added earlier through AddAcquisitionView on the same instance. Worklist reads and writes
 * go through the study service, and UpdateWorkStatus combines them as read, change, write.
 */
using BELROREL.DIOS.Api.Infrastructure;
using BELROREL.DIOS.Api.Modality.Acquisition;
using BELROREL.DIOS.Api.Modality.DICOM;
using BELROREL.DIOS.Api.Modality.Protocol;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.DIOS.Modality.AcquisitionService.Model;
using BELROREL.DIOS.Modality.StudyService.Model;
using BELROREL.DIOS.Modality.StudyService.Model.DICOM;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using BELROREL.DIOS.Infrastructure.Model.Communication;

namespace BELROREL.DIOS.Modules.ImageView.Model
{
    public class ExamManager
    {
        /// <summary>
        /// Service references are set once by the constructor and then used by the methods below.
        /// </summary>
        private ImageFileService _imageFileService = null;
        private AcquisitionService _acquisitionService = null;
        private PPACSService _ppacsService = null;
        private DICOMNodeService _dicomNodeService = null;
        private DICOMIOService _dicomIOService = null;
        private StudyService _studyService = null;

        /// <summary>
        /// One logger for the declaring type; the icon path fallback uses it to record failures
        /// together with their exception.
        /// </summary>
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// In-memory table of acquisition views: AddAcquisitionView appends to it and
        /// GetAcquisitionView searches it. It starts empty for each instance, and nothing in this
        /// class removes entries.
        /// </summary>
        private List<AcquisitionView> _acquisitionViewTable = new List<AcquisitionView>();

        /// <summary>
        /// Stores the services that the methods below call.
        /// </summary>
        public ExamManager(SystemConfigManager systemConfigManager, LocalizationConfigManager localizationConfig,
            ImageFileService imageFileService, DICOMNodeService dicomNodeService, AcquisitionService acquisitionService,
            NotificationManager notificationManager, PPACSService ppacsService, TechnicalTemplateService technicalParameterService,
            StudyService studyService, DICOMIOService dicomIOService)
        {
            _imageFileService = imageFileService;
            _acquisitionService = acquisitionService;
            _ppacsService = ppacsService;
            _dicomNodeService = dicomNodeService;
            _dicomIOService = dicomIOService;
            _studyService = studyService;
        }


        /// <summary>
        /// Returns a path to a JPEG icon for the image, or the theme's no-image picture when the
        /// icon cannot be written. The name joins the SOP UID and the current time to the
        /// millisecond under BaseDirectory\Temp\Icon, e.g. UID 1.2.3 gives
        /// 1.2.3_&lt;yyyyMMdd_HHmmssfff&gt;.jpeg, so each call normally builds a new name.
        /// </summary>
        public string GetDCMImageIconPath(string primarySopUID)
        {
            string filepath = AppDomain.CurrentDomain.BaseDirectory + string.Format(@"Temp\Icon\{0}_{1}.jpeg", primarySopUID, DateTime.Now.ToString("yyyyMMdd_HHmmssfff"));

            if (File.Exists(filepath))
            {
                return filepath;
            }
            else
            {
                try
                {
                    // When the service has no bytes the stream is null, so reading Length below
                    // throws and control reaches the catch, the same as for an empty stream.
                    using (Stream contentStream = GetDCMImageIconStream(primarySopUID))
                    {
                        if (contentStream.Length == 0)
                        {
                            throw new Exception("image stream is null");
                        }
                        else
                        {
                            // Writes the icon bytes to the computed path; a failure here is
                            // handled by the same catch.
                            StreamHelper.SaveToFile(contentStream, filepath);
                        }
                    }
                    i = 0;
                    return filepath;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    // A file that was already written is still returned. Only when nothing exists
                    // on disk does the path switch to NoImage.jpg under the theme named by the
                    // BaseTheme app setting.
                    if (!File.Exists(filepath))
                    {
                        filepath = AppDomain.CurrentDomain.BaseDirectory + string.Format(@"Themes\{0}\Image\Common\NoImage.jpg", ConfigurationManager.AppSettings["BaseTheme"]);
                    }
                    return filepath;
                }
            }
        }

        private int i = 0;

        /// <summary>
        /// Wraps the service's icon bytes in a MemoryStream. It returns null rather than an empty
        /// stream when the service returns no bytes, and the caller owns disposal.
        /// </summary>
        public Stream GetDCMImageIconStream(string primarySopUID)
        {
            Stream djpgstream = null;
            byte[] dbytes = _imageFileService.GetDCMIconStream(primarySopUID);
            if (dbytes != null)
            {
                djpgstream = new MemoryStream(dbytes);
            }
            return djpgstream;
        }

        /// <summary>
        /// Builds an acquisition record from the view's first image and its acquisition context,
        /// then adds it to the in-memory table; the view must hold at least one image. Each call
        /// gets a new GUID Id, so adding the same view twice yields two records. IsAcquired is true
        /// only for the exact text EXPOSED, the same test ImageViewItem.IsExposed uses.
        /// </summary>
        public AcquisitionView AddAcquisitionView(string acquisitionAppType, Work study, View view)
        {
            Image image = view.Images[0];
            string imagePath = GetECMImageFile(image);
            AcquisitionContext acquisitionContext = view.GetAcquisitionContext<AcquisitionContext>();
            AcquisitionView acquisitionView = new AcquisitionView
            {
                Id = Guid.NewGuid().ToString(),
                AcquisitionObjectId = study.PatientID,
                AppType = acquisitionAppType,
                StudyInstanceUId = study.StudyInstanceUID,
                SeriesInstanceUID = image.SeriesInstanceUID,
                StudyId = study.StudyID,
                PrimarySopUID = image.PrimarySopUID,
                AcquiredImageFile = imagePath,
                ProcedureViewId = view.ViewID,
                AcquisitionObjectType = study.PatientType,
                WorkStationID = acquisitionContext.WorkStationID,
                IsAcquired = (view.ExposeStatus == "EXPOSED")
            };
            _acquisitionViewTable.Add(acquisitionView);
            return acquisitionView;
        }



        /// <summary>
        /// Linear search of the in-memory table; returns the earliest added record with that series
        /// UID, or null when none matches.
        /// </summary>
        public AcquisitionView GetAcquisitionView(string seriesInstanceUID)
        {
            return _acquisitionViewTable.FirstOrDefault(item => item.SeriesInstanceUID == seriesInstanceUID);
        }
        /// <summary>
        /// Looks up the PPACS image folder on every call and names the file after the primary SOP
        /// UID, e.g. folder F and UID 1.2 give F\1.2.ecm. The file is not checked for existence.
        /// </summary>
        public string GetECMImageFile(Image image)
        {
            PPACSInfo ppacsInfo = _ppacsService.GetPPacsInfo();// 获取PPACS Server的相关信息
            return Path.Combine(ppacsInfo.ImageFolder, image.PrimarySopUID + ".ecm");
        }

        /// <summary>
        /// Sends each image to every archive node the node service reports, without forcing the
        /// send.
        /// </summary>
        public void ArchiveImageToDefaultNode(List<string> primarySopUIDs)
        {
            List<ArchiveNode> archiveNodes = GetArchiveNodes();
            ArchiveImageToMultNode(primarySopUIDs, archiveNodes, false);
        }

        public List<ArchiveNode> GetArchiveNodes()
        {
            return _dicomNodeService.GetArchiveNodes();
        }

        /// <summary>
        /// Makes one archive call per SOP UID, each carrying the whole node list; an empty UID list
        /// sends nothing. isForceToSend is passed through unchanged.
        /// </summary>
        public void ArchiveImageToMultNode(List<string> primarySopUIDs, List<ArchiveNode> archiveNodes, bool isForceToSend)
        {
            foreach (string primarySopUID in primarySopUIDs)
            {
                _dicomIOService.ArchiveImage(primarySopUID, archiveNodes, isForceToSend);
            }
        }

        /// <summary>
        /// Reads the work, changes only its status string, then writes the whole record back. A
        /// study ID with no work changes nothing.
        /// </summary>
        public void UpdateWorkStatus(string studyID, StudyStatus studyStatus)
        {
            Work work = GetWork(studyID);
            if (work == null)
                return;
            // The status is stored as the enum member's name text.
            work.StudyStatus = studyStatus.ToString();
            UpdateWork(work);
        }
        #region 本地工作列表
        /// <summary>
        /// 获取本地工作列表项
        /// </summary>
        /// <param name="studyID">影像号</param>
        /// <returns></returns>
        public Work GetWork(string studyID)
        {
            // A single equality filter on StudyID.
            List<QueryCriteria> queryCriterias = new List<QueryCriteria>
                {
                    new QueryCriteria{Field = "StudyID", QueryOperator = QueryOperator.EqualTo, FieldValue = studyID}
                };
            // 获取与该“影像号”相关的关联视野
            List<Work> works = GetLocalWorklist(queryCriterias);
            // A null result and an empty result both yield null. When several works share the ID,
            // only the first one the service returned is used.
            if (works != null && works.Count > 0)
            {
                return works[0];
            }
            return null;
        }

        /// <summary>
        /// 获取本地工作列表
        /// </summary>
        /// <param name="queryCriterias">筛选条件</param>
        /// <returns></returns>
        public List<Work> GetLocalWorklist(List<QueryCriteria> queryCriterias)
        {
            // Wraps the given filters in a Criteria and returns the study service's result
            // unchanged.
            Criteria criteria = new Criteria
            {
                QueryCriterias = queryCriterias,
            };
            return _studyService.GetWorks(criteria);
        }
        /// <summary>
        /// 修改工作列表
        /// </summary>
        public void UpdateWork(Work work)
        {
            // Writes the whole work record back through the study service.
            _studyService.UpdateWork(work);
        }
        #endregion
    }
}
