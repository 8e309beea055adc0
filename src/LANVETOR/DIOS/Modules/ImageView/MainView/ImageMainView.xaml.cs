/*
 * Shows or hides two tip panels in response to TipsPanelVisibilityEvent, which arrives through the
 * Prism event aggregator. Each event takes a sequence number from a shared counter. A background
 * thread then hands the panel update to the view's dispatcher, which drops any update whose number
 * is no longer the latest.
 */
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.MainView;
using Prism.Events;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace LANVETOR.DIOS.Modules.ImageView.MainView
{
    /// <summary>
    /// ImageMainView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageMainView : UserControl
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ImageMainViewModel _imageMainViewModel;
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Incremented atomically for each event and compared on the UI thread to detect stale
        /// updates.
        /// </summary>
        private int _tipsPanelEventCount;

        public ImageMainView(ImageMainViewModel imageMainViewModel, IEventAggregator eventAggregator)
        {
            InitializeComponent();

            _imageMainViewModel = imageMainViewModel;
            _eventAggregator = eventAggregator;
            this.DataContext = imageMainViewModel;

            _eventAggregator.GetEvent<TipsPanelVisibilityEvent>().Subscribe(OnTipsPanelVisibilityChanged);
        }


        private void OnTipsPanelVisibilityChanged(TipsPanelVisibilityEventArgs args)
        {
            _logger.Info("OnTipsPanelVisibilityChanged(args):Start");
            // The handler can be called on any thread. The new thread only queues the change, so
            // the publisher is never blocked waiting for the UI. Only the latest event is applied,
            // whichever order the threads queue their changes in.
            int eventNumber = Interlocked.Increment(ref _tipsPanelEventCount);
            Thread thread = new Thread(() =>
            {
               
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A later event has already raised the counter, so this update is out of date
                    // and is skipped.
                    if (eventNumber != _tipsPanelEventCount)
                    {
                        return;
                    }
                    //Default
                    this.gridTpis.Visibility = Visibility.Collapsed;
                    this.gridTpis2.Visibility = Visibility.Collapsed;
                    if (!string.IsNullOrEmpty(args.TipsType))
                    {
                        // Only the "Rebuild" type targets gridTpis2, and every other type,
                        // including null or empty, targets gridTpis. For example, TipsType
                        // "Rebuild" with Visible shows gridTpis2 and leaves gridTpis collapsed.
                        if (args.TipsType == "Rebuild")
                        {
                            this.gridTpis2.Visibility = args.TargetVisibility;
                        }
                        else
                        {
                            this.gridTpis.Visibility = args.TargetVisibility;
                        }
                    }
                    else
                    {
                        this.gridTpis.Visibility = args.TargetVisibility;
                    }
                   
                    // The log reports gridTpis only, so a Rebuild update logs Collapsed here.
                    _logger.Info($@"OnTipsPanelVisibilityChanged(args):Set gridTpis.Visibility Completed,TipsType={args.TipsType},Target Tpis Panel Visibility={gridTpis.Visibility}");

                }));

            });
            // As a background thread, it does not keep the process alive at shutdown.
            thread.IsBackground = true;
            thread.Start();
         
        }
    }
}
