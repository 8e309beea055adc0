using System;
using Prism.Events;

namespace BELROREL.DIOS.Modules.ImageView.Events
{
    /// <summary>
    /// 请求加载内容事件
    /// </summary>
    public class NotifyLoadEvent : PubSubEvent<NotifyLoadEventArgs>
    {
    }

    /// <summary>
    /// 请求加载内容事件 参数信息
    /// </summary>
    public class NotifyLoadEventArgs : EventArgs
    {
        /// <summary>
        /// 目标视图
        /// </summary>
        public string ViewName
        {
            get;
            set;
        }

        /// <summary>  
        /// 参数
        /// </summary>
        public object ParamInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="targetview">目标视图</param>
        /// <param name="paramdata">参数</param>
        public NotifyLoadEventArgs(string targetview, object paramdata = null)
        {
            ViewName = targetview;
            ParamInfo = paramdata;
        }
    }
}
