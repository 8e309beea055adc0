namespace BELROREL.DIOS.Modules.ImageView.Consts
{
    /// <summary>
    /// Region名称
    /// </summary>
    public class RegionNames
    {
        /// <summary>
        /// 影像处理的主区域Region名称
        /// </summary>
        public const string ImageControl = "ImageControl";

        /// <summary>
        /// 影像处理的左侧功能区域Region名称
        /// </summary>
        public const string ImageControl_MainControlPanel = "ImageControl_MainControlPanel";

        /// <summary>
        /// 影像列表区域Region名称
        /// </summary>
        public const string ImageView_ImageList = "ImageView_ImageList";


        /// <summary>
        /// 图像处理主区域Region名称
        /// </summary>
        public const string ImageView_ProcessMainPanel = "ImageView_ProcessMainPanel";

        /// <summary>
        /// 图像处理左侧区域Region名称
        /// </summary>
        public const string ImageView_ImageProcess = "ImageView_ImageProcess";

        /// <summary>
        /// 骨架分割左侧功能区域Region名称
        /// </summary>
        public const string ImageView_AdvanceProcess = "ImageView_AdvanceProcess";

        /// <summary>
        /// 剪裁区域Region名称
        /// </summary>
        public const string ImageView_ImageClip = "ImageView_ImageClip";
    }
}
