namespace BELROREL.DIOS.Modules.ImageView.Model
{
    /// <summary>
    /// 影像视电子图像管理器上下文信息
    /// </summary>
    public class ImageViewContext
    {
        #region 属性

        /// <summary>
        /// 采集过程是否启动标志
        /// </summary>
        public bool IsAcquisitionProcess { get; set; }

        #endregion
    }
}
