/*
 * Prism pub-sub event carrying a button name and an optional command parameter. OperateName can be
 * set only through the constructor, while ParamValue stays writable after construction and
 * defaults to null.
 */
using System;
using Prism.Events;

namespace BELROREL.DIOS.Modules.ImageView.Events
{
    public class CommandInfoEvent : PubSubEvent<CommandInfoEventArgs>
    {
    }

    public class CommandInfoEventArgs : EventArgs
    {
        /// <summary>
        /// 按钮名称
        /// </summary>
        public string OperateName
        {
            get; private set;
        }

        /// <summary>
        /// 命令参数
        /// </summary>
        public object ParamValue
        {
            get; set;
        }

        /// <param name="operatename">按钮名称</param>
        /// <param name="paravalue">命令参数</param>
        public CommandInfoEventArgs(string operatename, object paravalue = null)
        {
            OperateName = operatename;
            ParamValue = paravalue;
        }
    }
}
