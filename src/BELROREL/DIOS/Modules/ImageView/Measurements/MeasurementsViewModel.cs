/*
 * Backs the measurement toolbar. It tracks which measuring tool is checked, whether the
 * calibration panel is shown and the calibration length the user entered. Each command updates
 * this state and passes the action on by publishing a CommandInfoEvent with an operation name and
 * an optional value. LoadCommand runs in the constructor, so every command exists before a view
 * binds to it, and every command can always execute.
 */
namespace BELROREL.DIOS.Modules.ImageView.Measurements
{
    using BELROREL.DIOS.Modules.ImageView.Events;
    using BELROREL.RAD.Infrastructure.New.PrismExtension;
    using global::IDX.Commons.Enums;
    using Prism.Events;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    ///  测量ViewModel
    /// </summary>
    public class MeasurementsViewModel : NotificationObject
    {
        private IEventAggregator _eventAggregator;
        private bool _isLinearChecked = false;
        private bool _isAngleChecked = false;
        private Visibility _calibrationPanelVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts at 0 until the view writes a value; it is sent as is when calibration runs.
        /// </summary>
        private int _calibrationInputValue;
        /// <summary>
        /// 构造函数
        /// </summary>
        public MeasurementsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // 加载Command
            LoadCommand();
        }

        /// <summary>
        /// 线性注释
        /// </summary>
        public bool IsLinearChecked
        {
            get
            {
                return _isLinearChecked;
            }
            set
            {
                _isLinearChecked = value;
                this.RaisePropertyChanged("IsLinearChecked");
            }
        }

        /// <summary>
        /// 角度注释
        /// </summary>
        public bool IsAngleChecked
        {
            get
            {
                return _isAngleChecked;
            }
            set
            {
                _isAngleChecked = value;
                this.RaisePropertyChanged("IsAngleChecked");
            }
        }

        /// <summary>
        /// 测量面板显示标识
        /// </summary>
        public Visibility CalibrationPanelVisibility
        {
            get
            {
                return _calibrationPanelVisibility;
            }
            set
            {
                _calibrationPanelVisibility = value;
                this.RaisePropertyChanged("CalibrationPanelVisibility");
            }
        }

        /// <summary>
        /// 校准时输入的长度值
        /// </summary>
        public int CalibrationInputValue
        {
            get
            {
                return _calibrationInputValue;
            }
            set
            {
                _calibrationInputValue = value;
                this.RaisePropertyChanged("CalibrationInputValue");
            }
        }

        #region "命令定义"
        /// <summary>
        /// 返回按钮命令
        /// </summary>
        /// <value>The go back command.</value>
        public ICommand GoBackCommand { get; set; }

        /// <summary>
        /// 功能按钮命令
        /// </summary>
        public ICommand OperateCommand { get; set; }

        /// <summary>
        /// 校准面板打开命令
        /// </summary>
        public ICommand CalibrationPanelOpenCommand { get; set; }

        /// <summary>
        /// 校准命令
        /// </summary>
        public ICommand CalibrationExecuteCommand { get; set; }

        /// <summary>
        /// 校准面板关闭命令
        /// </summary>
        public ICommand CalibrationPanelCloseCommand { get; set; }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="arg"></param>
        private void OnGoBack(object arg)
        {
            // Clearing the tool selection publishes a "MeasurementsOperateCommand" event with None
            // before the "MeasurementsBack" event, so subscribers receive two events in that
            // order.
            OnOperate(ButtonFunctions.None);
            NotifyProcessVMToAddMark("MeasurementsBack");
        }

        /// <summary>
        /// 功能按钮
        /// </summary>
        /// <param name="arg"></param>
        private void OnOperate(object arg)
        {
            // The argument must be a ButtonFunctions value: a null or other type makes the cast
            // throw before anything is published. The raw argument is then sent on as the event
            // value.
            this.SetCheckedStatus((ButtonFunctions)arg);
            this.NotifyProcessVMToAddMark("MeasurementsOperateCommand", arg);
        }

        private void OnCalibrationPanelOpen(object arg)
        {
            // Opening the panel first deselects both tools, which publishes a None operation, and
            // then shows the panel.
            OnOperate(ButtonFunctions.None);
            this.CalibrationPanelVisibility = Visibility.Visible;
        }

        private void OnCalibrationExecute(object arg)
        {
            // Sends the current input as a boxed int; the panel stays open until the close command
            // runs.
            this.NotifyProcessVMToAddMark("CalibrationExecuteCommand", CalibrationInputValue);
        }

        private void OnCalibrationPanelClose(object arg)
        {
            this.CalibrationPanelVisibility = Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// 加载Command
        /// </summary>
        private void LoadCommand()
        {
            // 返回按钮事件
            GoBackCommand = new Prism.Commands.DelegateCommand<object>(this.OnGoBack, (obj) => true);
            // 功能按钮
            OperateCommand = new Prism.Commands.DelegateCommand<object>(this.OnOperate, (obj) => true);
            // 校准面板打开
            CalibrationPanelOpenCommand = new Prism.Commands.DelegateCommand<object>(this.OnCalibrationPanelOpen, (obj) => true);
            // 校准
            CalibrationExecuteCommand = new Prism.Commands.DelegateCommand<object>(this.OnCalibrationExecute, (obj) => true);
            // 校准面板关闭
            CalibrationPanelCloseCommand = new Prism.Commands.DelegateCommand<object>(this.OnCalibrationPanelClose, (obj) => true);
        }

        /// <summary>
        /// 通知ProcessVM通过CacheRegion缓存包含操作命令的MarkViewModel,并显示
        /// </summary>
        /// <param name="operatename">操作名称</param>
        /// <param name="paravalue">参数值</param>
        private void NotifyProcessVMToAddMark(string operatename, object paravalue = null)
        {
            _eventAggregator.GetEvent<CommandInfoEvent>().Publish(new CommandInfoEventArgs(operatename, paravalue));
        }

        /// <summary>
        /// 设置按钮为选择状态
        /// </summary>
        /// <param name="targettype"></param>
        private void SetCheckedStatus(ButtonFunctions targettype = ButtonFunctions.None)
        {
            // Both flags are cleared before one is set, so at most one tool is ever checked. Every
            // call raises change notifications for both flags.
            this.IsLinearChecked = false;
            this.IsAngleChecked = false;
            switch (targettype)
            {
                case ButtonFunctions.LinearityMeasure:
                    this.IsLinearChecked = true;
                    break;
                case ButtonFunctions.AngularMeasure:
                    this.IsAngleChecked = true;
                    break;
                default:
                    break;
            }
        }
    }
}
