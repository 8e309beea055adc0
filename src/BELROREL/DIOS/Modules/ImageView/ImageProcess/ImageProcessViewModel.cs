/*
 * Drives an image-processing panel. When a NotifyLoadEvent names ProcessMainPanelView, it loads
 * the processing templates for the selected image, reads that image's current parameters from the
 * image control as JSON, and maps them onto bindable algorithm, LUT, style, slider and window
 * properties. Each setter that changes a processing value writes it into ProcessParameterData and
 * calls RefreshImage, which serializes that object and hands it to the control's Process method.
 * ChangeJsonString renames the numeric keys 0 to 4 to and from __Number__0 to __Number__4 on both
 * paths. A load must happen before setters or commands run, since they dereference
 * ProcessParameterData and the view control.
 */
using BELROREL.DIOS.Api.Modality.Protocol;
using BELROREL.DIOS.Modality.ProtocolService.Model.Xray;
using BELROREL.DIOS.Modules.ImageView.Model;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using LANVETOR.DIOS.Modules.ImageView.ImageControl;
using IDX.Controls.ImageView;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BELROREL.DIOS.Modules.ImageView.ImageProcess
{
    /// <summary>
    /// Holds the processing state for one image at a time; the next load event for
    /// ProcessMainPanelView replaces it, and switching between the main and advanced panels is done
    /// through the two Visibility properties.
    /// </summary>
    public class ImageProcessViewModel : NotificationObject
    {
        private IEventAggregator _eventAggregator = null;
        private ImageControlManager _imageControlManager = null;
        private BELROREL.DIOS.Api.Modality.Protocol.PViewProcessingConfigService _pViewProcessingConfigService;
        private BELROREL.DIOS.Api.Modality.Protocol.ProcessingTemplateService _processingTemplateService;
        private BELROREL.DIOS.Api.Modality.Protocol.ImageFunctionTemplateService _imageFunctionTemplateService;
        private BELROREL.DIOS.Api.Modality.Protocol.ProcessingTemplateService _templateService;
        private BELROREL.DIOS.Modules.ImageView.Model.ImageViewItem _currentExam = null;
        private ProcessParameterData _currentSetting = null;

        /// <summary>
        /// Fetched once, on the first load event, and then reused; RefreshImage and Reset call
        /// Process on it, so they need a load to have happened first.
        /// </summary>
        private ViewControl _viewControl = null;
        private string _viewControlName = "ImageView";
        /// <summary>
        /// Keeps the raw JSON read from the control at load time, with its numeric keys unchanged,
        /// so Reset can send it straight back to the control.
        /// </summary>
        private string _defaultSetting = "";

        public ImageProcessViewModel(
            IEventAggregator eventAggregator,
            ImageControlManager imageControlManager,
            BELROREL.DIOS.Api.Modality.Protocol.ProcessingTemplateService processingTemplateService,
            BELROREL.DIOS.Api.Modality.Protocol.ProcessingTemplateService templateService)
        {
            _eventAggregator = eventAggregator;
            _imageControlManager = imageControlManager;
            _processingTemplateService = processingTemplateService;
            // Template lookups in LoadOptionInfo use _templateService, which comes from the last
            // constructor argument.
            _templateService = templateService;

            LoadCommand();

            // No data is loaded here; lists, parameters and the view control are filled only when
            // NotifyLoadEvent arrives, so commands and setters depend on that event having been
            // handled.
            _eventAggregator.GetEvent<Events.NotifyLoadEvent>().Subscribe(OnReceivedMessageCommand);
        }

        #region property

        //保存算法处理参数
        List<AlgorithmStyle> _recordAlgorithmStyle = new List<AlgorithmStyle>();
        List<CurveType> _recordCurveType = new List<CurveType>();

        private ProcessParameterData _processParameterData;
        /// <summary>
        /// Replaced whole on load and on Reset; the Item, WW, WL, algorithm and LUT setters write
        /// into it field by field before RefreshImage serializes it.
        /// </summary>
        public ProcessParameterData ProcessParameterData
        {
            get { return _processParameterData; }
            set
            {
                _processParameterData = value;
                this.RaisePropertyChanged("ProcessParameterData");
            }
        }

        private List<PresetEffectItem> _presetEffectCollection = null;
        /// <summary>
        /// Built once on first read with six entries; each Value is one of the ids handled in
        /// OnPresetEffect and Text is the label shown.
        /// </summary>
        public List<PresetEffectItem> PresetEffectCollection
        {
            get
            {
                if (_presetEffectCollection == null)
                {
                    _presetEffectCollection = new List<PresetEffectItem>();
                    _presetEffectCollection.Add(new PresetEffectItem("平衡", "Balance"));
                    _presetEffectCollection.Add(new PresetEffectItem("高对比", "HighContrast"));
                    _presetEffectCollection.Add(new PresetEffectItem("软组织", "SoftTissue"));
                    _presetEffectCollection.Add(new PresetEffectItem("骨骼", "Bones"));
                    _presetEffectCollection.Add(new PresetEffectItem("LUT", "LUT"));
                    _presetEffectCollection.Add(new PresetEffectItem("自定义", "Custom"));
                }
                return _presetEffectCollection;
            }
        }

        private List<string> _algorithmCollection = null;
        public List<string> AlgorithmCollection
        {
            get { return _algorithmCollection; }
            set
            {
                _algorithmCollection = value;
                this.RaisePropertyChanged("AlgorithmCollection");
            }
        }

        private List<string> _lUTCollection = null;
        public List<string> LUTCollection
        {
            // Each read returns a new fixed list of eleven LUT names; SelectedLUT writes the
            // chosen name to VOILUTFunction.
            get
            {
                _lUTCollection = new List<string>() { "LINEAR", "SIGMOID", "SIGMOID1", "SIGMOID2", "SIGMOID3", "LOG", "LOG1", "LOG2", "EXP", "EXP1", "EXP2" };
                return _lUTCollection;
            }
            set
            {
                _lUTCollection = value;
                this.RaisePropertyChanged("LUTCollection");
            }
        }

        private List<string> _styleCollection = null;
        /// <summary>
        /// Filled by SelectedAlgorithm with the style names recorded for that algorithm, and
        /// emptied when the algorithm is not in AlgorithmCollection.
        /// </summary>
        public List<string> StyleCollection
        {
            get { return _styleCollection; }
            set
            {
                _styleCollection = value;
                this.RaisePropertyChanged("StyleCollection");
            }
        }

        private Visibility _imageProcessPanelVisibility = Visibility.Visible;
        /// <summary>
        /// This and AdvanceProcessPanelVisibility are set as an opposite pair in OnJump and on
        /// load, so one panel shows while the other is collapsed.
        /// </summary>
        public Visibility ImageProcessPanelVisibility
        {
            get { return _imageProcessPanelVisibility; }
            set
            {
                _imageProcessPanelVisibility = value;
                this.RaisePropertyChanged("ImageProcessPanelVisibility");
            }
        }

        private Visibility _advanceProcessPanelVisibility = Visibility.Collapsed;
        public Visibility AdvanceProcessPanelVisibility
        {
            get { return _advanceProcessPanelVisibility; }
            set
            {
                _advanceProcessPanelVisibility = value;
                this.RaisePropertyChanged("AdvanceProcessPanelVisibility");
            }
        }

        float _item0Value = 0;
        /// <summary>
        /// Item0Value to Item3Value hold whole slider positions and scale them into the real
        /// parameter; the equality test uses the incoming value but the stored value is truncated
        /// to int, so setting 2.7 stores 2.
        /// </summary>
        public float Item0Value
        {
            get { return _item0Value; }
            set
            {
                if (_item0Value != value)
                {
                    _item0Value = (int)value;
                    this.RaisePropertyChanged("Item0Value");
                    // Example: 3 gives 0.5 + 3 * 0.1 = 0.8; 103 also gives 0.8 because of the %
                    // 100; -3 gives 0.2, since the C# remainder keeps the sign.
                    float val = 0.5f + (int)value % 100 * 0.1f;
                    // ProcessParameterData and its nested Sample must already be loaded here, or
                    // the assignment throws NullReferenceException.
                    this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__0.Value = val;
                    RefreshImage();
                }
            }
        }
        float _item0Step = 0;
        public float Item0Step
        {
            get { return _item0Step; }
            set
            {
                _item0Step = value;
                this.RaisePropertyChanged("Item0Step");
            }
        }

        float _item1Value = 0;
        public float Item1Value
        {
            get { return _item1Value; }
            set
            {
                if (_item1Value != value)
                {
                    _item1Value = (int)value;
                    this.RaisePropertyChanged("Item1Value");
                    // Example: 2 gives 1 + 2 * 0.15 = 1.3; unlike Item0 and Item2 there is no %
                    // 100, so large positions are not wrapped.
                    float val = 1 + _item1Value * 0.15f;
                    this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__1.Value = val;
                    RefreshImage();
                }
            }
        }
        float _item1Step = 0;
        public float Item1Step
        {
            get { return _item1Step; }
            set
            {
                _item1Step = value;
                this.RaisePropertyChanged("Item1Step");
            }
        }

        float _item2Value = 0;
        public float Item2Value
        {
            get { return _item2Value; }
            set
            {
                if (_item2Value != value)
                {
                    _item2Value = (int)value;
                    this.RaisePropertyChanged("Item2Value");
                    // Example: 5 gives 1 + 5 * 0.2 = 2.0; positions wrap every 100 as with Item0,
                    // so 105 also gives 2.0.
                    float val = 1 + _item2Value % 100 * 0.2f;
                    this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__2.Value = val;
                    RefreshImage();
                }
            }

        }
        float _item2Step = 0;
        public float Item2Step
        {
            get { return _item2Step; }
            set
            {
                _item2Step = value;
                this.RaisePropertyChanged("Item2Step");
            }
        }

        float _item3Value = 0;
        public float Item3Value
        {
            get { return _item3Value; }
            set
            {
                if (_item3Value != value)
                {
                    _item3Value = (int)value;
                    this.RaisePropertyChanged("Item3Value");
                    // Position 1 maps to 0.1 and each further step adds 0.1, so 4 gives 0.4 and 0
                    // gives 0.0.
                    float val = 0.1f + (_item3Value - 1) * 0.1f;
                    this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__3.Value = val;
                    RefreshImage();
                }
            }
        }
        float _item3Step = 0;
        public float Item3Step
        {
            get { return _item3Step; }
            set
            {
                _item3Step = value;
                this.RaisePropertyChanged("Item3Step");
            }
        }

        float _item4Value = 0;
        /// <summary>
        /// Unlike Item0 to Item3, the value is kept as a float and copied to __Number__4 without
        /// truncation or scaling.
        /// </summary>
        public float Item4Value
        {
            get { return _item4Value; }
            set
            {
                if (_item4Value != value)
                {
                    _item4Value = value;
                    this.RaisePropertyChanged("Item4Value");
                    if (this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__4.Value != _item4Value)
                    {
                        this.ProcessParameterData.RSymphony_InPin_2.Sample.__Number__4.Value = _item4Value;
                    }
                    RefreshImage();
                }
            }
        }
        float _item4Step = 0;
        public float Item4Step
        {
            get { return _item4Step; }
            set
            {
                _item4Step = value;
                this.RaisePropertyChanged("Item4Step");
            }
        }

        float _wwValue = 0;
        /// <summary>
        /// WWValue keeps the float but WWShift receives it truncated, so stepping 2.5 from 10 shows
        /// 12.5 here while WWShift stores 12.
        /// </summary>
        public float WWValue
        {
            get { return _wwValue; }
            set
            {
                if (_wwValue != value)
                {
                    _wwValue = value;
                    this.RaisePropertyChanged("WWValue");
                    if (this.ProcessParameterData.WWShift != _wwValue)
                    {
                        this.ProcessParameterData.WWShift = (int)_wwValue;
                    }
                    RefreshImage();
                }
            }
        } 
        float _wwStep = 0;
        public float WWStep
        {
            get { return _wwStep; }
            set
            {
                _wwStep = value;
                this.RaisePropertyChanged("WWStep");
            }
        }
        float _wwMax = 0;
        public float WWMax
        {
            get { return _wwMax; }
            set
            {
                _wwMax = value;
                this.RaisePropertyChanged("WWMax");
            }
        }
        float _wwMin = 0;
        public float WWMin
        {
            get { return _wwMin; }
            set
            {
                _wwMin = value;
                this.RaisePropertyChanged("WWMin");
            }
        }

        float _wlValue = 0;
        /// <summary>
        /// Follows the same pattern as WWValue, writing the truncated value to WLShift and
        /// refreshing the image.
        /// </summary>
        public float WLValue
        {
            get { return _wlValue; }
            set
            {
                if (_wlValue != value)
                {
                    _wlValue = value;
                    this.RaisePropertyChanged("WLValue");
                    if (this.ProcessParameterData.WLShift != _wlValue)
                    {
                        this.ProcessParameterData.WLShift = (int)_wlValue;
                    }
                    RefreshImage();
                }
            }
        }

        float _wlStep = 0;
        public float WLStep
        {
            get { return _wlStep; }
            set
            {
                _wlStep = value;
                this.RaisePropertyChanged("WLStep");
            }
        }
        float _wlMax = 0;
        public float WLMax
        {
            get { return _wlMax; }
            set
            {
                _wlMax = value;
                this.RaisePropertyChanged("WLMax");
            }
        }
        float _wlMin = 0;
        public float WLMin
        {
            get { return _wlMin; }
            set
            {
                _wlMin = value;
                this.RaisePropertyChanged("WLMin");
            }
        }

        string _selectedAlgorithm = null;
        /// <summary>
        /// Needs AlgorithmCollection to be set, which LoadOptionInfo does. A listed name is written
        /// to FunctionName, its styles are gathered from _recordAlgorithmStyle in record order and
        /// the image is refreshed; an unlisted name only clears StyleCollection and raises no
        /// SelectedAlgorithm notification.
        /// </summary>
        public string SelectedAlgorithm
        {
            get { return _selectedAlgorithm; }
            set
            {
                _selectedAlgorithm = value;
                if (AlgorithmCollection.Contains(_selectedAlgorithm))
                {
                    this.RaisePropertyChanged("SelectedAlgorithm");
                    this.ProcessParameterData.FunctionName = _selectedAlgorithm;
                    _styleCollection = new List<string>();
                    foreach (AlgorithmStyle alg in _recordAlgorithmStyle)
                    {
                        if (alg.AlgorithmName == _selectedAlgorithm)
                        {
                            _styleCollection.Add(alg.StyleName);
                        }
                    }
                    // Assigning through the property raises the notification, so bindings pick up
                    // the newly filled list.
                    StyleCollection = _styleCollection;
                    RefreshImage();
                }
                else
                {
                    StyleCollection = new List<string>();
                }
            }
        }

        string _selectedLUT = null;
        public string SelectedLUT
        {
            get { return _selectedLUT; }
            set
            {
                // The LUT is written and the image refreshed only when the value changes, but the
                // change notification below is raised on every set.
                if (_selectedLUT != value)
                {
                    _selectedLUT = value;
                    this.ProcessParameterData.VOILUTFunction = _selectedLUT;
                    RefreshImage();
                }
                this.RaisePropertyChanged("SelectedLUT");
            }
        }

        string _selectedStyle = null;
        public string SelectedStyle
        {
            get { return _selectedStyle; }
            set
            {
                // Takes the first record whose algorithm and style both match and loads its first
                // four parameters through ConvertToInt plus its WL and WW values; each of those
                // setters refreshes when its value changes, so one style choice can trigger up to
                // six refreshes. With no match only the notification is raised.
                _selectedStyle = value;

                foreach (AlgorithmStyle alg in _recordAlgorithmStyle)
                {
                    if (alg.AlgorithmName == SelectedAlgorithm && alg.StyleName == _selectedStyle)
                    {
                        Item0Value = ConvertToInt(alg.ImageFunctionElement.Parameters[0].Value, 0);
                        Item1Value = ConvertToInt(alg.ImageFunctionElement.Parameters[1].Value, 1);
                        Item2Value = ConvertToInt(alg.ImageFunctionElement.Parameters[2].Value, 2);
                        Item3Value = ConvertToInt(alg.ImageFunctionElement.Parameters[3].Value, 3);

                        // Parameter index 0 is read as WL and index 1 as WW, as in LoadOptionInfo.
                        WLValue = alg.ImageFunctionElement.WindowLevelGradeParameters[0].Value;
                        WWValue = alg.ImageFunctionElement.WindowLevelGradeParameters[1].Value;
                        break;
                    }
                }
                this.RaisePropertyChanged("SelectedStyle");
            }
        }

        /// <summary>
        /// This is the inverse of the scaling in the Item setters. For example, type 0 with 0.8
        /// gives (0.8 - 0.5) * 10 = 3. The result is rounded to the nearest step, so float error
        /// (2.9999) still gives 3.
        /// </summary>
        private int ConvertToInt(float value, int paramType)
        {
            switch (paramType)
            {
                case 0:
                    return (int)Math.Round((value - 0.5) * 10);
                case 1:
                    return (int)Math.Round((value - 1) / 0.15);
                case 2:
                    return (int)Math.Round((value - 1) / 0.2);
                case 3:
                    return (int)Math.Round((value - 0.1) * 10) + 1;
                default:
                    return 0;
            }
        }

        #region Command

        public ICommand JumpButtonCommand { get; set; }
        void OnJump(object arg)
        {
            // ImageProcessBack leaves the panel through a CommandInfoEvent, while the other two
            // ids swap which of the main and advanced panels is visible; unknown ids do nothing,
            // and arg must not be null because ToString is called on it.
            string id = arg.ToString().Trim();
            switch (id)
            {
                case "ImageProcessBack":
                    //返回主菜单
                    _eventAggregator.GetEvent<Events.CommandInfoEvent>().Publish(new Events.CommandInfoEventArgs("ImageProcessBack", null));
                    break;
                case "AdvanceProcessBack":
                    ImageProcessPanelVisibility = Visibility.Visible;
                    AdvanceProcessPanelVisibility = Visibility.Collapsed;
                    break;
                case "ToAdvanceProcess":
                    ImageProcessPanelVisibility = Visibility.Collapsed;
                    AdvanceProcessPanelVisibility = Visibility.Visible;
                    break;
            }
        }

        public ICommand PresetEffectCommand { get; set; }
        void OnPresetEffect(object arg)
        {

            BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction imageFunc = null;
            // Each preset maps to a fixed position in _recordAlgorithmStyle, which follows the
            // template order from LoadOptionInfo, not to a style name; positions up to 5 are read,
            // so fewer than six records makes the lookup throw ArgumentOutOfRangeException.
            string id = arg.ToString().Trim();
            switch (id)
            {
                case "Balance":
                    //平衡
                    imageFunc = _recordAlgorithmStyle[0].ImageFunctionElement;
                    break;
                case "HighContrast":
                    //高对比
                    imageFunc = _recordAlgorithmStyle[3].ImageFunctionElement;
                    break;
                case "SoftTissue":
                    //软组织
                    imageFunc = _recordAlgorithmStyle[5].ImageFunctionElement;
                    break;
                case "Bones":
                    //骨骼
                    imageFunc = _recordAlgorithmStyle[1].ImageFunctionElement;
                    break;
                case "LUT":
                    //LUT
                    imageFunc = _recordAlgorithmStyle[4].ImageFunctionElement;
                    break;
                case "Custom":
                    //自定义
                    imageFunc = _recordAlgorithmStyle[2].ImageFunctionElement;
                    break;
            }

            if (imageFunc != null)
            {
                // The first four parameters use the same inverse scaling as SelectedStyle, index 4
                // is taken as is to match Item4Value, and WL and WW come from indexes 0 and 1.
                Item0Value = ConvertToInt(imageFunc.Parameters[0].Value, 0);
                Item1Value = ConvertToInt(imageFunc.Parameters[1].Value, 1);
                Item2Value = ConvertToInt(imageFunc.Parameters[2].Value, 2);
                Item3Value = ConvertToInt(imageFunc.Parameters[3].Value, 3);

                Item4Value = imageFunc.Parameters[4].Value;

                WLValue = imageFunc.WindowLevelGradeParameters[0].Value;
                WWValue = imageFunc.WindowLevelGradeParameters[1].Value;
            }
        }


        public ICommand BrightnessContrastCommand { get; set; }
        void OnBrightnessContrast(object arg)
        {
            // Contrast maps to window width and brightness to window level; this argument is not
            // trimmed, so the ids must match exactly.
            string id = arg.ToString();
            switch (id)
            {
                case "DecreaseContrast":
                    IncreaseOrDecrease("WW", false);
                    break;
                case "IncreaseContrast":
                    IncreaseOrDecrease("WW", true);
                    break;
                case "DecreaseBrightness":
                    IncreaseOrDecrease("WL", false);
                    break;
                case "IncreaseBrightness":
                    IncreaseOrDecrease("WL", true);
                    break;
            }
        }

        public ICommand SaveOrResetCommand { get; set; }
        void OnSaveOrReset(object arg)
        {
            string id = arg.ToString().Trim();
            switch (id)
            {
                // Save only publishes the current exam on CommandInfoEvent; nothing is written by
                // this class itself.
                case "Save":
                    //保存当前图像处理设置
                    _eventAggregator.GetEvent<Events.CommandInfoEvent>().Publish(new Events.CommandInfoEventArgs("SaveCurrentImage", _currentExam));

                    break;
                case "Reset":
                    //返回图像默认处理值（重置）
                    Hashtable table = JsonConvert.DeserializeObject<Hashtable>(_defaultSetting);
                    // Reset sends the JSON captured at load straight to the control, then converts
                    // its keys and rebuilds ProcessParameterData from it; the Item, WW, WL and
                    // selection properties keep their current values.
                    if (table != null)
                    {
                        _viewControl.Process(table);

                        string jsonstring = ChangeJsonString(_defaultSetting, TransformMode.ForJsonToObject);
                        this.ProcessParameterData = JsonConvert.DeserializeObject<ProcessParameterData>(jsonstring);
                    }
                    break;
            }
        }

        /// <summary>
        /// IncreaseCommand and DecreaseCommand take the property name as parameter: Item0 to Item4,
        /// WW or WL.
        /// </summary>
        public ICommand IncreaseCommand { get; set; }
        void OnIncrease(object arg)
        {
            IncreaseOrDecrease(arg.ToString().Trim(), true);
        }

        public ICommand DecreaseCommand { get; set; }
        void OnDecrease(object arg)
        {
            IncreaseOrDecrease(arg.ToString().Trim(), false);
        }

        #endregion

        #endregion

        #region private

        /// <summary>
        /// Every command is a DelegateCommand built without a CanExecute delegate, so each can run
        /// at any time; they are created in the constructor before the event subscription.
        /// </summary>
        private void LoadCommand()
        {
            JumpButtonCommand = new DelegateCommand<object>(OnJump);
            PresetEffectCommand = new DelegateCommand<object>(OnPresetEffect);
            BrightnessContrastCommand = new DelegateCommand<object>(OnBrightnessContrast);
            SaveOrResetCommand = new DelegateCommand<object>(OnSaveOrReset);
            IncreaseCommand = new DelegateCommand<object>(OnIncrease);
            DecreaseCommand = new DelegateCommand<object>(OnDecrease);
        }

        /// <summary>
        /// Order matters: the view control and option lists must exist before ProcessParameterData
        /// is set, and ProcessParameterData must exist before SelectedAlgorithm, SelectedLUT and
        /// SelectedStyle, whose setters write into it and refresh the image.
        /// </summary>
        private void OnReceivedMessageCommand(Events.NotifyLoadEventArgs args)
        {
            // ViewName is compared after Trim, so it must not be null.
            if (args.ViewName.Trim() == "ProcessMainPanelView")
            {
                ImageProcessPanelVisibility = Visibility.Visible;
                AdvanceProcessPanelVisibility = Visibility.Collapsed;

                if (_viewControl == null)
                {
                    _viewControl = _imageControlManager.GetImageControl(_viewControlName);
                }

                // If ParamInfo is not an ImageViewItem, _currentExam becomes null and
                // LoadOptionInfo skips, leaving the lists and limits from the previous load.
                _currentExam = args.ParamInfo as Model.ImageViewItem;

                //加载图像处理可设置的信息，包括算法、Style等。
                LoadOptionInfo(_currentExam);

                //加载所选图像当前参数设置
                string jsonstring = _viewControl.GetProcessParam();//获取当前图像的处理参数

                // Stored before key conversion so Reset can pass it back to the control unchanged.
                _defaultSetting = jsonstring;

                //将处理参数json转换为对象
                jsonstring = ChangeJsonString(jsonstring, TransformMode.ForJsonToObject);

                this.ProcessParameterData = Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessParameterData>(jsonstring);

                // Setting the algorithm fills StyleCollection, which the style selection below
                // reads.
                SelectedAlgorithm = this.ProcessParameterData.FunctionName;

                SelectedLUT = this.ProcessParameterData.VOILUTFunction;

                //默认选中当前算法的第一个Style
                if (StyleCollection != null && StyleCollection.Count > 0)
                {
                    // Selecting the first style can replace the loaded __Number__0 to __Number__3
                    // values and the WL and WW shifts with that style's template values, wherever
                    // a slider value changes.
                    SelectedStyle = StyleCollection[0];
                }
            }
        }

        /// <summary>
        /// Rebuilds the algorithm list, the per-template style records and the WW and WL limits for
        /// the exam's procedure view and acquisition mode. Null input leaves everything as it was,
        /// and the argument is cast to ImageViewItem and dereferenced, so any other non-null type
        /// throws.
        /// </summary>
        private void LoadOptionInfo(object objectinfo)
        {
            if (objectinfo != null)
            {
                BELROREL.DIOS.Modules.ImageView.Model.ImageViewItem viewItem = objectinfo as Model.ImageViewItem;

                string procedureViewId = viewItem.AcquisitionView.ProcedureViewId;
                string acqMode = viewItem.View.AcquisitionMode;

                //获取协议配置
                List<BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.AcqModeProcessingTemplate> lib = _templateService.GetProcedureViewProcessingTemplates(procedureViewId, acqMode);

                // Fills the backing field directly, so there is no change notification until
                // AlgorithmCollection is assigned below.
                _algorithmCollection = new List<string>();
                _recordAlgorithmStyle = new List<AlgorithmStyle>();
                _recordCurveType = new List<CurveType>();
                //用于记录获取算法、组织和参数
                foreach (var element in lib)
                {
                    // One ImageFunction config is fetched per template; its Parameters and
                    // WindowLevelGradeParameters are what SelectedStyle and OnPresetEffect read
                    // later.
                    var elementConfig = _templateService.GetAcqModeProcessingConfig<BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction>(element.Id, string.Empty);

                    // An algorithm appears once in AlgorithmCollection even when several templates
                    // share it, while _recordAlgorithmStyle keeps one entry per template, so an
                    // algorithm with three styles gives three records.
                    if (AlgorithmCollection.Contains(element.FunctionName) == false)
                    {
                        AlgorithmCollection.Add(element.FunctionName);
                    }
                    _recordAlgorithmStyle.Add(new AlgorithmStyle(element.FunctionName, element.ImageStyle, elementConfig));
                    //图像
                    _recordCurveType.Add(new CurveType(element.FunctionName, elementConfig));
                }

                AlgorithmCollection = _algorithmCollection;

                //获取当前影像协议的默认影像处理参数
                var imgFunc = _templateService.GetDefaultImageFunctionParameter(procedureViewId, acqMode);

                // Item steps are fixed at 1 because the Item values are whole slider positions
                // that their setters scale.
                Item0Step = 1;
                Item1Step = 1;
                Item2Step = 1;
                Item3Step = 1;
                Item4Step = 1;

                // Index 0 gives the WL limits and index 1 gives the WW limits. Min and Max are
                // only published here; the step handlers do not clamp to them.
                WWMin = imgFunc.WindowLevelGradeParameters[1].Min;
                WWMax = imgFunc.WindowLevelGradeParameters[1].Max;
                WWStep = imgFunc.WindowLevelGradeParameters[1].Step;

                WLMin = imgFunc.WindowLevelGradeParameters[0].Min;
                WLMax = imgFunc.WindowLevelGradeParameters[0].Max;
                WLStep = imgFunc.WindowLevelGradeParameters[0].Step;
            }
        }

        private void RefreshImage()
        {
            // Serializes ProcessParameterData, renames __Number__0 to __Number__4 back to 0 to 4,
            // parses the result into a Hashtable and passes it to the control; a null table skips
            // the call.
            string param = JsonConvert.SerializeObject(this.ProcessParameterData);

            param = ChangeJsonString(param, TransformMode.ForObjectToJson);

            Hashtable table = JsonConvert.DeserializeObject<Hashtable>(param);
            if (table != null)
            {
                _viewControl.Process(table);
            }

        }

        /// <summary>
        /// 修改{"##":123,"__Number__##":156}中的文件格式
        /// </summary>
        /// <param name="targetjson"></param>
        /// <param name="targetmode"></param>
        /// <returns></returns>
        private string ChangeJsonString(string targetjson, TransformMode targetmode)
        {
            // Only the quoted-key pattern for digits 0 to 4 is replaced: ForJsonToObject turns
            // "2": into "__Number__2": and ForObjectToJson turns it back. The replacement is plain
            // text, so a match anywhere in the JSON is rewritten, while a key such as "10": is
            // left alone because the quote must sit directly before the digit.
            int modenum = 5;
            string formerstring = "\"#\":";
            string latterstring = "\"__Number__#\":";
            if (targetmode == TransformMode.ForObjectToJson)
            {
                formerstring = "\"__Number__#\":";
                latterstring = "\"#\":";
            }
            for (int i = 0; i < modenum; i++)
            {
                targetjson = targetjson.Replace(formerstring.Replace("#", i.ToString()), latterstring.Replace("#", i.ToString()));
            }
            return targetjson;
        }

        /// <summary>
        /// 参数增加减少
        /// </summary>
        private void IncreaseOrDecrease(string item, bool isincr)
        {
            // Adds or subtracts the item's step and assigns through the property setter, so
            // scaling, truncation and refresh there apply; with a step of 0, before LoadOptionInfo
            // sets the steps, the value is unchanged and nothing refreshes. Unknown names are
            // ignored.
            switch (item)
            {

                case "Item0":
                    if (isincr)
                    {
                        // Example: Item0 at 3 with step 1 becomes 4, which the setter turns into
                        // 0.9 in __Number__0.
                        Item0Value = Item0Value + Item0Step;
                    }
                    else
                    {
                        Item0Value = Item0Value - Item0Step;
                    }
                    break;
                case "Item1":
                    if (isincr)
                    {
                        Item1Value = Item1Value + Item1Step;
                    }
                    else
                    {
                        Item1Value = Item1Value - Item1Step;
                    }
                    break;
                case "Item2":
                    if (isincr)
                    {
                        Item2Value = Item2Value + Item2Step;
                    }
                    else
                    {
                        Item2Value = Item2Value - Item2Step;
                    }
                    break;
                case "Item3":
                    if (isincr)
                    {
                        Item3Value = Item3Value + Item3Step;
                    }
                    else
                    {
                        Item3Value = Item3Value - Item3Step;
                    }
                    break;
                case "Item4":
                    if (isincr)
                    {
                        Item4Value = Item4Value + Item4Step;
                    }
                    else
                    {
                        Item4Value = Item4Value - Item4Step;
                    }
                    break;
                case "WW":
                    if (isincr)
                    {
                        WWValue = WWValue + WWStep;
                    }
                    else
                    {
                        WWValue = WWValue - WWStep;
                    }
                    break;
                case "WL":
                    if (isincr)
                    {
                        WLValue = WLValue + WLStep;
                    }
                    else
                    {
                        WLValue = WLValue - WLStep;
                    }
                    break;
            }
        }

        /// <summary>
        /// ForJsonToObject is used before deserializing JSON read from the control, and
        /// ForObjectToJson before sending serialized parameters to it.
        /// </summary>
        private enum TransformMode
        {
            ForJsonToObject,
            ForObjectToJson
        }

        #endregion
    }


    /// <summary>
    /// 预设效果的Item
    /// </summary>
    public class PresetEffectItem
    {
        /// <summary>
        /// Value is the id passed to PresetEffectCommand and Text the label displayed for it.
        /// </summary>
        public PresetEffectItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }

        public string Value { get; set; }

        public bool IsSelected { get; set; }
    }


    /// <summary>
    /// 算法及样式
    /// </summary>
    public class AlgorithmStyle
    {
        /// <summary>
        /// One record per processing template; SelectedStyle matches on AlgorithmName and
        /// StyleName, and OnPresetEffect reads records by position.
        /// </summary>
        public AlgorithmStyle(string algname, string styname, BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction imgfunc)
        {
            AlgorithmName = algname;
            StyleName = styname;
            ImageFunctionElement = imgfunc;
        }
        public string AlgorithmName { get; set; }
        public string StyleName { get; set; }
        public BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction ImageFunctionElement { get; set; }
    }

    /// <summary>
    /// 图像
    /// </summary>
    public class CurveType
    {
        /// <summary>
        /// LoadOptionInfo adds one of these per template, alongside the matching AlgorithmStyle
        /// record and with the same config.
        /// </summary>
        public CurveType(string algname, BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction imgfunc)
        {
            AlgorithmName = algname;
            ImageFunctionElement = imgfunc;
        }
        public string AlgorithmName { get; set; }
        public BELROREL.DIOS.Modality.ProtocolService.Model.Resources.Protocol.ImageFunction ImageFunctionElement { get; set; }
    }

}
