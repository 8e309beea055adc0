// Stand-ins for the maker's device, acquisition, image processing and DICOM I/O APIs
// (BELROREL.DIOS.Api.*). The devices and servers behind them are not rebuilt: each call is logged,
// the little state a later call reads is kept, and the processing server hands its results to the
// imaging engine and announces them. StreamHelper and AsyncHelper are plain code.
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BELROREL.DIOS.Api.Devices
{
    public enum AcquisitionMode
    {
        SingleExposure,
        Normal,
        Stitch,
        Topo,
        Tomo,
        TOMO,
        PulseSerial
    }

    public enum SequenceState
    {
        Idle,
        PostProc
    }

    public class APR
    {
        public float AECDensity { get; set; }
        public int AECField { get; set; }
        public int AECFilm { get; set; }
        public int ExposureMode { get; set; }
        public int Focus { get; set; }
        public int KVP { get; set; }
        public float mA { get; set; }
        public float mAs { get; set; }
        public float mS { get; set; }
        public int WorkstationID { get; set; }
    }

    /// <summary>
    /// The X-ray subsystem; here it rests, with no sequence running.
    /// </summary>
    public class RADSubsystem
    {
        public SequenceState SequenceState { get; set; }
    }
}

namespace BELROREL.DIOS.Api.DeviceManagement
{
    using BELROREL.DIOS.Api.Devices;

    public class DeviceManager
    {
        private readonly List<object> _devices = new List<object> { new RADSubsystem() };

        public T GetFirstDevice<T>()
        {
            return _devices.OfType<T>().FirstOrDefault();
        }
    }
}

namespace BELROREL.DIOS.Api.ImageProcessing
{
    using BELROREL.DIOS.Api.Modality.DICOM;
    using BELROREL.DIOS.Api.Modality.Study;
    using BELROREL.DIOS.Modality.StudyService.Model.Study;
    using BELROREL.RAD.Infrastructure.Communication;
    using BELROREL.RAD.Infrastructure.Events;
    using global::IDX.IMC.Engine.Container;
    using Prism.Events;

    /// <summary>
    /// The image processing server: a reprocessed image is handed to the imaging engine the viewer
    /// is bound to and its arrival announced; accept and reject set the status of the image it last
    /// processed in the study store, and Save As copies it to a new image, accepted, in its view;
    /// a TOMO reconstruction announces its begin and end. Each request is logged.
    /// </summary>
    public class ProcessService2
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProcessService2));
        private readonly IEventAggregator _eventAggregator;
        private readonly PPACSService _ppacsService;
        private readonly StudyService _studyService;
        private string _processedSopUID;

        public ProcessService2(IEventAggregator eventAggregator, PPACSService ppacsService, StudyService studyService)
        {
            _eventAggregator = eventAggregator;
            _ppacsService = ppacsService;
            _studyService = studyService;
        }

        public void AcceptImage()
        {
            _logger.Info("AcceptImage()");
            SetImageStatus(ImageStatus.ACCEPT);
        }

        public void RejectImage(string reason)
        {
            _logger.Info("RejectImage(reason): " + reason);
            SetImageStatus(ImageStatus.REJECT);
        }

        public void ReprocessImage(string primarySopUID)
        {
            _logger.Info("ReprocessImage(primarySopUID): " + primarySopUID);
            _processedSopUID = primarySopUID;
            IMCComposition composition = IMCComposition.Bound;
            if (composition != null)
            {
                string dcmFile = Path.Combine(_ppacsService.GetPPacsInfo().ImageFolder, primarySopUID + ".dcm");
                composition.Call("IDX.IMC.Engine.LoadFile", "LoadDicomFile", new object[] { composition.AppID, dcmFile });
            }
            Announce(Notification.Topic.IDX_DEVICE.ToString(), Notification.Message.ProcessingImageArrived.ToString());
        }

        public void SaveAsImage()
        {
            _logger.Info("SaveAsImage()");
            View view = FindProcessedView();
            if (view == null)
            {
                _logger.Info("SaveAsImage(): no processed image to save");
                return;
            }
            Image image = view.Images.First(i => i.PrimarySopUID == _processedSopUID);
            string folder = _ppacsService.GetPPacsInfo().ImageFolder;
            int number = 1;
            while (File.Exists(Path.Combine(folder, _processedSopUID + "." + number + ".dcm")))
                number++;
            string sopUID = _processedSopUID + "." + number;
            File.Copy(Path.Combine(folder, _processedSopUID + ".dcm"), Path.Combine(folder, sopUID + ".dcm"));
            view.Images.Add(new Image
            {
                ImageID = image.ImageID + "." + number,
                StudyID = image.StudyID,
                StudyInstanceUID = image.StudyInstanceUID,
                SeriesInstanceUID = image.SeriesInstanceUID,
                PrimarySopUID = sopUID,
                ImageFileName = sopUID + ".dcm",
                ImageStatus = ImageStatus.ACCEPT.ToString(),
                ImageType = image.ImageType
            });
            _studyService.UpdateSeries(view);
            _logger.Info("SaveAsImage(): saved as " + sopUID);
        }

        public void SaveImage() { _logger.Info("SaveImage()"); }

        public Task StartTOMOReconstructionAsync(string primarySopUID)
        {
            _logger.Info("StartTOMOReconstructionAsync(primarySopUID): " + primarySopUID);
            Announce("TOMO", "ReconstructionBegin");
            Announce("TOMO", "ReconstructionEnd");
            return Task.FromResult(0);
        }

        private void Announce(string topic, string messageId)
        {
            _eventAggregator.GetEvent<AppMessageEvent>().Publish(new AppMessageEventArgs { Topic = topic, MessageId = messageId, Timestamp = DateTime.Now });
        }

        private View FindProcessedView()
        {
            if (_processedSopUID == null)
                return null;
            return _studyService.GetWorks(null)
                .SelectMany(w => w.Views ?? new List<View>())
                .FirstOrDefault(v => v.Images != null && v.Images.Any(i => i.PrimarySopUID == _processedSopUID));
        }

        private void SetImageStatus(ImageStatus status)
        {
            View view = FindProcessedView();
            if (view == null)
                return;
            view.Images.First(i => i.PrimarySopUID == _processedSopUID).ImageStatus = status.ToString();
            _studyService.UpdateSeries(view);
        }
    }
}

namespace BELROREL.DIOS.Api.Infrastructure
{
    public static class StreamHelper
    {
        /// <summary>
        /// Writes the whole stream to the file, making its folder when missing.
        /// </summary>
        public static void SaveToFile(Stream stream, string filePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (var file = File.Create(filePath))
            {
                stream.CopyTo(file);
            }
        }
    }
}

namespace BELROREL.DIOS.Api.Infrastructure.Utils
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the asynchronous call on a pool thread and blocks until its result is there.
        /// </summary>
        public static T InvokeAndWait<T>(Func<Task<T>> asyncFunc)
        {
            return Task.Run(asyncFunc).GetAwaiter().GetResult();
        }
    }
}

namespace BELROREL.DIOS.Api.Modality
{
    public enum ModalityType
    {
        XA
    }
}

namespace BELROREL.DIOS.Api.Modality.Acquisition
{
    /// <summary>
    /// The acquisition controllers: closing one is logged.
    /// </summary>
    public class AcquisitionService
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AcquisitionService));

        public void CloseCalibrationController(string acquisitionAppType) { _logger.Info("CloseCalibrationController(acquisitionAppType): " + acquisitionAppType); }

        public void CloseExamController(string acquisitionAppType) { _logger.Info("CloseExamController(acquisitionAppType): " + acquisitionAppType); }
    }
}

namespace BELROREL.DIOS.Api.Modality.DICOM
{
    using BELROREL.DIOS.Modality.StudyService.Model.DICOM;

    /// <summary>
    /// Sending to the archive nodes: each send is logged.
    /// </summary>
    public class DICOMIOService
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DICOMIOService));

        public virtual void ArchiveImage(string primarySopUID, List<ArchiveNode> archiveNodes, bool isForceToSend)
        {
            _logger.Info("ArchiveImage(primarySopUID, archiveNodes, isForceToSend): " + primarySopUID + ", " + archiveNodes.Count + " nodes, " + isForceToSend);
        }
    }
}
