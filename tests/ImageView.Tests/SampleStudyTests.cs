/*
 * Builds an ExamManager through a Unity container from file-backed services over the sample data
 * copied beside the test binaries. It loads study S0001, and for each exposed view whose first
 * image is accepted it adds an acquisition view. It then checks that the image files, icon and
 * processing parameters exist on disk.
 */
using BELROREL.DIOS.Api.Modality.Acquisition;
using BELROREL.DIOS.Api.Modality.DICOM;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.RAD.Infrastructure.Configuration;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ImageView.Tests
{
    /// <summary>
    /// The example host's sample study, copied beside the tests, read as the host joins it.
    /// </summary>
    public class SampleStudyTests
    {
        /// <summary>
        /// The path is rooted at the test binaries, so the run does not depend on the working
        /// directory.
        /// </summary>
        private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Sample", "Data");

        [Fact]
        public void EachAcceptedSampleImageShipsItsFilesIconAndProcessingParameters()
        {
            var container = new UnityContainerExtension();
            container.RegisterInstance(new SystemConfigManager(Data));
            container.RegisterInstance(new LocalizationConfigManager(Data));
            container.RegisterInstance(new StudyService(Data));
            container.RegisterInstance(new ImageFileService(Data));
            container.RegisterInstance(new DICOMNodeService(Data));
            container.RegisterInstance(new PPACSService(Path.Combine(Data, "Images") + Path.DirectorySeparatorChar));
            container.RegisterInstance(new AcquisitionService());
            container.RegisterInstance(new DICOMIOService());
            // Resolve builds ExamManager from the instances registered above, so every
            // registration must come first.
            var examManager = container.Resolve<ExamManager>();

            Work work = examManager.GetWork("S0001");
            var accepted = work.Views.Where(v => v.ExposeStatus == "EXPOSED" && v.Images[0].ImageStatus == "ACCEPT").ToList();

            Assert.Equal("NORMAL", work.StudyType);
            // The sample holds two accepted views and one view with no exposure status.
            Assert.Equal(2, accepted.Count);
            Assert.Single(work.Views, v => v.ExposeStatus == null);
            foreach (View view in accepted)
            {
                // AcquiredImageFile is the .ecm path, and the .dcm and .json files are looked for
                // beside it under the same name.
                string ecmFile = examManager.AddAcquisitionView("DX_Exam", work, view).AcquiredImageFile;
                Assert.True(File.Exists(ecmFile));
                Assert.True(File.Exists(ecmFile.Replace(".ecm", ".dcm")));
                Assert.NotNull(examManager.GetDCMImageIconStream(view.Images[0].PrimarySopUID));
                Assert.Null(view.Images[0].SendStatus);
                // The engine's shape, which the viewer hands to the process panel: five numbered slots.
                JToken sample = JObject.Parse(File.ReadAllText(Path.ChangeExtension(ecmFile, ".json")))["RSymphony_InPin_2"]["Sample"];
                // The slot keys are the strings "0" to "4", hence the ToString.
                Assert.All(Enumerable.Range(0, 5), i => Assert.NotNull(sample[i.ToString()]));
            }
        }
    }
}
