/*
 * Collects annotation and mark requests from the annotation panel and republishes them on
 * MultipurposeEvent, tagged with a route string for either the main control panel or the process
 * view model. Preset comments are read from SystemConfigManager into FreeTexts; adding one writes
 * the extended list back and reloads it. Commands, the view's TriggerAddAnnotationEvent and the
 * NotifyMarkAddEvent subscription all end in one of two publish helpers. Annotation, clear and
 * back requests go to the main control panel, while timestamp and label marks go to the process
 * view model.
 */
using BELROREL.DIOS.Modules.ImageView.Consts;
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.Interface.ViewModel;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using BELROREL.RAD.Infrastructure.Services;
using IDX.Controls.ImageView;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BELROREL.DIOS.Modules.ImageView.AddAnnotation
{
    public class AddAnnotationViewModel : NotificationObject, IAddAnnotationViewModel
    {
        private IEventAggregator _eventAggregator;
        public AddAnnotationViewModel(IEventAggregator eventAggregator, SystemConfigManager systemConfigManager)
        {
            _eventAggregator = eventAggregator;
            LoadCommand();
            // _systemConfigManager must be set before LoadImageComments, which reads the comments
            // through it.
            _systemConfigManager = systemConfigManager;
            LoadImageComments();
            // The subscription is held weakly (keepSubscriberReferenceAlive false), and
            // OnNotifyMarkAdd runs on a background thread, not the UI thread.
            _eventAggregator.GetEvent<NotifyMarkAddEvent>().Subscribe(OnNotifyMarkAdd, ThreadOption.BackgroundThread, false);
        }
        #region Define ObservableCollection
        ObservableCollection<string> _freeTexts;
        public ObservableCollection<string> FreeTexts
        {
            get
            {
                return _freeTexts;
            }
            set
            {
                // These setters raise PropertyChanged even when the value is unchanged, so
                // assigning the same value still refreshes bindings.
                if (value != _freeTexts)
                    _freeTexts = value;
                this.RaisePropertyChanged("FreeTexts");
            }
        }

        private string _inputText;
        public string InputText
        {
            get
            {
                return _inputText;
            }
            set
            {
                if (value != _inputText)
                    _inputText = value;
                this.RaisePropertyChanged("InputText");
            }
        }

        private int _commentIndex;
        public int CommentIndex
        {
            get
            {
                return _commentIndex;
            }
            set
            {
                if (value != _commentIndex)
                    _commentIndex = value;
                this.RaisePropertyChanged("CommentIndex");
            }
        }
        #endregion

        #region 私有方法
        private SystemConfigManager _systemConfigManager;

        /// <summary>
        /// 加载常用注释
        /// </summary>
        private void LoadImageComments()
        {
            // A new collection replaces the old one, so bindings see a single FreeTexts change
            // instead of item-by-item removals.
            FreeTexts = new ObservableCollection<string>();
            List<string> freeTextComments = _systemConfigManager.GetImageComments();
            freeTextComments.ForEach(item => FreeTexts.Add(item));
            InputText = string.Empty;
            // When config returns no comments, CommentIndex keeps its previous value.
            if (freeTextComments != null && freeTextComments.Any())
            {
                CommentIndex = 0;
            }
        }

        /// <summary>
        /// 处理mark标记请求
        /// </summary>
        /// <param name="obj"></param>
        private void OnNotifyMarkAdd(EventArgs obj)
        {
            // The payload is expected to be NotifyMarkAddEvenArgs, which the view publishes with
            // the clicked label's text.
            string mark = (obj as NotifyMarkAddEvenArgs).FreeText;

            // 通知ProcessViewModel添加mark信息
            NotifyProcessVMToAddMark(mark);
        }

        # endregion
        private void LoadCommand()
        {
            GoBackCommand = new DelegateCommand<object>(this.OnGoBack, (obj) => { return true; });
            AddMarkCommand = new DelegateCommand<object>(OnAddMarkButtonCommand, (obj) => { return true; });
            ClearAnnotationCommand = new DelegateCommand<object>(OnClearAnnotation, (obj) => { return true; });
            AddTimeStampMarkCommand = new DelegateCommand<object>(OnAddTimeStampMarkButtonCommand, (obj) => { return true; });
            AddFreeTextCommand = new DelegateCommand<string>(OnAddFreeTextCommand, (obj) => { return true; });
        }

        public ICommand GoBackCommand { get; set; }
        private void OnGoBack(object arg)
        {
            // Sends empty content with the command name "AnnotationIntoOrBack".
            NotifyMainControlPanelVMToAddMark(string.Empty, "AnnotationIntoOrBack");
        }

        public ICommand AddMarkCommand { get; set; }
        private void OnAddMarkButtonCommand(object arg)
        {
            // arg must be non-null, because ToString is called on it.
            NotifyMainControlPanelVMToAddMark(arg.ToString());
        }

        /// <summary>
        /// The annotation chosen in the view, added by TriggerAddAnnotationEvent.
        /// </summary>
        public string Annotation { get; set; }
        public void TriggerAddAnnotationEvent()
        {
            NotifyMainControlPanelVMToAddMark(Annotation);
        }

        /// <summary>
        /// 清除批注信息
        /// </summary>
        public ICommand ClearAnnotationCommand { get; private set; }
        private void OnClearAnnotation(object arg)
        {
            NotifyMainControlPanelVMToAddMark(string.Empty, "ClearAnnotation");
        }

        /// <summary>
        /// 通知MainControlPanelViewModel进行批注信息添加
        /// </summary>
        /// <param name="markcontent"></param>
        /// <param name="commandname"></param>
        private void NotifyMainControlPanelVMToAddMark(String markcontent, string commandname = "")
        {
            // A blank or whitespace command name becomes "AddMark", so AddMarkCommand and
            // TriggerAddAnnotationEvent publish "AddMark", while back and clear pass their own
            // names.
            if (commandname.Trim() == "")
            {
                commandname = "AddMark";
            }

            // The route tag lets subscribers of the shared MultipurposeEvent tell these messages
            // apart from those meant for the process view model.
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs(commandname, markcontent, "AddAnnotationVM-MainControlPanelVM")); //发布加载事件

        }


        /// <summary>
        /// 标记相关操作
        /// </summary>
        public ICommand AddTimeStampMarkCommand { get; set; }
        private void OnAddTimeStampMarkButtonCommand(object arg)
        {
            string timeStampMark = GetTimeStamp();
            NotifyProcessVMToAddMark(timeStampMark);
        }
        /// <summary>
        /// 动态增加常用注释
        /// </summary>
        public ICommand AddFreeTextCommand { get; set; }
        private void OnAddFreeTextCommand(string freeText)
        {
            // IsNullOrWhiteSpace already covers null and empty, so text made only of spaces is
            // rejected. Duplicates are not checked and are appended again.
            if (!string.IsNullOrEmpty(freeText) && !string.IsNullOrWhiteSpace(freeText))
            {
                List<string> freeTextComments = new List<string>();
                if (this.FreeTexts != null && this.FreeTexts.Any())
                {
                    freeTextComments.AddRange(this.FreeTexts);
                }
                freeTextComments.Add(freeText);
                // The whole list is written, then LoadImageComments rereads it from config, which
                // also clears InputText and selects index 0.
                _systemConfigManager.SetImageComments(freeTextComments);
                LoadImageComments();
            }
        }

        /// <summary>
        /// 生成时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Milliseconds since 1970-01-01, rounded to a whole number; two seconds after that
            // moment gives "2000".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 通知ProcessVM进行添加mark信息
        /// </summary>
        /// <param name="markcontent"></param>
        /// <param name="commandname"></param>
        private void NotifyProcessVMToAddMark(string markcontent, string commandname = "")
        {
            // Unlike the main-panel helper, the command name is not defaulted, so timestamp and
            // label marks go out with an empty command name.
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs(commandname, markcontent, "AddAnnotationVM-ProcessVM")); //发布加载事件
        }
    }

}
