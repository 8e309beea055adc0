/*
 * Plugs the image view into a Prism application. RegisterTypes puts the workflow, its services and
 * its view models into the container, most of them as singletons, so every consumer resolves the
 * same instance. OnInitialized then registers the workflow, initializes the image control manager,
 * attaches seven views to their named regions and shows the configured main view. Prism calls
 * RegisterTypes before OnInitialized, so all of these resolves succeed.
 */
using BELROREL.DIOS.App.Infrastructure.New.PrismExtension;
using BELROREL.DIOS.Modules.ImageView.AddAnnotation;
using BELROREL.DIOS.Modules.ImageView.ImageClip;
using BELROREL.DIOS.Modules.ImageView.ImageList;
using BELROREL.DIOS.Modules.ImageView.ImageProcess;
using BELROREL.DIOS.Modules.ImageView.MainView;
using BELROREL.DIOS.Modules.ImageView.Measurements;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.IDX.Controlers.Marks.Config;
using LANVETOR.DIOS.Modules.ImageView;
using LANVETOR.DIOS.Modules.ImageView.ControlPanel;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;

namespace BELROREL.DIOS.Modules.ImageView
{
    public class Module : IModule
    {
        /// <summary>
        /// initial
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var workflowManager = containerProvider.Resolve<BELROREL.RAD.Infrastructure.WorkFlow.WorkFlowManager>();
            // This resolves the singleton, so the workflow registered here is the same instance
            // whose constructor subscribed to the events. Initialize must run first so the
            // workflow has its name when registered.
            var wf = containerProvider.Resolve<ImageViewWorkFlow>();
            wf.Initialize();
            workflowManager.RegisterWorkFlow(wf);

            var imageControlManager = containerProvider.Resolve<ImageControlManager>();
            imageControlManager.Initialize();


            var regionManager = containerProvider.Resolve<IRegionManager>();
            // RegisterViewWithRegion creates each view when its region appears, so these views
            // need no explicit navigation.
            regionManager.RegisterViewWithRegion("ImageControl", typeof(ImageControlView));
            regionManager.RegisterViewWithRegion("ImageView_AddAnnotationRegion", typeof(AddAnnotationView));
            regionManager.RegisterViewWithRegion("ImageView_MeasurementsRegion", typeof(MeasurementsView));
            regionManager.RegisterViewWithRegion("ImageView_ProcessMainPanel", typeof(ProcessMainPanelView));
            regionManager.RegisterViewWithRegion("ImageView_ImageProcess", typeof(ImageProcessView));
            regionManager.RegisterViewWithRegion("ImageView_AdvanceProcess", typeof(AdvanceProcessView));
            regionManager.RegisterViewWithRegion("ImageView_ImageClip", typeof(ImageClipView));
            var viewConfigManager = containerProvider.Resolve<BELROREL.RAD.Infrastructure.Configuration.ViewConfigManager>();
            // Uses the same "ImageView"/"ImageMainView" configuration key as
            // ImageViewWorkFlow.Invoke, so startup and later entries show the same main view.
            var uri = new Uri(viewConfigManager["ImageView"]["ImageMainView"], UriKind.RelativeOrAbsolute);
            regionManager.RequestNavigate("ShellView_MainContentRegion", uri);
        }
        /// <summary>
        /// register
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<BELROREL.DIOS.Api.ImageProcessing.ProcessService2, BELROREL.DIOS.Api.ImageProcessing.ProcessService2>();
            containerRegistry.RegisterSingleton<ImageViewWorkFlow>();
            containerRegistry.RegisterSingleton<ImageControlManager>();
            containerRegistry.RegisterSingleton<MainControlPanelViewModel>();
            // ImageControlViewModel and ImageControlView are registered with Register, so each
            // resolve gets a new instance, while the other view models are shared singletons.
            containerRegistry.Register<ImageControlViewModel>();
            containerRegistry.RegisterSingleton<ImageMainViewModel>();
            containerRegistry.RegisterSingleton<ExamManager>();
            containerRegistry.RegisterSingleton<ProtocolManager>();
            containerRegistry.RegisterSingleton<ImageListViewModel>();

            containerRegistry.RegisterNavigateView<LANVETOR.DIOS.Modules.ImageView.MainView.ImageMainView>();
            containerRegistry.RegisterNavigateView<MainControlPanelView>();
            containerRegistry.Register<ImageControlView>();
            containerRegistry.RegisterSingleton<AddAnnotationViewModel>();
            containerRegistry.RegisterNavigateView<ImageListView>();
            containerRegistry.RegisterSingleton<ImageProcessViewModel>();
        }
    }
}
