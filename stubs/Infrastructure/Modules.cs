// Stand-ins for the interfaces of the console's other modules (BELROREL.RAD.Modules.*: Acquisition,
// Common, Export, Print, Stitch, Worklist): the workflow arguments, events and models the image
// view hands to them.
using BELROREL.RAD.Infrastructure.Model;
using BELROREL.RAD.Infrastructure.WorkFlow;
using Prism.Events;
using System;
using System.Collections.Generic;

namespace BELROREL.RAD.Modules.Acquisition.Interface.Interface
{
    public class ExamArgs : WorkFlowArgs
    {
        public ExamArgs(List<string> studyIDs)
        {
            StudyIDs = studyIDs;
        }

        public List<string> StudyIDs { get; set; }
    }
}

namespace BELROREL.RAD.Modules.Common.LifeEvent
{
    public class CompositeEventArgs<T> : EventArgs
    {
        public CompositeEventArgs(T args)
        {
            Args = args;
        }

        public T Args { get; private set; }
    }

    public enum ImageEventName
    {
        Archive,
        DatasetExported
    }

    public class ImageEventArgs : EventArgs
    {
        public ImageEventArgs(ImageEventName eventName)
        {
            EventName = eventName;
        }

        public ImageEventName EventName { get; private set; }
        public Dictionary<string, string> EventData { get; set; }
    }

    public class ImageEvent : PubSubEvent<CompositeEventArgs<ImageEventArgs>>
    {
    }

    public enum StudyEventName
    {
        SuspendImageView,
        FinishImageView
    }

    public class StudyEventArgs : EventArgs
    {
        public StudyEventArgs(StudyEventName eventName)
        {
            EventName = eventName;
        }

        public StudyEventName EventName { get; private set; }
        public Dictionary<string, string> EventData { get; set; }
    }

    public class StudyEvent : PubSubEvent<CompositeEventArgs<StudyEventArgs>>
    {
    }
}

namespace BELROREL.RAD.Modules.Common.Model
{
    public class RejectReason
    {
        public int ReasonID { get; set; }
        public string ReasonText { get; set; }
    }
}

namespace BELROREL.RAD.Modules.Export.Interface.Event
{
    public class ShowExporterEvent : PubSubEvent<ShowExporterEventArgs>
    {
    }

    public class ShowExporterEventArgs : EventArgs
    {
        public ShowExporterEventArgs(List<string> dicomFiles, List<string> exportFiles)
        {
            DicomFiles = dicomFiles;
            ExportFiles = exportFiles;
        }

        public List<string> DicomFiles { get; private set; }
        public List<string> ExportFiles { get; private set; }
    }
}

namespace BELROREL.RAD.Modules.Print.Interface
{
    public class PrintArgs : WorkFlowArgs
    {
        public List<string> StudyIDs { get; set; }
        public List<WorkImage> WorkImageEntities { get; set; }
    }
}

namespace BELROREL.RAD.Modules.Stitch.Interface
{
    public class StitchArgs : WorkFlowArgs
    {
        public List<string> ImagePathList { get; set; }
        public bool IsDualStitch { get; set; }
        public bool ManualStitch { get; set; }
        public string ProtocolName { get; set; }
        public string StudyID { get; set; }
        public string StudyInstanceUID { get; set; }
    }
}

namespace BELROREL.RAD.Modules.Stitch.Interface.ViewModel
{
    public class StitchCompletedEvent : PubSubEvent<StitchCompletedEventArgs>
    {
    }

    public class StitchCompletedEventArgs : EventArgs
    {
    }
}

namespace BELROREL.RAD.Modules.Worklist.Interface
{
    public class ClearDateEvent : PubSubEvent<EventArgs>
    {
    }

    public class SearchWorkListEvent : PubSubEvent<EventArgs>
    {
    }

    public class WorklistArgs : WorkFlowArgs
    {
    }
}

namespace BELROREL.RAD.Modules.Worklist.Interface.Event
{
    public class ArchiveImagesEvent : PubSubEvent<EventArgs>
    {
    }
}

namespace BELROREL.RAD.Modules.Worklist.Interface.ViewModel
{
    public interface ISendViewModel
    {
        List<WorkImage> WorkImages { set; }
    }
}
