// Stand-in for Prism.Regions and Prism.Common.ObservableObject<T> (Prism is not served by the
// package registry here). A ContentControl with the attached RegionName is a region; the view
// shown there receives the region's RegionContext through RegionContext.GetObservableContext. A
// navigation to a view that nothing registered is logged and changes nothing.
using log4net;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Common
{
    /// <summary>
    /// A region enters static tables when its RegionName is set, then shows the views registered
    /// for that name and any navigation asked for before it existed. Each shown view gets the
    /// region's context through its own ObservableObject, whose Value change raises
    /// PropertyChanged.
    /// </summary>
    public class ObservableObject<T> : FrameworkElement, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(ObservableObject<T>), new PropertyMetadata(OnValueChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var observable = (ObservableObject<T>)d;
            observable.PropertyChanged?.Invoke(observable, new PropertyChangedEventArgs("Value"));
        }
    }
}

namespace Prism.Regions
{
    using Prism.Common;

    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, Uri source);
    }

    public class RegionContext
    {
        private static readonly DependencyProperty ObservableRegionContextProperty =
            DependencyProperty.RegisterAttached("ObservableRegionContext", typeof(ObservableObject<object>), typeof(RegionContext));

        public static ObservableObject<object> GetObservableContext(DependencyObject view)
        {
            var context = (ObservableObject<object>)view.GetValue(ObservableRegionContextProperty);
            if (context == null)
            {
                context = new ObservableObject<object>();
                view.SetValue(ObservableRegionContextProperty, context);
            }
            return context;
        }
    }

    public class RegionManager : IRegionManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RegionManager));
        // One host, one region manager: regions declared in XAML reach it through these.
        private static IContainerProvider _container;
        /// <summary>
        /// Unlike Prism, where each RegionManager holds its own regions, these tables are static,
        /// so every manager in the process shares them.
        /// </summary>
        private static readonly Dictionary<string, ContentControl> _regions = new Dictionary<string, ContentControl>();
        private static readonly Dictionary<string, List<Type>> _registeredViews = new Dictionary<string, List<Type>>();
        private static readonly Dictionary<string, Uri> _waitingNavigations = new Dictionary<string, Uri>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionContextProperty = DependencyProperty.RegisterAttached(
            "RegionContext", typeof(object), typeof(RegionManager), new PropertyMetadata(OnRegionContextChanged));

        /// <summary>
        /// Each new manager replaces the shared container, so views are resolved from the container
        /// of the manager made last.
        /// </summary>
        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        public static string GetRegionName(DependencyObject element) { return (string)element.GetValue(RegionNameProperty); }

        public static void SetRegionName(DependencyObject element, string value) { element.SetValue(RegionNameProperty, value); }

        public static object GetRegionContext(DependencyObject element) { return element.GetValue(RegionContextProperty); }

        public static void SetRegionContext(DependencyObject element, object value) { element.SetValue(RegionContextProperty, value); }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            List<Type> views;
            if (!_registeredViews.TryGetValue(regionName, out views))
                _registeredViews[regionName] = views = new List<Type>();
            views.Add(viewType);
            ContentControl region;
            if (_regions.TryGetValue(regionName, out region))
                Show(region, _container.Resolve(viewType, null));
            return this;
        }

        public void RequestNavigate(string regionName, Uri source)
        {
            ContentControl region;
            if (_regions.TryGetValue(regionName, out region))
                Navigate(region, source);
            else
                _waitingNavigations[regionName] = source;
        }

        private static void Navigate(ContentControl region, Uri source)
        {
            string viewName = source.OriginalString;
            // The view already shown is kept, as Prism reuses a navigation target of the same name.
            if (region.Content != null && region.Content.GetType().Name == viewName)
                return;
            if (!_container.IsRegistered(typeof(object), viewName))
            {
                _logger.Info("RequestNavigate(regionName, source): no view registered as " + viewName);
                return;
            }
            Show(region, _container.Resolve(typeof(object), viewName));
        }

        private static void Show(ContentControl region, object view)
        {
            region.Content = view;
            PassContext(region);
        }

        private static void PassContext(ContentControl region)
        {
            var view = region.Content as DependencyObject;
            if (view != null)
                RegionContext.GetObservableContext(view).Value = GetRegionContext(region);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var region = d as ContentControl;
            var name = e.NewValue as string;
            if (region == null || name == null)
                return;
            _regions[name] = region;
            List<Type> views;
            if (_registeredViews.TryGetValue(name, out views))
            {
                // Each registered view replaces the one before, so the last one registered stays
                // shown, whereas Prism's content control region activates the first one added.
                foreach (var viewType in views)
                    Show(region, _container.Resolve(viewType, null));
            }
            Uri waiting;
            if (_waitingNavigations.TryGetValue(name, out waiting))
            {
                _waitingNavigations.Remove(name);
                Navigate(region, waiting);
            }
        }

        private static void OnRegionContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var region = d as ContentControl;
            if (region != null)
                PassContext(region);
        }
    }
}
