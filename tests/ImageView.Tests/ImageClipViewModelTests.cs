using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.ImageClip;
using Prism.Events;
using System.Collections.Generic;
using Xunit;

namespace ImageView.Tests
{
    public class ImageClipViewModelTests
    {
        /// <summary>
        /// The crop panel's Back needs no viewer, so no image control manager (it holds WPF viewers)
        /// is given: the main control panel acts on what it publishes.
        /// </summary>
        [Fact]
        public void BackTellsTheMainControlPanelToLeaveTheCropPanel()
        {
            var eventAggregator = new EventAggregator();
            var published = new List<CommandInfoEventArgs>();
            eventAggregator.GetEvent<CommandInfoEvent>().Subscribe(published.Add, ThreadOption.PublisherThread, true);
            var viewModel = new ImageClipViewModel(eventAggregator, null);

            viewModel.GoBackCommand.Execute(null);

            // MainControlPanelViewModel leaves the crop panel on this name.
            Assert.Equal("ImageClipBack", Assert.Single(published).OperateName);
        }
    }
}
