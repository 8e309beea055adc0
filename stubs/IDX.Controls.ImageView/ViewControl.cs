// Stand-in for the image viewer control (IDX.Controls.ImageView.ViewControl), a renderer that is not
// rebuilt: it keeps the layout, the selected image, the last function, the fit-in-shutter flag and
// the processing parameters, raises its change events, and shows the names of the files its bound
// composition loaded.
using IDX.Commons.Dictionary.Measurements.ROIItems;
using IDX.Commons.Enums;
using IDX.IMC.Engine.Container;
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
        private readonly TextBlock _fileNames = new TextBlock();
        private IMCComposition _composition;
        private string _processParam = "{}";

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

        /// <summary>
        /// The function last set and its parameter (for RotateAnyDegree, the angle).
        /// </summary>
        public ButtonFunctions Function { get; private set; }
        public object FunctionParameter { get; private set; }

        /// <summary>
        /// The window width and level moved so far by SetWindowLevelOffSet.
        /// </summary>
        public int WindowWidthOffset { get; private set; }
        public int WindowLevelOffset { get; private set; }

        public void BindingIMCComposition(IMCComposition composition)
        {
            if (_composition != null)
                _composition.LoadedFilesChanged -= OnLoadedFilesChanged;
            _composition = composition;
            if (_composition != null)
                _composition.LoadedFilesChanged += OnLoadedFilesChanged;
            OnLoadedFilesChanged(this, EventArgs.Empty);
        }

        public void Clear()
        {
            SelectedSOPInstanceUID = null;
            Function = ButtonFunctions.None;
            FunctionParameter = null;
        }

        /// <summary>
        /// The viewer checks the image it shows.
        /// </summary>
        public List<string> GetCheckedSOPInstanceUIDList()
        {
            return SelectedSOPInstanceUID == null ? new List<string>() : new List<string> { SelectedSOPInstanceUID };
        }

        public string GetProcessParam()
        {
            return _processParam;
        }

        /// <summary>
        /// No shape is drawn on this stand-in, so none is selected.
        /// </summary>
        public ROIItem GetSelectedROIItem()
        {
            return null;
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
            _processParam = JsonConvert.SerializeObject(processParameters);
        }

        public bool Save(Hashtable saveParameters)
        {
            return _composition != null && _composition.LoadedFiles.Count > 0;
        }

        public void SetFunction(ButtonFunctions function, object parameter)
        {
            Function = function;
            FunctionParameter = parameter;
        }

        /// <summary>
        /// A function applies only to a loaded image.
        /// </summary>
        public bool SetFunction_CanExecute(ButtonFunctions function, object parameter)
        {
            return _composition != null && _composition.LoadedFiles.Count > 0;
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
            WindowWidthOffset += windowWidthOffset;
            WindowLevelOffset += windowLevelOffset;
        }

        private void OnLoadedFilesChanged(object sender, EventArgs e)
        {
            var files = _composition == null ? new List<string>() : _composition.LoadedFiles;
            _fileNames.Text = string.Join(Environment.NewLine, files.Select(Path.GetFileName));
        }
    }
}
