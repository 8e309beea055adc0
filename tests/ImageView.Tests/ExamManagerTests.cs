/*
 * Tests ExamManager as the Unity-backed container builds it from file-based services rooted in a
 * temp folder. The folder is seeded with a two-study Works.json and two archive nodes, and a
 * DICOMIOService subclass records archive calls instead of running the base method. The tests
 * cover building an acquisition view from a view's first image, writing a status change back to
 * the study store, archiving each image to both nodes, and finding icon files with a placeholder
 * fallback.
 */
using BELROREL.DIOS.Api.Modality.Acquisition;
using BELROREL.DIOS.Api.Modality.DICOM;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.DIOS.Modality.AcquisitionService.Model;
using BELROREL.DIOS.Modality.StudyService.Model.DICOM;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.RAD.Infrastructure.Configuration;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ImageView.Tests
{
    public class ExamManagerTests : IDisposable
    {
        /// <summary>
        /// S1 has one view with two images of series 1.1.1 on workstation 7. S2 has no views, so a
        /// status update to S1 must leave S2 untouched.
        /// </summary>
        private const string Works = @"[
  { ""StudyID"": ""S1"", ""StudyInstanceUID"": ""1.1"", ""PatientID"": ""P1"", ""PatientType"": ""Adult"", ""StudyStatus"": ""InProgress"",
    ""Views"": [ { ""ViewID"": ""V1"", ""SeriesInstanceUID"": ""1.1.1"", ""ExposeStatus"": ""NOTEXPOSE"",
                   ""AcquisitionContext"": { ""WorkStationID"": 7 },
                   ""Images"": [ { ""PrimarySopUID"": ""1.1.1.1"", ""SeriesInstanceUID"": ""1.1.1"" },
                                 { ""PrimarySopUID"": ""1.1.1.2"", ""SeriesInstanceUID"": ""1.1.1"" } ] } ] },
  { ""StudyID"": ""S2"", ""StudyStatus"": ""InProgress"", ""Views"": [] }
]";

        private readonly TempFolder _folder = new TempFolder();
        private readonly RecordingDICOMIOService _dicomIOService = new RecordingDICOMIOService();
        private readonly ExamManager _examManager;

        public ExamManagerTests()
        {
            _folder.Write("Works.json", Works);
            _folder.Write("ArchiveNodes.json", @"[ { ""AETitle"": ""PACS1"" }, { ""AETitle"": ""PACS2"" } ]");
            // Joined as the host and Module join it: the services registered, ExamManager resolved.
            var container = new UnityContainerExtension();
            container.RegisterInstance(new SystemConfigManager(_folder.Path));
            container.RegisterInstance(new LocalizationConfigManager(_folder.Path));
            container.RegisterInstance(new StudyService(_folder.Path));
            container.RegisterInstance(new ImageFileService(_folder.Path));
            container.RegisterInstance(new DICOMNodeService(_folder.Path));
            container.RegisterInstance(new PPACSService(Path.Combine(_folder.Path, "Images")));
            container.RegisterInstance(new AcquisitionService());
            // Registered under the base type, so ExamManager gets the recorder wherever it asks
            // for a DICOMIOService.
            container.RegisterInstance<DICOMIOService>(_dicomIOService);
            // Singleton, so every Resolve of ExamManager returns the same manager.
            container.RegisterSingleton<ExamManager>();
            _examManager = container.Resolve<ExamManager>();
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void AcquisitionViewIsBuiltFromTheFirstImageAndReusedForItsSeries()
        {
            Work work = _examManager.GetWork("S1");
            View view = work.Views[0];

            AcquisitionView acquisitionView = _examManager.AddAcquisitionView("DX_Exam", work, view);

            // Built from the view's first image: its SOP UID, the file under Images named after
            // that UID with .ecm, and the view's workstation ID 7.
            Assert.Equal("1.1.1.1", acquisitionView.PrimarySopUID);
            Assert.Equal(Path.Combine(_folder.Path, "Images", "1.1.1.1.ecm"), acquisitionView.AcquiredImageFile);
            Assert.Equal(7, acquisitionView.WorkStationID);
            Assert.False(acquisitionView.IsAcquired);
            // Looked up by series UID: 1.1.1 is the series of the added view, while 9.9.9 matches
            // nothing and gives null.
            Assert.Same(acquisitionView, _examManager.GetAcquisitionView("1.1.1"));
            Assert.Null(_examManager.GetAcquisitionView("9.9.9"));
        }

        [Fact]
        public void UpdateWorkStatusWritesTheNewStatusBackToTheStudyStore()
        {
            _examManager.UpdateWorkStatus("S1", StudyStatus.Completed);

            var works = new StudyService(_folder.Path).GetWorks(null);
            Assert.Equal("Completed", works.Single(w => w.StudyID == "S1").StudyStatus);
            Assert.Equal("InProgress", works.Single(w => w.StudyID == "S2").StudyStatus);
            // Both images are still there after the rewrite, so the whole study is saved back, not
            // only its status.
            Assert.Equal(2, works.Single(w => w.StudyID == "S1").Views[0].Images.Count);
        }

        [Fact]
        public void ArchiveImageToDefaultNodeSendsEachImageToEveryArchiveNode()
        {
            _examManager.ArchiveImageToDefaultNode(new List<string> { "1.1.1.1", "1.1.1.2" });

            Assert.Equal(new[] { "1.1.1.1", "1.1.1.2" }, _dicomIOService.Sent.Select(s => s.Item1));
            // ArchiveNodes.json lists two nodes, so each call carries both of them, and no call
            // forces sending.
            Assert.All(_dicomIOService.Sent, s => Assert.Equal(2, s.Item2));
            Assert.All(_dicomIOService.Sent, s => Assert.False(s.Item3));
        }

        [Fact]
        public void IconPathHoldsTheIconBytesOrFallsBackToThePlaceholder()
        {
            byte[] icon = { 0xFF, 0xD8, 0xFF, 0xD9 };
            File.WriteAllBytes(_folder.Write(Path.Combine("Icons", "1.1.1.1.jpg"), ""), icon);

            string iconPath = _examManager.GetDCMImageIconPath("1.1.1.1");
            string placeholderPath = _examManager.GetDCMImageIconPath("1.1.1.2");

            try
            {
                Assert.Equal(icon, File.ReadAllBytes(iconPath));
                Assert.StartsWith(AppDomain.CurrentDomain.BaseDirectory + @"Themes\", placeholderPath);
                Assert.EndsWith(@"\Image\Common\NoImage.jpg", placeholderPath);
            }
            finally
            {
                File.Delete(iconPath);
            }
        }

        /// <summary>
        /// Overrides ArchiveImage to record each call's SOP UID, node count and force flag, so the
        /// test sees what ExamManager asked to send.
        /// </summary>
        private class RecordingDICOMIOService : DICOMIOService
        {
            public List<Tuple<string, int, bool>> Sent { get; } = new List<Tuple<string, int, bool>>();

            public override void ArchiveImage(string primarySopUID, List<ArchiveNode> archiveNodes, bool isForceToSend)
            {
                Sent.Add(Tuple.Create(primarySopUID, archiveNodes.Count, isForceToSend));
            }
        }
    }
}
