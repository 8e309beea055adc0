// Stand-ins for the maker's device, acquisition, image processing and DICOM I/O APIs
// (BELROREL.DIOS.Api.*). The devices and servers behind them are not rebuilt: each call is logged
// and the little state a later call reads is kept. StreamHelper and AsyncHelper are plain code.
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
    /// The X-ray subsystem; here it stays in post-processing.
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
    /// <summary>
    /// The image processing server: each request is logged.
    /// </summary>
    public class ProcessService2
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProcessService2));

        public void AcceptImage() { _logger.Info("AcceptImage()"); }

        public void RejectImage(string reason) { _logger.Info("RejectImage(reason): " + reason); }

        public void ReprocessImage(string primarySopUID) { _logger.Info("ReprocessImage(primarySopUID): " + primarySopUID); }

        public void SaveAsImage() { _logger.Info("SaveAsImage()"); }

        public void SaveImage() { _logger.Info("SaveImage()"); }

        public Task StartTOMOReconstructionAsync(string primarySopUID)
        {
            _logger.Info("StartTOMOReconstructionAsync(primarySopUID): " + primarySopUID);
            return Task.FromResult(0);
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
