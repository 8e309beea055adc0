using BELROREL.RAD.Infrastructure.WorkFlow;
using System.Collections.Generic;

namespace BELROREL.DIOS.Modules.ImageView.Interface.Model
{
    /// <summary>
    /// Arguments of the "Process" step: the studies to show and, for a reprocess, the image to
    /// open.
    /// </summary>
    public class ImageViewArgs : WorkFlowArgs
    {
        public List<string> StudyIDs { get; set; }

        public string StudyID { get; set; }

        public string SeriesInstanceUID { get; set; }

        public string PrimarySopUID { get; set; }

        public bool IsReprocess { get; set; }

        public bool IsStitchType { get; set; }
    }
}
