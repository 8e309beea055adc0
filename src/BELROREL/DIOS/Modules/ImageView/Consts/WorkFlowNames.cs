namespace BELROREL.DIOS.Modules.ImageView.Consts
{
    /// <summary>
    /// 业务流程名称定义
    /// </summary>
    public class WorkFlowNames
    {        /// <summary>
             /// 工作列表
             /// </summary>
        internal const string Worklist = "Worklist";

        /// <summary>
        /// 患者登记
        /// </summary>
        internal const string Registration = "Registration";

        /// <summary>
        /// 检查执行
        /// </summary>
        internal const string Exam = "Exam";

        /// <summary>
        /// 影像校准
        /// </summary>
        internal const string Calibration = "Calibration";

        /// <summary>
        /// 图像处理
        /// </summary>
        internal const string Process = "Process";

        /// <summary>
        /// 图像拼接
        /// </summary>
        internal const string Stitch = "Stitch";


        /// <summary>
        /// 影像调阅
        /// </summary>
        internal const string View = "View";

        /// <summary>
        /// ImageView (旧图像处理模块)
        /// </summary>
        internal const string ImageView = "ImageView";

        /// <summary>
        /// 打印
        /// </summary>
        internal const string Print = "Print";
    }
}
