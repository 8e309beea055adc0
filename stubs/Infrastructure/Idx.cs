// Stand-ins for the maker's imaging libraries (IDX.Commons.*, IDX.IMC.Engine.Container,
// BELROREL.IDX.Controlers.Marks.Config, VALNORIX.Commons.Enums). The imaging engine is not rebuilt:
// IMCComposition shows the files it was asked to load until Clear and saves the shown image to the
// file named, and the bus discovery finds no bus on this machine. Logging goes to log4net, JSON to
// Newtonsoft.Json and the mark drawing to System.Drawing.
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;

namespace IDX.Commons.Dictionary
{
    public class SerializeBase<T>
    {
        public static T Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace IDX.Commons.Dictionary.Measurements
{
    public class CalliperValue
    {
    }
}

namespace IDX.Commons.Dictionary.Measurements.ROIItems
{
    public enum ROIType
    {
        CALLIPER
    }

    public class ROIItem
    {
        public ROIType ROIType { get; set; }
        public string ShapeJOSNString { get; set; }
    }
}

namespace IDX.Commons.Enums
{
    /// <summary>
    /// The viewer's tools and functions, as ViewControl.SetFunction takes them.
    /// </summary>
    public enum ButtonFunctions
    {
        None,
        RotateAntiClockwise,
        RotateClockwise,
        FlipHorizontal,
        FlipVertical,
        RotateDegree,
        RotateAnyDegree,
        Zoom,
        MagnifyingGlass,
        Pan,
        FullSizeFitWindow,
        PixelToPixel,
        Shutter,
        AxisSrf,
        Measurement_Shutter,
        Measurement_ShutterClear,
        Measurement_SelectRegion,
        Measurement_Mask,
        Measurement_MaskClear,
        Measurement_Clear,
        Measurement_Calibration,
        Invert,
        Reset,
        Pointer,
        Mark_SelectorBySelected,
        LinearityMeasure,
        AngularMeasure
    }
}

namespace IDX.Commons.Logger
{
    public class LogHelper
    {
        private readonly ILog _log;

        public LogHelper(ILog log)
        {
            _log = log;
        }

        public void Info(string category, string message)
        {
            _log.Info(string.IsNullOrEmpty(category) ? message : "[" + category + "] " + message);
        }
    }

    public static class LogFactory
    {
        public static LogHelper LogHelper { get; private set; } = new LogHelper(LogManager.GetLogger("IDX"));

        public static LogHelper GetLogger(string loggerName)
        {
            LogHelper = new LogHelper(LogManager.GetLogger(loggerName));
            return LogHelper;
        }
    }
}

namespace IDX.Commons.Setting
{
    public static class DefaultSetting
    {
        public static string IMM_BusID { get; set; }
        public static string IPAddress { get; set; }
    }
}

namespace IDX.Commons.ZeroConfig
{
    public class IMSQueryResult
    {
        public List<string> LIST_BUSID_IMM { get; set; } = new List<string>();
    }

    /// <summary>
    /// Discovery of the imaging bus: there is none on this machine, so every query answers with no
    /// bus.
    /// </summary>
    public class IMMZeroConfig
    {
        public IMSQueryResult Get(string ipAddress)
        {
            return new IMSQueryResult();
        }
    }
}

namespace IDX.IMC.Engine.Container
{
    /// <summary>
    /// The imaging engine's composition: it shows the DICOM files it is asked to load until Clear,
    /// and "Save" writes the first image it shows to the file named in the save parameters; the
    /// other calls are logged.
    /// </summary>
    public class IMCComposition
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(IMCComposition));

        public IMCComposition(uint appId)
        {
            AppID = appId;
            LoadedFiles = new List<string>();
        }

        /// <summary>
        /// The composition the viewer is bound to; the processing server hands its results to it.
        /// </summary>
        public static IMCComposition Bound { get; set; }

        public uint AppID { get; private set; }

        public List<string> LoadedFiles { get; private set; }

        public event EventHandler LoadedFilesChanged;

        public object Call(string componentName, string methodName, object[] parameters)
        {
            _logger.Info("Call(componentName, methodName, parameters): " + componentName + "." + methodName);
            switch (methodName)
            {
                case "LoadDicomFile":
                    LoadedFiles = new List<string> { (string)parameters[1] };
                    break;
                case "LoadDicomFileList":
                    LoadedFiles = File.ReadAllLines((string)parameters[1]).Where(l => l.Trim() != "").ToList();
                    break;
                case "Save":
                    return Save(LoadedFiles.FirstOrDefault(), (Hashtable)parameters[3]);
                default:
                    return true;
            }
            LoadedFilesChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void Clear()
        {
            LoadedFiles = new List<string>();
            LoadedFilesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the shown image to SaveFileList.DCM_PRESENTATION_WWWL.FileName; false when no
        /// image or no file is named or the write fails.
        /// </summary>
        public bool Save(string shownFile, Hashtable saveParameters)
        {
            var saveFileList = saveParameters["SaveFileList"] as JObject;
            string fileName = (string)saveFileList?["DCM_PRESENTATION_WWWL"]?["FileName"];
            if (string.IsNullOrEmpty(shownFile) || string.IsNullOrEmpty(fileName))
                return false;
            try
            {
                File.WriteAllBytes(fileName, File.ReadAllBytes(shownFile));
                return true;
            }
            catch (IOException ex)
            {
                _logger.Info("Save(shownFile, saveParameters): " + ex.Message);
                return false;
            }
        }
    }
}

namespace BELROREL.IDX.Controlers.Marks.Config
{
    public class DefaultMarkItem
    {
        public string MarkImageFileName { get; set; }
    }

    public class MarkItem
    {
        public MarkItem()
        {
            DefaultMarkItemObject = new DefaultMarkItem();
        }

        public DefaultMarkItem DefaultMarkItemObject { get; private set; }
        public string MarkName { get; set; }
        public string MenuImageFileName { get; set; }

        /// <summary>
        /// Draws the text in black on a white bitmap just large enough to hold it.
        /// </summary>
        public Bitmap CreateDefaultMarkItem(string text, Font font)
        {
            SizeF size;
            using (var measure = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(measure))
            {
                size = graphics.MeasureString(text, font);
            }
            var bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height)));
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, font, Brushes.Black, 0, 0);
            }
            return bitmap;
        }
    }

    public static class Setting
    {
        /// <summary>
        /// The marks' image folder, ending in a separator: the setting "MarkImagePath", else Marks
        /// in the base directory. Its Temp folder, where new marks are drawn, is made when missing.
        /// </summary>
        public static string MarkImagePath
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["MarkImagePath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Marks");
                Directory.CreateDirectory(Path.Combine(folder, "Temp"));
                return folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }
    }
}

namespace VALNORIX.Commons.Enums
{
    public enum ModalityType
    {
        DirectRadiography,
        Rf
    }
}
