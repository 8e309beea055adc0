// Stand-ins for the data models of the maker's study, protocol and acquisition services
// (BELROREL.DIOS.Infrastructure.Model.Communication, BELROREL.DIOS.Modality.*): plain records with
// the members the module calls, read from and written to the stand-in stores as JSON.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELROREL.DIOS.Infrastructure.Model.Communication
{
    public enum QueryOperator
    {
        Equal,
        EqualTo = Equal
    }

    public class QueryCriteria
    {
        public string Field { get; set; }
        public object FieldValue { get; set; }
        public QueryOperator QueryOperator { get; set; }
    }

    public class Criteria
    {
        public List<QueryCriteria> QueryCriterias { get; set; }

        // A record matches when every criterion's field equals its value; no criteria match all.
        internal bool Matches(JObject record)
        {
            if (QueryCriterias == null)
                return true;
            return QueryCriterias.All(c =>
            {
                JToken token = record[c.Field];
                string value = token == null || token.Type == JTokenType.Null ? null : token.ToString();
                string wanted = c.FieldValue == null ? null : c.FieldValue.ToString();
                return value == wanted;
            });
        }
    }
}

namespace BELROREL.DIOS.Modality.AcquisitionService.Model
{
    public class AcquisitionContext
    {
        public float? AECDensity { get; set; }
        public int AECField { get; set; }
        public int AECFilm { get; set; }
        public string FocalSpot { get; set; }
        public float? KVP { get; set; }
        public float? MA { get; set; }
        public float? MAS { get; set; }
        public float? MS { get; set; }
        public float? PatientThickness { get; set; }
        public int TechMode { get; set; }
        public int WorkStationID { get; set; }
    }

    public class AcquisitionView
    {
        public string AcquiredImageFile { get; set; }
        public string AcquisitionObjectId { get; set; }
        public string AcquisitionObjectType { get; set; }
        public string AppType { get; set; }
        public string Id { get; set; }
        public bool IsAcquired { get; set; }
        public string PrimarySopUID { get; set; }
        public string ProcedureViewId { get; set; }
        public string SeriesInstanceUID { get; set; }
        public string StudyId { get; set; }
        public string StudyInstanceUId { get; set; }
        public int WorkStationID { get; set; }
    }
}

namespace BELROREL.DIOS.Modality.ProtocolService.Model.Resources
{
    public class BodyPart
    {
        public int Order { get; set; }
    }

    public class Procedure
    {
        public string Modality { get; set; }
        public int Order { get; set; }
        public string ProcedureType { get; set; }
    }

    public class ProcedureView
    {
        public string ApplicationID { get; set; }
        public string ViewBigIconName { get; set; }
        public string ViewCoachName { get; set; }
        public string ViewIconName { get; set; }
        public string ViewPosition { get; set; }
    }
}

namespace BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol
{
    public class AcqModeProcessingTemplate
    {
        public string FunctionName { get; set; }
        public string Id { get; set; }
        public string ImageStyle { get; set; }
    }

    public class ImageFunction
    {
        public List<ImageFunctionParameter> Parameters { get; set; }
        public List<WindowLevelGradeParameter> WindowLevelGradeParameters { get; set; }
    }

    public class ImageFunctionParameter
    {
        public float Value { get; set; }
    }

    public class WindowLevelGradeParameter
    {
        public float Max { get; set; }
        public float Min { get; set; }
        public float Step { get; set; }
        public float Value { get; set; }
    }
}

namespace BELROREL.DIOS.Modality.ProtocolService.Model.Xray.Resources
{
    public class PatientType
    {
    }

    public class PatientTypeConfig
    {
    }
}

namespace BELROREL.DIOS.Modality.StudyService.Model.DICOM
{
    public class ArchiveNode
    {
    }

    public class PPACSInfo
    {
        public string ImageFolder { get; set; }
    }
}

namespace BELROREL.DIOS.Modality.StudyService.Model.Study
{
    public enum ExposeStatus
    {
        NOTEXPOSE
    }

    public enum ImageStatus
    {
        INITIAL,
        ACCEPT,
        REJECT
    }

    public enum ImageType
    {
        PresentationImage
    }

    public enum StudyStatus
    {
        InProgress,
        Suspended,
        Completed
    }

    public enum StudyType
    {
        UNFINISHED,
        READYFORROOM
    }

    public class Image
    {
        public string ImageFileName { get; set; }
        public string ImageID { get; set; }
        public string ImageStatus { get; set; }
        public string ImageType { get; set; }
        public string PrimarySopUID { get; set; }
        public string SecondarySopUID { get; set; }
        public string SendStatus { get; set; }
        public string SeriesInstanceUID { get; set; }
        public string StudyID { get; set; }
        public string StudyInstanceUID { get; set; }
    }

    public class View
    {
        public string AcquisitionMode { get; set; }
        public string BodyPart { get; set; }
        public string ExposeStatus { get; set; }
        public List<Image> Images { get; set; }
        public DateTime? PerformedDatetime { get; set; }
        public string ProcedureCode { get; set; }
        public string SeriesInstanceUID { get; set; }
        public string StudyID { get; set; }
        public string ViewDescription { get; set; }
        public string ViewID { get; set; }
        // The acquisition context as the store keeps it, read through GetAcquisitionContext.
        public JObject AcquisitionContext { get; set; }

        public T GetAcquisitionContext<T>()
        {
            return AcquisitionContext == null ? default(T) : AcquisitionContext.ToObject<T>();
        }
    }

    public class Work
    {
        public float? Length { get; set; }
        public string Modality { get; set; }
        public string PatientID { get; set; }
        public string PatientType { get; set; }
        public string RegSource { get; set; }
        public string StudyID { get; set; }
        public string StudyInstanceUID { get; set; }
        public string StudyStatus { get; set; }
        public string StudyType { get; set; }
        public List<View> Views { get; set; }
        public float? Weight { get; set; }
    }
}
