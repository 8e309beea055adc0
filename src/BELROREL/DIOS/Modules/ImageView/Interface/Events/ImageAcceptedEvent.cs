using Prism.Events;
using System;

namespace BELROREL.DIOS.Modules.ImageView.Interface.Events
{
    /// <summary>
    /// Published when an image is accepted; the workflow selects Sender in the list and goes back
    /// to the "Process" screen.
    /// </summary>
    public class ImageAcceptedEvent : PubSubEvent<ImageAcceptedEventArgs>
    {
    }

    public class ImageAcceptedEventArgs : EventArgs
    {
        public ImageAcceptedEventArgs(object sender, object parameter)
        {
            Sender = sender;
            Parameter = parameter;
        }

        public object Sender { get; private set; }

        public object Parameter { get; private set; }
    }
}
