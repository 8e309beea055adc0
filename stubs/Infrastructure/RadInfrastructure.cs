// Stand-ins for the host's infrastructure (BELROREL.RAD.Infrastructure.* and the Prism extensions of
// BELROREL.DIOS.App.Infrastructure): configuration read from plain files, privileges from the
// settings, the workflow manager routing between steps, the view-model base class and the shared
// events.
using log4net;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BELROREL.DIOS.App.Infrastructure.New.PrismExtension
{
    public static class ContainerRegistryExtensions
    {
        /// <summary>
        /// Registers the view for navigation under its class name.
        /// </summary>
        public static IContainerRegistry RegisterNavigateView<TView>(this IContainerRegistry containerRegistry)
        {
            return containerRegistry.Register(typeof(object), typeof(TView), typeof(TView).Name);
        }
    }
}

namespace BELROREL.RAD.Infrastructure
{
    /// <summary>
    /// Grants the privileges named, comma-separated, in the setting "GrantedPrivileges".
    /// </summary>
    public class PrivilegeManager
    {
        public bool HasPrivilege(string privilegeName)
        {
            string granted = ConfigurationManager.AppSettings["GrantedPrivileges"] ?? "";
            return granted.Split(',').Select(p => p.Trim()).Contains(privilegeName);
        }
    }
}

namespace BELROREL.RAD.Infrastructure.Communication
{
    public static class Notification
    {
        public enum Topic
        {
            IDX_DEVICE
        }

        public enum Message
        {
            ProcessingImageArrived
        }
    }
}

namespace BELROREL.RAD.Infrastructure.Configuration
{
    /// <summary>
    /// Texts by key from Conf\Localization.xml (&lt;Texts&gt;&lt;Text Key="..."&gt;text&lt;/Text&gt;...); "" for an unknown key.
    /// </summary>
    public class LocalizationConfigManager
    {
        private readonly Dictionary<string, string> _texts;

        public LocalizationConfigManager() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conf")) { }

        public LocalizationConfigManager(string confFolder)
        {
            string file = Path.Combine(confFolder, "Localization.xml");
            _texts = File.Exists(file)
                ? XDocument.Load(file).Root.Elements("Text").ToDictionary(e => (string)e.Attribute("Key"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string this[string key]
        {
            get
            {
                string text;
                return key != null && _texts.TryGetValue(key, out text) ? text : "";
            }
        }
    }

    /// <summary>
    /// View names by module from Conf\ViewConfig.xml
    /// (&lt;Modules&gt;&lt;Module Name="..."&gt;&lt;View Key="..."&gt;view name&lt;/View&gt;...); an unknown module has none.
    /// </summary>
    public class ViewConfigManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> _modules;

        public ViewConfigManager() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conf")) { }

        public ViewConfigManager(string confFolder)
        {
            string file = Path.Combine(confFolder, "ViewConfig.xml");
            _modules = File.Exists(file)
                ? XDocument.Load(file).Root.Elements("Module").ToDictionary(
                    m => (string)m.Attribute("Name"),
                    m => m.Elements("View").ToDictionary(v => (string)v.Attribute("Key"), v => v.Value))
                : new Dictionary<string, Dictionary<string, string>>();
        }

        public Dictionary<string, string> this[string moduleName]
        {
            get
            {
                Dictionary<string, string> views;
                return _modules.TryGetValue(moduleName, out views) ? views : new Dictionary<string, string>();
            }
        }
    }

    /// <summary>
    /// The image comments, one a line, in Conf\ImageComments.txt.
    /// </summary>
    public class SystemConfigManager
    {
        private readonly string _commentsFile;

        public SystemConfigManager() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conf")) { }

        public SystemConfigManager(string confFolder)
        {
            _commentsFile = Path.Combine(confFolder, "ImageComments.txt");
        }

        public List<string> GetImageComments()
        {
            return File.Exists(_commentsFile) ? File.ReadAllLines(_commentsFile).ToList() : new List<string>();
        }

        public void SetImageComments(List<string> comments)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_commentsFile));
            File.WriteAllLines(_commentsFile, comments);
        }
    }

    public class ScreenConfigManager
    {
    }
}

namespace BELROREL.RAD.Infrastructure.Events
{
    public class AppMessageEvent : PubSubEvent<AppMessageEventArgs>
    {
    }

    public class AppMessageEventArgs : EventArgs
    {
        public string MessageId { get; set; }
        public DateTime? Timestamp { get; set; }
        public string Topic { get; set; }
        public string Value { get; set; }
    }

    public class MultipurposeEvent : PubSubEvent<MultipurposeEventArgs>
    {
    }

    public class MultipurposeEventArgs : EventArgs
    {
        public MultipurposeEventArgs(string paramName, object paramValue, string identification)
        {
            ParamName = paramName;
            ParamValue = paramValue;
            Identification = identification;
        }

        public string Identification { get; private set; }
        public string ParamName { get; private set; }
        public object ParamValue { get; private set; }
    }

    public class NavigateFromEvent : PubSubEvent<NavigateFromEventArgs>
    {
    }

    public class NavigateFromEventArgs : EventArgs
    {
        public NavigateFromEventArgs(string comeFrom, object parameter)
        {
            ComeFrom = comeFrom;
            Parameter = parameter;
        }

        public string ComeFrom { get; private set; }
        public object Parameter { get; private set; }
    }

    public class NotifyMarkAddEvent : PubSubEvent<EventArgs>
    {
    }

    public class NotifyMarkAddEvenArgs : EventArgs
    {
        public NotifyMarkAddEvenArgs(string freeText)
        {
            FreeText = freeText;
        }

        public string FreeText { get; private set; }
    }
}

namespace BELROREL.RAD.Infrastructure.Model
{
    using BELROREL.DIOS.Modality.StudyService.Model.Study;

    public interface IViewModel
    {
    }

    public class WorkImage
    {
        public WorkImage(Work work, Image image)
        {
            Work = work;
            Image = image;
        }

        public Image Image { get; private set; }
        public Work Work { get; private set; }
    }
}

namespace BELROREL.RAD.Infrastructure.New.PrismExtension
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace BELROREL.RAD.Infrastructure.Services
{
    public class NotificationManager
    {
    }

    public class PopupMessageService
    {
    }
}

namespace BELROREL.RAD.Infrastructure.WorkFlow
{
    using BELROREL.RAD.Infrastructure.Configuration;

    public class WorkFlowArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// One step of the console's workflow.
    /// </summary>
    public class WorkFlow
    {
        protected WorkFlowManager _workFlowManager;

        public WorkFlow(WorkFlowManager workFlowManager, IEventAggregator eventAggregator, ScreenConfigManager screenConfigManager, LocalizationConfigManager localizationConfigManager)
        {
            _workFlowManager = workFlowManager;
        }

        public string WorkFlowName { get; set; }

        /// <summary>
        /// The screen this step shows; one per step.
        /// </summary>
        public string Screen { get { return WorkFlowName; } }

        public virtual bool CanNavigateTo(string workFlowName, WorkFlowArgs workFlowArgs)
        {
            return true;
        }

        public virtual WorkFlowArgs GetWorkFlowEventArgs()
        {
            return new WorkFlowArgs();
        }

        public virtual void Invoke(WorkFlowArgs args)
        {
        }

        /// <summary>
        /// Leaving this step for another hands on to that step's Invoke.
        /// </summary>
        public virtual void NavigateTo(string workFlowName, WorkFlowArgs args)
        {
            _workFlowManager.Invoke(workFlowName, args);
        }
    }

    /// <summary>
    /// Files the steps by name and routes between them. The other modules' steps are not here:
    /// routes to them are logged and ignored.
    /// </summary>
    public class WorkFlowManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WorkFlowManager));
        private WorkFlow _current;

        public WorkFlowManager()
        {
            WorkFlows = new Dictionary<string, WorkFlow>();
        }

        public Dictionary<string, WorkFlow> WorkFlows { get; private set; }

        public void RegisterWorkFlow(WorkFlow workFlow)
        {
            WorkFlows[workFlow.WorkFlowName] = workFlow;
        }

        public void Invoke(string workFlowName, WorkFlowArgs args)
        {
            WorkFlow workFlow;
            if (!WorkFlows.TryGetValue(workFlowName, out workFlow))
            {
                _logger.Info("Invoke(workFlowName, args): no step " + workFlowName);
                return;
            }
            _current = workFlow;
            workFlow.Invoke(args);
        }

        /// <summary>
        /// Asks the current step whether it may be left for the named one, then lets it navigate.
        /// </summary>
        public void Goto(string workFlowName, WorkFlowArgs args, bool flag)
        {
            if (_current == null)
            {
                Invoke(workFlowName, args);
                return;
            }
            if (!_current.CanNavigateTo(workFlowName, args))
            {
                _logger.Info("Goto(workFlowName, args, flag): refused by " + _current.WorkFlowName + ", workFlowName=" + workFlowName);
                return;
            }
            _current.NavigateTo(workFlowName, args);
        }

        public bool IsCurrentWorkFlow(string workFlowName)
        {
            return _current != null && _current.WorkFlowName == workFlowName;
        }

        public void GoBack(string screen)
        {
            var workFlow = WorkFlows.Values.FirstOrDefault(w => w.Screen == screen);
            if (workFlow != null)
                _current = workFlow;
        }
    }
}
