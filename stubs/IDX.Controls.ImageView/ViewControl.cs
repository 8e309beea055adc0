// Stand-in for the image viewer control (IDX.Controls.ImageView.ViewControl), a renderer that is not
// rebuilt: it shows the names of the files its bound composition shows and selects the image it
// shows (its SOP instance UID is the file's name), keeps the layout, the fit-in-shutter flag and
// each shown image's processing parameters, saves through the composition, raises its change
// events, and logs the functions it is asked to apply. The linear measure leaves a selected caliper
// on a shown image until Clear, Reset or new images; no geometry is computed.
using IDX.Commons.Dictionary.Measurements;
using IDX.Commons.Dictionary.Measurements.ROIItems;
using IDX.Commons.Enums;
using IDX.IMC.Engine.Container;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace IDX.Controls.ImageView
{
    public class ViewControl : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ViewControl));
        private readonly TextBlock _fileNames = new TextBlock();
        // Each shown image's processing parameters (JSON in the engine's shape) by SOP instance UID.
        private readonly Dictionary<string, string> _processParams = new Dictionary<string, string>();
        private IMCComposition _composition;
        // The caliper the linear measure leaves selected, null when there is none.
        private ROIItem _selectedROIItem;

        public ViewControl()
        {
            Content = _fileNames;
            ImageLayoutString = "STANDARD\\1,1";
        }

        public event EventHandler<string> ImageBoxDoubleClicked;
        public event EventHandler<string> ImageLayoutChanged;
        public event EventHandler<string> SelectedImageChanged;

        public string ImageLayoutString { get; private set; }
        public string SelectedSOPInstanceUID { get; private set; }
        public bool FitInShutterEnbaled { get; set; }

        public void BindingIMCComposition(IMCComposition composition)
        {
            if (_composition != null)
                _composition.LoadedFilesChanged -= OnLoadedFilesChanged;
            _composition = composition;
            IMCComposition.Bound = composition;
            if (_composition != null)
                _composition.LoadedFilesChanged += OnLoadedFilesChanged;
            OnLoadedFilesChanged(this, EventArgs.Empty);
        }

        public void Clear()
        {
            if (_composition != null)
                _composition.Clear();
        }

        /// <summary>
        /// The viewer checks the images it shows.
        /// </summary>
        public List<string> GetCheckedSOPInstanceUIDList()
        {
            return ShownFiles().Select(Path.GetFileNameWithoutExtension).ToList();
        }

        /// <summary>
        /// The selected image's processing parameters, "{}" when it has none.
        /// </summary>
        public string GetProcessParam()
        {
            string param;
            return SelectedSOPInstanceUID != null && _processParams.TryGetValue(SelectedSOPInstanceUID, out param) ? param : "{}";
        }

        public ROIItem GetSelectedROIItem()
        {
            return _selectedROIItem;
        }

        public string GetSelectedSOPInstanceUID()
        {
            return SelectedSOPInstanceUID;
        }

        public bool HasShapeOutShutter()
        {
            return false;
        }

        public void Process(Hashtable processParameters)
        {
            if (SelectedSOPInstanceUID != null)
                _processParams[SelectedSOPInstanceUID] = JsonConvert.SerializeObject(processParameters);
        }

        /// <summary>
        /// The composition writes the selected image to the file named in the save parameters.
        /// </summary>
        public bool Save(Hashtable saveParameters)
        {
            string selectedFile = ShownFiles().FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == SelectedSOPInstanceUID);
            return _composition != null && _composition.Save(selectedFile, saveParameters);
        }

        public void SetFunction(ButtonFunctions function, object parameter)
        {
            _logger.Info("SetFunction(function, parameter): " + function + ", " + parameter);
            if (function == ButtonFunctions.LinearityMeasure && ShownFiles().Count > 0)
                _selectedROIItem = new ROIItem { ROIType = ROIType.CALLIPER, ShapeJOSNString = JsonConvert.SerializeObject(new CalliperValue()) };
            else if (function == ButtonFunctions.Measurement_Clear || function == ButtonFunctions.Reset)
                _selectedROIItem = null;
        }

        /// <summary>
        /// A function applies only to a shown image.
        /// </summary>
        public bool SetFunction_CanExecute(ButtonFunctions function, object parameter)
        {
            return ShownFiles().Count > 0;
        }

        public void SetImageLayout(string layout)
        {
            if (layout == ImageLayoutString)
                return;
            ImageLayoutString = layout;
            ImageLayoutChanged?.Invoke(this, layout);
        }

        public void SetSelectedSOPInstanceUID(string sopInstanceUID)
        {
            if (sopInstanceUID == SelectedSOPInstanceUID)
                return;
            SelectedSOPInstanceUID = sopInstanceUID;
            SelectedImageChanged?.Invoke(this, sopInstanceUID);
        }

        public void SetWindowLevelOffSet(int windowWidthOffset, int windowLevelOffset)
        {
            _logger.Info("SetWindowLevelOffSet(windowWidthOffset, windowLevelOffset): " + windowWidthOffset + ", " + windowLevelOffset);
        }

        private List<string> ShownFiles()
        {
            return _composition == null ? new List<string>() : _composition.LoadedFiles;
        }

        /// <summary>
        /// Lists the shown files, reads the parameters of an image shown for the first time from
        /// the JSON file beside it, and selects the first shown image.
        /// </summary>
        private void OnLoadedFilesChanged(object sender, EventArgs e)
        {
            var files = ShownFiles();
            _selectedROIItem = null;
            _fileNames.Text = string.Join(Environment.NewLine, files.Select(Path.GetFileName));
            foreach (var file in files)
            {
                string sopInstanceUID = Path.GetFileNameWithoutExtension(file);
                string paramFile = Path.ChangeExtension(file, ".json");
                if (!_processParams.ContainsKey(sopInstanceUID) && File.Exists(paramFile))
                    _processParams[sopInstanceUID] = File.ReadAllText(paramFile);
            }
            SetSelectedSOPInstanceUID(files.Count == 0 ? null : Path.GetFileNameWithoutExtension(files[0]));
        }
    }
}
