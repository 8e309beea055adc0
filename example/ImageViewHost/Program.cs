using BELROREL.DIOS.Api.DeviceManagement;
using BELROREL.DIOS.Api.ImageProcessing;
using BELROREL.DIOS.Api.Modality.Acquisition;
using BELROREL.DIOS.Api.Modality.DICOM;
using BELROREL.DIOS.Api.Modality.Protocol;
using BELROREL.DIOS.Api.Modality.Study;
using BELROREL.DIOS.Modules.ImageView;
using BELROREL.DIOS.Modules.ImageView.Interface.Model;
using BELROREL.RAD.Infrastructure;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.WorkFlow;
using BELROREL.RAD.Modules.Acquisition.Interface.Interface;
using BELROREL.RAD.Modules.Common.LifeEvent;
using BELROREL.RAD.Modules.Print.Interface;
using BELROREL.RAD.Modules.Stitch.Interface;
using BELROREL.RAD.Modules.Worklist.Interface;
using BELROREL.RAD.Modules.Worklist.Interface.ViewModel;
using BELROREL.RAD.ServiceProxy;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ImageViewHost
{
    /// <summary>
    /// The console shell's part: logging, the container and the host's services, the shell's two
    /// regions and its way to the other steps, the module's start, then the "Process" step for the
    /// study named on the command line (the sample study by default).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            var app = new Application();
            // The aggregator captures the UI thread's context for ThreadOption.UIThread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

            var container = new UnityContainerExtension();
            RegisterHostServices(container);
            var workFlowManager = container.Resolve<WorkFlowManager>();
            string studyID = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SampleStudyID"];
            var studyIDs = new List<string> { studyID };

            var shell = new Window { Title = "Image view", Width = 1280, Height = 800 };
            var shellPanel = new DockPanel();
            // The shell's navigation: each step is entered through WorkFlowManager.Goto with the
            // args it takes.
            var navigation = new StackPanel { Orientation = Orientation.Horizontal };
            var steps = new Dictionary<string, Func<WorkFlowArgs>>
            {
                { "Exam", () => new ExamArgs(studyIDs) },
                { "Print", () => new PrintArgs() },
                { "Worklist", () => new WorklistArgs() },
                { "Stitch", () => new StitchArgs() }
            };
            foreach (var step in steps)
            {
                var button = new Button { Content = step.Key, Padding = new Thickness(12, 4, 12, 4) };
                button.Click += (sender, e) => workFlowManager.Goto(step.Key, step.Value(), false);
                navigation.Children.Add(button);
            }
            DockPanel.SetDock(navigation, Dock.Top);
            shellPanel.Children.Add(navigation);
            var shellGrid = new Grid();
            var mainContent = new ContentControl();
            RegionManager.SetRegionName(mainContent, "ShellView_MainContentRegion");
            var dialog = new ContentControl();
            RegionManager.SetRegionName(dialog, "DialogRegion");
            shellGrid.Children.Add(mainContent);
            shellGrid.Children.Add(dialog);
            shellPanel.Children.Add(shellGrid);
            shell.Content = shellPanel;
            shell.Show();

            var module = new Module();
            module.RegisterTypes(container);
            module.OnInitialized(container);

            // The acquisition step's part: a study with an exposed image that has no status yet
            // enters "Process" for that image; any other study is entered for review.
            var exposedImage = container.Resolve<StudyManager>().GetWork(studyID).Views
                .Where(v => v.ExposeStatus == "EXPOSED")
                .SelectMany(v => v.Images)
                .FirstOrDefault(i => i.ImageStatus == null);
            workFlowManager.Invoke("Process", new ImageViewArgs { StudyIDs = studyIDs, PrimarySopUID = exposedImage?.PrimarySopUID });
            if (exposedImage != null)
            {
                // The servers' part once the window has rendered (the module's Load runs when its
                // view loads): the acquired image arrives, then the processing server processes
                // it, shows it and announces it.
                shell.ContentRendered += (sender, e) =>
                {
                    container.Resolve<IEventAggregator>().GetEvent<AppMessageEvent>().Publish(
                        new AppMessageEventArgs { Topic = "ImageAcquistion", MessageId = "ECMImageArrived", Timestamp = DateTime.Now });
                    container.Resolve<ProcessService2>().ReprocessImage(exposedImage.PrimarySopUID);
                };
            }

            app.Run(shell);
        }

        private static void RegisterHostServices(UnityContainerExtension container)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.Combine(baseDirectory, ConfigurationManager.AppSettings["DataFolder"]);
            var eventAggregator = new EventAggregator();
            var studyService = new StudyService(data);

            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance(eventAggregator.GetEvent<ImageEvent>());
            container.RegisterInstance(eventAggregator.GetEvent<StudyEvent>());
            container.RegisterInstance<IRegionManager>(new RegionManager(container));
            container.RegisterInstance(new WorkFlowManager());
            container.RegisterInstance(new LocalizationConfigManager());
            container.RegisterInstance(new ViewConfigManager());
            container.RegisterInstance(new SystemConfigManager());
            container.RegisterInstance(new ScreenConfigManager());
            container.RegisterInstance(new PrivilegeManager());
            container.RegisterInstance(new DeviceManager());
            container.RegisterInstance(new AcquisitionService());
            container.RegisterInstance(new DICOMIOService());
            container.RegisterInstance(studyService);
            container.RegisterInstance(new StudyManager(studyService));
            container.RegisterInstance(new ImageFileService(data));
            container.RegisterInstance(new PPACSService(Path.Combine(baseDirectory, ConfigurationManager.AppSettings["ImageFolder"])));
            container.RegisterInstance(new DICOMNodeService(data));
            container.RegisterInstance(new BodyPartService(data));
            container.RegisterInstance(new PatientTypeService(data));
            container.RegisterInstance(new PatientTypeConfigService(data));
            container.RegisterInstance(new ProcedureService(data));
            container.RegisterInstance(new ProcedureViewService(data));
            container.RegisterInstance(new ProcessingTemplateService(data));
            container.RegisterInstance<ISendViewModel>(new SendViewModel());
        }

        /// <summary>
        /// The worklist module's send dialog, which receives the images to send.
        /// </summary>
        private class SendViewModel : ISendViewModel
        {
            public List<WorkImage> WorkImages { get; set; }
        }
    }
}
