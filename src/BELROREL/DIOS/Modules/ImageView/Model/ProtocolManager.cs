/*
 * Gives the image view a synchronous front over the protocol services: patient types, patient type
 * configs, procedures, procedure views and body parts. Calls to asynchronous services run through
 * AsyncHelper.InvokeAndWait, so each such method blocks its caller until the result arrives; the
 * others call synchronous service methods directly. The filtered lookups build equality criteria
 * in code and turn an empty or unusable result into null rather than throwing.
 */
using BELROREL.DIOS.Api.Infrastructure.Utils;
using BELROREL.DIOS.Api.Modality.Protocol;
using BELROREL.DIOS.Modality.ProtocolService.Model.Resources;
using BELROREL.DIOS.Modality.ProtocolService.Model.Xray.Resources;
using System.Collections.Generic;
using BELROREL.DIOS.Infrastructure.Model.Communication;

namespace BELROREL.DIOS.Modules.ImageView.Model
{
    public class ProtocolManager
    {
        /// <summary>
        /// Services are set once by the constructor, and each method uses one of them.
        /// </summary>
        private BodyPartService _bodyPartService = null;

        private PatientTypeService _patientTypeService = null;
        private PatientTypeConfigService _patientTypeConfigService = null;
        private ProcedureService _procedureService = null;
        private ProcedureViewService _procedureViewService = null;

        public ProtocolManager(BodyPartService bodyPartService, PatientTypeService patientTypeService, PatientTypeConfigService patientTypeConfigService,
                            ProcedureService procedureService, ProcedureViewService procedureViewService)
        {
            _bodyPartService = bodyPartService;

            _patientTypeService = patientTypeService;
            _patientTypeConfigService = patientTypeConfigService;
            _procedureService = procedureService;
            _procedureViewService = procedureViewService;
        }

        #region 病人类型服务

        /// <summary>
        /// 获取病人类型
        /// </summary>
        /// <returns></returns>
        public List<PatientType> GetPatientTypes()
        {
            // Blocks until the async call finishes. Null is passed as the service's argument, and
            // the list is returned as is.
            List<PatientType> patientTypes = AsyncHelper.InvokeAndWait(
                async () => await _patientTypeService.GetPatientTypesAsync(null));
            return patientTypes;
        }
        #endregion

        /// <summary>
        /// 获取指定病人类型的所有检测
        /// </summary>
        /// <param name="patientTypeID"></param>
        /// <returns></returns>
        public PatientTypeConfig GetPatientTypeConfig(string patientTypeID)
        {
            // Returns the configuration for one patient type straight from the config service.
            return _patientTypeConfigService.GetPatientTypeConfig(patientTypeID);
        }

        /// <summary>
        /// 获取检测项目名
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public List<Procedure> GetProcedures(Criteria criteria)
        {
            // Passes the caller's criteria through unchanged.
            return _procedureService.GetProcedures(criteria);
        }

        #region 解剖部位服务
        /// <summary>
        /// 根据检测代码获取相关检测部位信息
        /// </summary>
        /// <param name="procedureCode"></param>
        /// <param name="userGroupId"></param>
        /// <param name="procedureCategory"></param>
        /// <returns></returns>
        public Procedure GetProcedure(string procedureCode, string userGroupId, string procedureCategory)
        {
            // Blocks on the async query; the criteria are built inside the delegate.
            List<Procedure> procedures = AsyncHelper.InvokeAndWait(
               async () =>
               {
                   Criteria criteria = new Criteria()
                   {
                       QueryCriterias = new List<QueryCriteria>
                    {
                        new QueryCriteria()
                        {
                            Field = "UserGroupID",
                            QueryOperator = QueryOperator.EqualTo,
                            FieldValue = userGroupId
                        },
                        new QueryCriteria()
                        {
                            Field = "ProcedureCode",
                            QueryOperator = QueryOperator.EqualTo,
                            FieldValue = procedureCode
                        }
                    }
                   };
                   // The category filter is added only for a non-empty category, so a null or
                   // empty category leaves it out.
                   if (!string.IsNullOrEmpty(procedureCategory))
                       criteria.QueryCriterias.Add(new QueryCriteria()
                       {
                           Field = "ProcedureCategory",
                           QueryOperator = QueryOperator.EqualTo,
                           FieldValue = procedureCategory
                       });
                   return await _procedureService.GetProceduresAsync(criteria);
               });
            // Returns a procedure only when exactly one record matches. Zero matches and several
            // matches both give null; for example, two matching records return null.
            if (procedures != null)
            {
                if (procedures.Count == 1)
                {
                    return procedures[0];
                }
            }
            return null;
        }
        #endregion


        #region 检测体位图标服务

        /// <summary>
        /// 检测体位图标服务（根据检测项目和检测体位获取相关联的体位图标）
        /// </summary>
        /// <param name="viewID"></param>
        /// <param name="userGroupID">使用的租户标识</param>
        /// <returns></returns>
        public ProcedureView GetProcedureView(string viewID, string userGroupID)
        {
            // Queries related views through the procedure service, filtered by user group and view
            // ID.
            List<ProcedureView> procedureViews = AsyncHelper.InvokeAndWait(
               async () =>
               {
                   Criteria criteria = new Criteria()
                   {
                       QueryCriterias = new List<QueryCriteria>
                    {
                        new QueryCriteria()
                        {
                            Field = "UserGroupID",
                            QueryOperator = QueryOperator.EqualTo,
                            FieldValue = userGroupID
                        },
                        new QueryCriteria()
                        {
                            Field = "ViewID",
                            QueryOperator = QueryOperator.EqualTo,
                            FieldValue = viewID
                        }
                    }
                   };

                   return await _procedureService.GetProcedureRelatedViewsAsync(criteria);

               });
            // Unlike GetProcedure, any number of matches is accepted, and the first one returned
            // is used.
            if (procedureViews != null)
            {
                if (procedureViews.Count > 0)
                {
                    return procedureViews[0];
                }
            }
            return null;
        }

        /// <summary>
        /// 检测体位图标服务（根据检测体位ID）
        /// </summary>
        /// <param name="procedureViewId"></param>
        /// <returns></returns>
        public ProcedureView GetProcedureView(string procedureViewId)
        {
            // Direct synchronous lookup by ID through the procedure view service.
            return _procedureViewService.GetProcedureViewById(procedureViewId);
        }
        #endregion


        #region 国际化服务

        /// <summary>
        /// 根据解剖部位ID获取解剖部位资源
        /// </summary>
        /// <param name="bodyPartId"></param>
        /// <returns></returns>
        public BodyPart GetBodyPart(string bodyPartId)
        {
            // Direct synchronous lookup of the body part by its ID.
            return _bodyPartService.GetBodyPartById(bodyPartId);
        }
        #endregion
    }
}
