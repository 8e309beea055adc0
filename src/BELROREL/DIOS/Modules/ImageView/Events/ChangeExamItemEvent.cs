using Prism.Events;
using System;

namespace BELROREL.DIOS.Modules.ImageView.Events
{
    /// <summary>
    /// 切换检查项目事件（取消调阅当前检查）
    /// </summary>
    public class ChangeExamItemEvent : PubSubEvent<ChangeExamItemEventArgs>
    {
    }

    /// <summary>
    /// 切换检查项目事件参数信息
    /// </summary>
    public class ChangeExamItemEventArgs : EventArgs
    {
        /// <summary>
        /// 枚举变量
        /// </summary>
        public enum EnmuOperation
        {
            /// <summary>
            /// 准备切换检查项目
            /// </summary>
            ReadyToChangeItem = 0,
            /// <summary>
            /// 返回结果
            /// </summary>
            ReturnResult = 1
        };

        /// <summary>
        /// 目标操作
        /// </summary>
        public EnmuOperation TatgetOperation
        {
            get;
            set;
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        public bool ReturnResult
        {
            get;
            set;
        }

        /// <summary>
        ///  构造方法
        /// </summary>
        /// <param name="operation">目标操作</param>
        /// <param name="result">返回结果</param>
        public ChangeExamItemEventArgs(EnmuOperation operation, bool result = false)
        {
            TatgetOperation = operation;
            ReturnResult = result;
        }
    }
}
