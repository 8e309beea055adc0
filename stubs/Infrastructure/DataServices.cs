// Stand-ins for the maker's data services (study, protocol, image file, PPACS and DICOM node
// services, and the study manager of BELROREL.RAD.ServiceProxy): a small JSON file store in a
// folder given to the constructor, queried by Criteria with field-equality filtering; updates are
// written back to the file.
using BELROREL.DIOS.Infrastructure.Model.Communication;
using BELROREL.DIOS.Modality.ProtocolService.Model.Resources;
using BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol;
using BELROREL.DIOS.Modality.ProtocolService.Model.Xray.Resources;
using BELROREL.DIOS.Modality.StudyService.Model.DICOM;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BELROREL.DIOS.Infrastructure.Model.Communication
{
    /// <summary>
    /// One JSON file holding an array of records.
    /// </summary>
    internal class JsonStore
    {
        private readonly string _file;

        public JsonStore(string folder, string name)
        {
            _file = Path.Combine(folder, name + ".json");
        }

        public List<JObject> ReadAll()
        {
            if (!File.Exists(_file))
                return new List<JObject>();
            return JArray.Parse(File.ReadAllText(_file)).Cast<JObject>().ToList();
        }

        public void WriteAll(List<JObject> records)
        {
            File.WriteAllText(_file, new JArray(records).ToString(Formatting.Indented));
        }

        public List<T> Query<T>(Criteria criteria)
        {
            return ReadAll().Where(r => criteria == null || criteria.Matches(r)).Select(r => r.ToObject<T>()).ToList();
        }

        public T Find<T>(string field, string value)
        {
            var criteria = new Criteria { QueryCriterias = new List<QueryCriteria> { new QueryCriteria { Field = field, FieldValue = value } } };
            return Query<T>(criteria).FirstOrDefault();
        }
    }
}

namespace BELROREL.DIOS.Api.Modality.Study
{
    public class StudyService
    {
        private static readonly JsonMergeSettings ReplaceArrays = new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace };
        private readonly JsonStore _works;

        public StudyService(string folder)
        {
            _works = new JsonStore(folder, "Works");
        }

        public List<Work> GetWorks(Criteria criteria)
        {
            return _works.Query<Work>(criteria);
        }

        public List<Image> GetImages(Criteria criteria)
        {
            var images = _works.ReadAll()
                .SelectMany(w => w["Views"] == null ? Enumerable.Empty<JToken>() : w["Views"])
                .SelectMany(v => v["Images"] == null ? Enumerable.Empty<JToken>() : v["Images"])
                .Cast<JObject>();
            return images.Where(i => criteria == null || criteria.Matches(i)).Select(i => i.ToObject<Image>()).ToList();
        }

        public void UpdateWork(Work work)
        {
            var records = _works.ReadAll();
            int index = records.FindIndex(r => (string)r["StudyID"] == work.StudyID);
            if (index < 0)
                return;
            records[index].Merge(JObject.FromObject(work), ReplaceArrays);
            _works.WriteAll(records);
        }

        public void UpdateSeries(View view)
        {
            var records = _works.ReadAll();
            foreach (var work in records)
            {
                var views = work["Views"] as JArray;
                if (views == null)
                    continue;
                for (int i = 0; i < views.Count; i++)
                {
                    if ((string)views[i]["SeriesInstanceUID"] == view.SeriesInstanceUID)
                    {
                        ((JObject)views[i]).Merge(JObject.FromObject(view), ReplaceArrays);
                        _works.WriteAll(records);
                        return;
                    }
                }
            }
        }
    }

    public class ImageFileService
    {
        private readonly string _folder;

        public ImageFileService(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The icon bytes kept as Icons\&lt;primarySopUID&gt;.jpg, or null when there are none.
        /// </summary>
        public byte[] GetDCMIconStream(string primarySopUID)
        {
            string file = Path.Combine(_folder, "Icons", primarySopUID + ".jpg");
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }
}

namespace BELROREL.RAD.ServiceProxy
{
    using BELROREL.DIOS.Api.Modality.Study;

    public class StudyManager
    {
        private readonly StudyService _studyService;

        public StudyManager(StudyService studyService)
        {
            _studyService = studyService;
        }

        public List<Work> LoadWork(List<string> studyIDs)
        {
            var works = new List<Work>();
            foreach (var studyID in studyIDs ?? new List<string>())
            {
                var work = GetWork(studyID);
                if (work != null)
                    works.Add(work);
            }
            return works;
        }

        public Work GetWork(string studyID)
        {
            var criteria = new Criteria { QueryCriterias = new List<QueryCriteria> { new QueryCriteria { Field = "StudyID", FieldValue = studyID } } };
            return _studyService.GetWorks(criteria).FirstOrDefault();
        }

        public View GetView(string seriesInstanceUID)
        {
            return _studyService.GetWorks(null)
                .SelectMany(w => w.Views ?? new List<View>())
                .FirstOrDefault(v => v.SeriesInstanceUID == seriesInstanceUID);
        }
    }
}

namespace BELROREL.DIOS.Api.Modality.DICOM
{
    public class PPACSService
    {
        private readonly string _imageFolder;

        /// <param name="imageFolder">the PPACS image folder, from the host's settings</param>
        public PPACSService(string imageFolder)
        {
            _imageFolder = imageFolder;
        }

        public PPACSInfo GetPPacsInfo()
        {
            return new PPACSInfo { ImageFolder = _imageFolder };
        }
    }

    public class DICOMNodeService
    {
        private readonly JsonStore _nodes;

        public DICOMNodeService(string folder)
        {
            _nodes = new JsonStore(folder, "ArchiveNodes");
        }

        public List<ArchiveNode> GetArchiveNodes()
        {
            return _nodes.Query<ArchiveNode>(null);
        }
    }
}

namespace BELROREL.DIOS.Api.Modality.Protocol
{
    public class BodyPartService
    {
        private readonly JsonStore _bodyParts;

        public BodyPartService(string folder)
        {
            _bodyParts = new JsonStore(folder, "BodyParts");
        }

        public BodyPart GetBodyPartById(string bodyPartId)
        {
            return _bodyParts.Find<BodyPart>("BodyPartID", bodyPartId);
        }
    }

    public class PatientTypeService
    {
        private readonly JsonStore _patientTypes;

        public PatientTypeService(string folder)
        {
            _patientTypes = new JsonStore(folder, "PatientTypes");
        }

        public Task<List<PatientType>> GetPatientTypesAsync(Criteria criteria)
        {
            return Task.FromResult(_patientTypes.Query<PatientType>(criteria));
        }
    }

    public class PatientTypeConfigService
    {
        private readonly JsonStore _configs;

        public PatientTypeConfigService(string folder)
        {
            _configs = new JsonStore(folder, "PatientTypeConfigs");
        }

        public PatientTypeConfig GetPatientTypeConfig(string patientTypeID)
        {
            return _configs.Find<PatientTypeConfig>("PatientTypeID", patientTypeID);
        }
    }

    public class ProcedureService
    {
        private readonly JsonStore _procedures;
        private readonly JsonStore _procedureViews;

        public ProcedureService(string folder)
        {
            _procedures = new JsonStore(folder, "Procedures");
            _procedureViews = new JsonStore(folder, "ProcedureViews");
        }

        public List<Procedure> GetProcedures(Criteria criteria)
        {
            return _procedures.Query<Procedure>(criteria);
        }

        public Task<List<Procedure>> GetProceduresAsync(Criteria criteria)
        {
            return Task.FromResult(GetProcedures(criteria));
        }

        public Task<List<ProcedureView>> GetProcedureRelatedViewsAsync(Criteria criteria)
        {
            return Task.FromResult(_procedureViews.Query<ProcedureView>(criteria));
        }
    }

    public class ProcedureViewService
    {
        private readonly JsonStore _procedureViews;

        public ProcedureViewService(string folder)
        {
            _procedureViews = new JsonStore(folder, "ProcedureViews");
        }

        public ProcedureView GetProcedureViewById(string procedureViewId)
        {
            return _procedureViews.Find<ProcedureView>("ViewID", procedureViewId);
        }
    }

    /// <summary>
    /// Processing templates per procedure view and acquisition mode; each record carries its
    /// ImageFunction.
    /// </summary>
    public class ProcessingTemplateService
    {
        private readonly JsonStore _templates;

        public ProcessingTemplateService(string folder)
        {
            _templates = new JsonStore(folder, "ProcessingTemplates");
        }

        public List<AcqModeProcessingTemplate> GetProcedureViewProcessingTemplates(string procedureViewId, string acquisitionMode)
        {
            return _templates.Query<AcqModeProcessingTemplate>(ForView(procedureViewId, acquisitionMode));
        }

        public T GetAcqModeProcessingConfig<T>(string templateId, string arg)
        {
            var template = _templates.Find<JObject>("Id", templateId);
            return template == null || template["ImageFunction"] == null ? default(T) : template["ImageFunction"].ToObject<T>();
        }

        /// <summary>
        /// The ImageFunction of the view's first template.
        /// </summary>
        public ImageFunction GetDefaultImageFunctionParameter(string procedureViewId, string acquisitionMode)
        {
            var template = _templates.Query<JObject>(ForView(procedureViewId, acquisitionMode)).FirstOrDefault();
            return template == null || template["ImageFunction"] == null ? null : template["ImageFunction"].ToObject<ImageFunction>();
        }

        private static Criteria ForView(string procedureViewId, string acquisitionMode)
        {
            return new Criteria
            {
                QueryCriterias = new List<QueryCriteria>
                {
                    new QueryCriteria { Field = "ProcedureViewId", FieldValue = procedureViewId },
                    new QueryCriteria { Field = "AcquisitionMode", FieldValue = acquisitionMode }
                }
            };
        }
    }

    public class ImageFunctionTemplateService
    {
    }

    public class PViewProcessingConfigService
    {
    }

    public class TechnicalTemplateService
    {
    }
}
