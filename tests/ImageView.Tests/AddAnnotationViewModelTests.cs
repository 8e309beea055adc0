/*
 * Tests the annotation view model with a real event aggregator and a config manager over a temp
 * folder that starts with one stored comment. Free text is appended to the file and to FreeTexts,
 * blank text is dropped, and each command publishes a MultipurposeEvent tagged for the main
 * control panel.
 */
using BELROREL.DIOS.Modules.ImageView.AddAnnotation;
using BELROREL.DIOS.Modules.ImageView.Interface.ViewModel;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using Prism.Events;
using System;
using System.Collections.Generic;
using Xunit;

namespace ImageView.Tests
{
    public class AddAnnotationViewModelTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly List<MultipurposeEventArgs> _published = new List<MultipurposeEventArgs>();
        private readonly AddAnnotationViewModel _viewModel;

        public AddAnnotationViewModelTests()
        {
            _folder.Write("ImageComments.txt", "Existing\n");
            // PublisherThread keeps delivery synchronous, so _published holds every event in
            // publish order by the time the assertions run.
            _eventAggregator.GetEvent<MultipurposeEvent>().Subscribe(_published.Add, ThreadOption.PublisherThread, true);
            _viewModel = new AddAnnotationViewModel(_eventAggregator, new SystemConfigManager(_folder.Path));
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void NewFreeTextIsStoredAndShownAfterReloadWhileBlankTextIsIgnored()
        {
            _viewModel.AddFreeTextCommand.Execute("Left knee");
            // Whitespace only, so it must leave both the file and FreeTexts unchanged.
            _viewModel.AddFreeTextCommand.Execute("   ");

            // A fresh manager over the same folder reads the file again, which shows the text was
            // written and not only kept in memory.
            Assert.Equal(new[] { "Existing", "Left knee" }, new SystemConfigManager(_folder.Path).GetImageComments());
            Assert.Equal(new[] { "Existing", "Left knee" }, _viewModel.FreeTexts);
        }

        [Fact]
        public void CommandsPublishWhatTheMainControlPanelListensFor()
        {
            // The view reaches the view model through this cast.
            var asView = (object)_viewModel as IAddAnnotationViewModel;
            Assert.NotNull(asView);

            _viewModel.GoBackCommand.Execute(null);
            _viewModel.ClearAnnotationCommand.Execute(null);
            _viewModel.AddMarkCommand.Execute("Fracture");
            asView.Annotation = "Cast";
            asView.TriggerAddAnnotationEvent();

            Assert.All(_published, p => Assert.Equal("AddAnnotationVM-MainControlPanelVM", p.Identification));
            Assert.Equal(new[] { "AnnotationIntoOrBack", "ClearAnnotation", "AddMark", "AddMark" }, _published.ConvertAll(p => p.ParamName));
            // GoBack and Clear carry an empty string. Both AddMark events carry the chosen text,
            // whether it came from the command argument or from the Annotation property.
            Assert.Equal(new object[] { "", "", "Fracture", "Cast" }, _published.ConvertAll(p => p.ParamValue));
        }
    }
}
