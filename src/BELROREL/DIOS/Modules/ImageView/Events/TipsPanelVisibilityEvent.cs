/*
 * Prism pub-sub event telling the tips panel which visibility to take, together with an optional
 * tips type string.
 */
using System;
using System.Windows;
using Prism.Events;

namespace BELROREL.DIOS.Modules.ImageView.Events
{
    /// <summary>
    /// 提示框面板可视性变更事件
    /// </summary>
    public class TipsPanelVisibilityEvent : PubSubEvent<TipsPanelVisibilityEventArgs>
    {

    }

    /// <summary>
    /// 提示框面板可视性变更事件 参数信息
    /// </summary>
    public class TipsPanelVisibilityEventArgs : EventArgs
    {
        /// <summary>
        /// 可视性
        /// </summary>
        public Visibility TargetVisibility
        {
            get;
            set;
        }


        /// <summary>  
        /// 提示类型
        /// </summary>
        public string TipsType
        {
            get;
            set;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="targetvisibility">可视性</param>          
        public TipsPanelVisibilityEventArgs(Visibility targetvisibility, string targettipstype = "")
        {
            TargetVisibility = targetvisibility;
            // TipsType defaults to an empty string when the caller omits it, so subscribers see
            // empty rather than null unless null is passed explicitly.
            TipsType = targettipstype;
        }
    }
}
