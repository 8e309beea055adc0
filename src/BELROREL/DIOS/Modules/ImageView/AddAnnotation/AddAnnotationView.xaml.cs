/*
 * Code-behind for the annotation panel: it sets the view model as DataContext and turns list,
 * combo box and label clicks into annotation requests. List items and the customized-text combo
 * box write the chosen text into the view model's Annotation and then call
 * TriggerAddAnnotationEvent. A label click instead publishes NotifyMarkAddEvent, which the view
 * model receives and forwards as a mark.
 */
using BELROREL.DIOS.Modules.ImageView.Events;
using BELROREL.DIOS.Modules.ImageView.Interface.ViewModel;
using BELROREL.RAD.Controls;
using BELROREL.RAD.Infrastructure.Configuration;
using BELROREL.RAD.Infrastructure.Events;
using BELROREL.RAD.Infrastructure.Services;
using IDX.Controls.ImageView;
using Prism.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELROREL.DIOS.Modules.ImageView.AddAnnotation
{
    /// <summary>
    /// AddAnnotationView.xaml 的交互逻辑
    /// </summary>
    public partial class AddAnnotationView : UserControl
    {
        private IEventAggregator _eventAggregator = null;
        private PopupMessageService _popupMessageService;
        private LocalizationConfigManager _localizationConfig;
        public AddAnnotationView(AddAnnotationViewModel viewModel, IEventAggregator eventAggregator, PopupMessageService popupMessageService, LocalizationConfigManager localizetionConfig)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            _eventAggregator = eventAggregator;
            _popupMessageService = popupMessageService;
            _localizationConfig = localizetionConfig;
            this.Loaded += AddAnnotationView_Loaded;
        }
        /// <summary>
        /// Each time the control loads, the free-text box is emptied and the first preset comment
        /// is selected; an empty combo box is left without a selection.
        /// </summary>
        void AddAnnotationView_Loaded(object sender, RoutedEventArgs e)
        {
            txtFree.Text = string.Empty;
            if (cbxFreeText.Items.Count > 0)
            {
                cbxFreeText.SelectedIndex = 0;
            }
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            SetUICbxValue(0);
        }
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            SetUICbxValue(-1);
        }
        /// <summary>
        /// Reset selects index 0, which raises ComboBox_SelectionChanged and adds the first
        /// customized text when the index actually changes. Clear selects -1, which that handler
        /// ignores, so clearing adds nothing.
        /// </summary>
        private void SetUICbxValue(int val)
        {
            this.cbCustomizedText.SelectedIndex = val;
        }

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {
            // Convert.ToString turns a null Content into an empty string, so an empty annotation
            // is still sent.
            var content = (sender as ListBoxItem).Content;
            (this.DataContext as IAddAnnotationViewModel).Annotation = Convert.ToString(content);
            (this.DataContext as IAddAnnotationViewModel).TriggerAddAnnotationEvent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbCustomizedText.SelectedIndex != -1)
            {
                var content = this.cbCustomizedText.SelectedItem.ToString();
                (this.DataContext as IAddAnnotationViewModel).Annotation = content;
                (this.DataContext as IAddAnnotationViewModel).TriggerAddAnnotationEvent();
            }

        }

        /// <summary>
        /// btnDelete must have a Command bound for this to work.
        /// </summary>
        private void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Runs the single delete button's command rather than separate logic; raising its
            // Click event would not run the command.
            this.btnDelete.Command.Execute(this.btnDelete.CommandParameter);
        }

        /// <summary>
        /// The label's text goes out on NotifyMarkAddEvent rather than straight to the view model;
        /// AddAnnotationViewModel receives it on a background thread and forwards it to the process
        /// view model.
        /// </summary>
        private void Label_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Label lbl = sender as Label;
            _eventAggregator.GetEvent<NotifyMarkAddEvent>().Publish(new NotifyMarkAddEvenArgs(Convert.ToString(lbl.Content)));
        }
    }
}
