using System.ComponentModel;
using Prism.Common;
using Prism.Regions;
using LANVETOR.DIOS.Modules.ImageView.ControlPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Events;
using BELROREL.RAD.Infrastructure.Events;
using IDX.Commons.Enums;
using System;
using System.Windows.Threading;

namespace BELROREL.DIOS.Modules.ImageView
{
    /// <summary>
    /// Interaction logic for MainControlPanelView.xaml
    /// </summary>
    public partial class MainControlPanelView : System.Windows.Controls.UserControl
    {
        MainControlPanelViewModel _controlPanelViewModel = null;
        IEventAggregator _eventAggregator;
        DispatcherTimer _rotateTimer;
        int _rotateStep;

        /// <summary>
        /// Sets ButtonDisabledInMultigrid on the view model before it becomes the DataContext, so
        /// the first binding pass already reads it.
        /// </summary>
        public MainControlPanelView(MainControlPanelViewModel controlPanelViewModel, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            controlPanelViewModel.ButtonDisabledInMultigrid = true;
            this._controlPanelViewModel = controlPanelViewModel;
            this.DataContext = this._controlPanelViewModel;
            this._eventAggregator = eventAggregator;

            // Each change of the region context passes its value, as a string, to
            // AttachImageControl.
            RegionContext.GetObservableContext(this).PropertyChanged += new PropertyChangedEventHandler(ControlPanelView_PropertyChanged);
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Load runs on every Loaded event, which can fire more than once if the control is removed
        /// and added back. After that the panel always starts with the tool grid shown and the
        /// rejection controls hidden.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this._controlPanelViewModel.Load();
            this.btnReject.Visibility = Visibility.Hidden;
            this.dockBottom.Visibility = Visibility.Hidden;
            this.dockTop.Visibility = Visibility.Visible;
            this.btnReject.Visibility = Visibility.Hidden;
            this.btnReturn.Visibility = Visibility.Hidden;
            this.bdTitle.Visibility = Visibility.Hidden;
        }

        void ControlPanelView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is assumed to be the ObservableObject<object> from GetObservableContext.
            // Any other sender makes observable null and the next line throws. A context cleared
            // to null leaves the attached control as it is.
            ObservableObject<object> observable = sender as ObservableObject<object>;
            object context = observable.Value;
            if (context != null)
                _controlPanelViewModel.AttachImageControl(context.ToString());
        }

        /// <summary>
        /// Enter applies the typed angle; text that is not a whole number is taken as 0.
        /// </summary>
        public void RotateDegreeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RotateBy(0);
            }
        }


        public void RotateAnyDegree_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_rotateTimer != null)
                _rotateTimer.Stop();
        }

        /// <summary>
        /// rpbUp steps the angle up and rpbDown down by one degree, once at once and again every
        /// 100 ms while the button is held.
        /// </summary>
        public void RotateAnyDegree_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _rotateStep = sender == rpbUp ? 1 : -1;
            RotateBy(_rotateStep);
            if (_rotateTimer == null)
            {
                _rotateTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
                _rotateTimer.Tick += (s, args) => RotateBy(_rotateStep);
            }
            _rotateTimer.Start();
        }

        /// <summary>
        /// Moves the angle in txtRotateDegree by step, kept within 0-359, and rotates the attached
        /// image to it.
        /// </summary>
        void RotateBy(int step)
        {
            int angle;
            int.TryParse(txtRotateDegree.Text, out angle);
            angle = ((angle + step) % 360 + 360) % 360;
            txtRotateDegree.Text = angle.ToString();
            var imageControl = _controlPanelViewModel.AttachedImageControl;
            if (imageControl != null)
                imageControl.SetFunction(ButtonFunctions.RotateAnyDegree, angle);
        }

        private void txbRotateDegree_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txbRotateDegree_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each rejection reason is a button whose Content is the reason item. That item is
        /// published unchanged to the exam list under the key "RejectImageCompleted".
        /// </summary>
        private void txtlabel_Click(object sender, RoutedEventArgs e)
        {
            object content = (sender as Button).Content;
            _eventAggregator.GetEvent<MultipurposeEvent>().Publish(new MultipurposeEventArgs("RejectImageCompleted", content, "MainControlPanelVM-ExamListVM"));
        }
        /// <summary>
        /// 退片理由返回信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>      
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
           
            // This is the reverse of btnReason_Click. The two must keep the same five elements in
            // step, or some rejection controls stay visible.
            this.dockBottom.Visibility = Visibility.Hidden;
            this.dockTop.Visibility = Visibility.Visible;
            this.btnReject.Visibility = Visibility.Hidden;
            this.btnReturn.Visibility = Visibility.Hidden;
            this.bdTitle.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 退片理由面板显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReason_Click(object sender, RoutedEventArgs e)
        {
            // The tool dock is hidden rather than collapsed, so it keeps its layout space while
            // the rejection panel overlays it.
            this.dockTop.Visibility = Visibility.Hidden;
            this.dockBottom.Visibility = Visibility.Visible;
            this.btnReject.Visibility = Visibility.Visible;
            this.btnReturn.Visibility = Visibility.Visible;
            this.bdTitle.Visibility = Visibility.Visible;
        }
    }
}
