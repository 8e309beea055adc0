/*
 * Backs one image thumbnail in the image view. It wraps a View, that view's first image and
 * acquisition context, and the owning Work, and exposes their values as bindable properties with
 * change notifications. Most technique properties read and write the acquisition context captured
 * when View is assigned; image properties go to View.Images[0], and weight and length go to Work.
 * For that reason View and Work must be set before those members are used. Setting ImagePath
 * produces the thumbnail bitmap, GetAPR copies the technique values into an APR, and CompareTo
 * orders items by body part order, procedure order, then view description.
 */
using BELROREL.DIOS.Modality.AcquisitionService.Model;
using BELROREL.DIOS.Modality.StudyService.Model.Study;
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using System;
using System.Configuration;
using System.Windows;
using BELROREL.DIOS.Api.Devices;
using System.Windows.Media.Imaging;

namespace BELROREL.DIOS.Modules.ImageView.Model
{
    /// <summary>
    /// 每张图像的小视图对应的数据对象
    /// </summary>
    public class ImageViewItem : NotificationObject, IComparable<ImageViewItem>
    {
        /// <summary>
        /// 自动投照上下文
        /// </summary>
        private AcquisitionContext _viewAcquisitionContext;

        /// <summary>
        /// 操作提示
        /// </summary>
        public string _instruction;

        /// <summary>
        /// 图像路径
        /// </summary>
        private string _imagePath;

        /// <summary>
        /// 图像
        /// </summary>
        private BitmapImage _image;

        /// <summary>
        /// 入射量（mGy)
        /// </summary>
        private string _fpdEntryDose;

        /// <summary>
        /// fpdEntryDose入射量（mGy）是否显示更新
        /// </summary>
        private Visibility _fpdEntryDoseVisible;

        /// <summary>
        /// 视野对象
        /// </summary>
        private View _view = null;

        /// <summary>
        /// 是否可用
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// 是否选中状态
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// First sort key in CompareTo; lower values sort earlier.
        /// </summary>
        private int _bodyPartOrder;

        /// <summary>
        /// Second sort key, used only when the body part orders are equal.
        /// </summary>
        private int _procedureOrder;

        /// <summary>
        /// 视野大引导图
        /// </summary>
        private string _viewBigIconName;

        /// <summary>
        /// 视野参考图
        /// </summary>
        private string _viewCoachName;

        /// <summary>
        /// 视野小备选图
        /// </summary>
        private string _viewIconName;

        /// <summary>
        /// 投照体位
        /// </summary>
        private string _viewPosition;

        /// <summary>
        /// 投照方式
        /// </summary>
        private string _procedureType = null;

        /// <summary>
        /// Plain backing fields for the string properties below; they stay null until assigned.
        /// </summary>
        private string _modality = null;

        private string _appID = null;

        private string _acquisitionAppType = null;

        private string _acquisitionMode = null;

        /// <summary>
        /// Stored on the View itself rather than in this item, so the value is shared with anything
        /// else holding the same View. It is also the last sort key in CompareTo.
        /// </summary>
        public string ExamDescription
        {
            get
            {
                return View.ViewDescription;
            }
            set
            {
                if ((View.ViewDescription != value))
                {
                    View.ViewDescription = value;
                    RaisePropertyChanged("ExamDescription");
                }
            }
        }

        private AcquisitionView _acquisitionView;

        public AcquisitionView AcquisitionView
        {
            get
            {
                return _acquisitionView;
            }
            set
            {
                // Compares by reference, so assigning a different record with equal content still
                // notifies.
                if (!ReferenceEquals(_acquisitionView, value))
                {
                    _acquisitionView = value;
                    RaisePropertyChanged("AcquisitionView");
                }
            }
        }


        /// <summary>
        /// 投照技术参数
        /// </summary>
        public string TechDescription
        {
            get
            {
                // Always rebuilt from KV and MAS, e.g. KV 70 and MAS 10 give "KV=70, mAs=10". The
                // KV and MAS setters raise this property's notification.
                return string.Format("KV={0}, mAs={1}", KV, MAS);
            }
            set
            {
                // The assigned value is ignored; setting only re-raises the notification so
                // bindings read the text again.
                RaisePropertyChanged("TechDescription");
            }
        }

        /// <summary>
        /// 操作提示
        /// </summary>
        public string Instruction
        {
            get
            {
                return _instruction;
            }
            // Stores the text without raising a change notification, unlike most setters here.
            set
            {
                if ((_instruction != value))
                {
                    _instruction = value;
                }
            }
        }

        /// <summary>
        /// 图像路径
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            // Notifies only when the path changes, but reloads the bitmap on every non-empty
            // assignment, including the same path again. A null or empty path keeps the current
            // Image.
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    RaisePropertyChanged("ImagePath");
                }
                // 读取图像
                if (!string.IsNullOrEmpty(_imagePath))
                {
                    try
                    {

                        BitmapImage tmpBitMapImage = new BitmapImage();
                        tmpBitMapImage.BeginInit();
                        // The path must be absolute; a relative path throws here.
                        tmpBitMapImage.UriSource = new Uri(_imagePath, UriKind.Absolute);
                        //DecodePixelWidth设置缩放宽度
                        tmpBitMapImage.DecodePixelWidth = 200;
                        // Only the width is fixed at 200 pixels, so the height scales to keep the
                        // aspect ratio, e.g. a 2000 x 2500 image decodes to 200 x 250.
                        tmpBitMapImage.EndInit();
                        Image = tmpBitMapImage;
                    }
                    catch (Exception)
                    {
                        // Errors raised while setting up the bitmap are passed on unchanged to
                        // whoever assigned the path.
                        throw;
                    }
                }

            }
        }

        /// <summary>
        /// 图像
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return _image;
            }
            // Notifies on every assignment, even of the same bitmap.
            set
            {
                _image = value;
                RaisePropertyChanged("Image");
            }
        }

        /// <summary>
        /// 图像状态
        /// </summary>
        public string ImageStatus
        {
            get
            {
                // Returns an empty string when the view has no images instead of failing.
                return View.Images == null || View.Images.Count == 0 ? string.Empty : View.Images[0].ImageStatus;
            }
            set
            {
                // With no images the value is dropped and no notification is raised.
                if (View.Images == null || View.Images.Count == 0)
                {
                    return;
                }
                View.Images[0].ImageStatus = value;
                RaisePropertyChanged("ImageStatus");
            }
        }

        public string ImageID
        {
            get
            {
                // Unlike ImageStatus, this assumes at least one image and throws on an empty list.
                return View.Images[0].ImageID;
            }
            set
            {
                View.Images[0].ImageID = value;
                RaisePropertyChanged("ImageID");
            }
        }

        /// <summary>
        /// 视野ID
        /// </summary>
        public string ViewID
        {
            get
            {
                return View.ViewID;
            }
        }

        /// <summary>
        /// Series实例号
        /// </summary>
        public string SeriesInstanceUID
        {
            get
            {
                return View.SeriesInstanceUID;
            }
        }

        /// <summary>
        /// 影像sop号（原始号)
        /// </summary>
        public string PrimarySopUID
        {
            get
            {
                return View.Images[0].PrimarySopUID;
            }

        }

        /// <summary>
        /// 影像sop号（曝光后产生的新号）
        /// </summary>
        public string SecondarySopUID
        {
            get
            {
                return View.Images[0].SecondarySopUID;
            }
            set
            {
                View.Images[0].SecondarySopUID = value;
            }
        }

        /// <summary>
        /// 是否已经发送给Review
        /// </summary>
        public bool HadSent
        {
            get
            {
                // Any non-empty SendStatus counts as sent, not only the text written by the
                // setter.
                return !string.IsNullOrEmpty(View.Images[0].SendStatus);
            }
            set
            {
                // Writes "sent" for true and an empty string for false, and raises no
                // notification.
                View.Images[0].SendStatus = value ? "sent" : "";
            }
        }

        /// <summary>
        /// 当前厚度
        /// </summary>
        public int CurrentThickness
        {
            get
            {
                // PatientThickness is nullable: a missing value throws, and the cast truncates,
                // e.g. 12.7 becomes 12.
                return (int)_viewAcquisitionContext.PatientThickness.Value;
            }
            set
            {
                _viewAcquisitionContext.PatientThickness = (float)value;
            }
        }

        /// <summary>
        /// 当前体重
        /// </summary>
        public int CurrentWeight
        {
            get
            {
                // Reads Work, so Work must be set first; a null weight throws and any fraction is
                // truncated.
                return (int)Work.Weight.Value;
            }
            set
            {
                Work.Weight = (float)value;
            }
        }

        /// <summary>
        /// 当前脚长
        /// </summary>
        public int CurrentLength
        {
            get
            {
                // Follows the same rules as CurrentWeight, applied to Work.Length.
                return (int)Work.Length.Value;
            }
            set
            {
                Work.Length = (float)value;
            }
        }

        /// <summary>
        /// 曝光方式
        /// </summary>
        public int ExposureMode
        {
            get
            {
                // Passes straight through to the acquisition context captured when View was set.
                return _viewAcquisitionContext.TechMode;
            }
            set
            {
                _viewAcquisitionContext.TechMode = value;
            }
        }

        /// <summary>
        /// AEC参数中当前的腔室
        /// </summary>
        public int AECChamberField
        {
            get
            {
                return _viewAcquisitionContext.AECField;
            }
            set
            {
                _viewAcquisitionContext.AECField = value;
            }
        }

        /// <summary>
        /// 当前的KV
        /// </summary>
        public float KV
        {
            get
            {
                return (float)_viewAcquisitionContext.KVP;
            }
            // Stores the value and notifies only on a change. It also notifies TechDescription,
            // because that text includes KV.
            set
            {
                if (_viewAcquisitionContext.KVP != value)
                {
                    _viewAcquisitionContext.KVP = value;
                    RaisePropertyChanged("KV");
                    RaisePropertyChanged("TechDescription");
                }
            }
        }

        /// <summary>
        /// 当前的MAS
        /// </summary>
        public float MAS
        {
            get
            {
                return (float)_viewAcquisitionContext.MAS;
            }
            // Same pattern as KV: a changed value also refreshes TechDescription.
            set
            {
                if (_viewAcquisitionContext.MAS != value)
                {
                    _viewAcquisitionContext.MAS = value;
                    RaisePropertyChanged("MAS");
                    RaisePropertyChanged("TechDescription");
                }
            }
        }

        /// <summary>
        /// 当前的MA
        /// </summary>
        public float MA
        {
            get
            {
                return (float)_viewAcquisitionContext.MA;
            }
            // The MA and MS setters write straight through and raise no notification.
            set
            {
                _viewAcquisitionContext.MA = value;
            }
        }

        /// <summary>
        /// 当前的MS
        /// </summary>
        public float MS
        {
            get
            {
                return (float)_viewAcquisitionContext.MS;
            }
            set
            {
                _viewAcquisitionContext.MS = value;
            }
        }

        /// <summary>
        /// 当前的焦点
        /// </summary>
        public short FocalSpot
        {
            get
            {
                // The focal spot is held as text. Convert.ToInt16 turns null into 0 and throws on
                // non-numeric text.
                return Convert.ToInt16(_viewAcquisitionContext.FocalSpot);
            }
            set
            {
                _viewAcquisitionContext.FocalSpot = value.ToString();
            }
        }

        /// <summary>
        /// 当前的密度
        /// </summary>
        public int Density
        {
            get
            {
                // The cast drops any fraction of the stored density.
                return (int)_viewAcquisitionContext.AECDensity;
            }
            set
            {
                _viewAcquisitionContext.AECDensity = value;
            }
        }

        /// <summary>
        /// 投照工作站ID
        /// </summary>
        public int WorkStationID
        {
            get
            {
                return _viewAcquisitionContext.WorkStationID;
            }
            set
            {
                _viewAcquisitionContext.WorkStationID = value;
            }
        }

        /// <summary>
        /// 入射量（mGy）
        /// </summary>
        public string FpdEntryDose
        {
            get
            {
                return _fpdEntryDose;
            }
            set
            {
                if (_fpdEntryDose != value)
                {
                    _fpdEntryDose = value;
                    RaisePropertyChanged("FpdEntryDose");
                }
            }
        }

        /// <summary>
        /// fpdEntryDose入射量（mGy）是否显示更新
        /// </summary>
        public Visibility FpdEntryDoseVisible
        {
            get
            {
                return _fpdEntryDoseVisible;
            }
            set
            {
                if (_fpdEntryDoseVisible != value)
                {
                    _fpdEntryDoseVisible = value;
                    RaisePropertyChanged("FpdEntryDoseVisible");
                }
            }
        }

        /// <summary>
        /// 是否已投照
        /// </summary>
        public bool IsExposed
        {
            get
            {
                // Case-sensitive match on EXPOSED; a null status counts as not exposed.
                return View.ExposeStatus != null && View.ExposeStatus.Equals("EXPOSED");
            }
        }

        /// <summary>
        /// 曝光状态
        /// </summary>
        public string ExposeStatus
        {
            get
            {
                return View.ExposeStatus;
            }
            // Writes the View directly without any notification, so IsExposed is not re-raised
            // either.
            set
            {
                View.ExposeStatus = value;
            }
        }


        /// <summary>
        /// 视野大引导图
        /// </summary>
        public string PositionGuideImagePath
        {
            get
            {
                // Builds BaseDirectory\Themes\{Theme}\ followed by the icon name minus its first
                // character, e.g. the name XIcons\a.png gives ...\Themes\<theme>\Icons\a.png. It
                // uses the Theme app setting, and an empty name gives an empty string.
                var theme = ConfigurationManager.AppSettings["Theme"];
                return string.IsNullOrEmpty(ViewBigIconName)
                    ? string.Empty
                    : AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + theme + "\\" + ViewBigIconName.Substring(1, ViewBigIconName.Length - 1);
            }
        }

        /// <summary>
        /// 视野参考图
        /// </summary>
        public string EffectReferenceImagePath
        {
            get
            {
                // Same construction as PositionGuideImagePath, applied to ViewCoachName.
                var theme = ConfigurationManager.AppSettings["Theme"];
                return string.IsNullOrEmpty(ViewCoachName)
                    ? string.Empty
                    : AppDomain.CurrentDomain.BaseDirectory + @"Themes\" + theme + "\\" + ViewCoachName.Substring(1, ViewCoachName.Length - 1);
            }
        }

        /// <summary>
        /// 视野号
        /// </summary>
        public View View
        {
            get
            {
                return _view;
            }
            // Assigning a view also captures its acquisition context, which the technique
            // properties use. A null view throws here, and no notification is raised.
            set
            {
                _view = value;
                _viewAcquisitionContext = _view.GetAcquisitionContext<AcquisitionContext>();
            }
        }

        /// <summary>
        /// Must be set before IsEnabled, CurrentWeight or CurrentLength is read.
        /// </summary>
        public Work Work { get; set; }

        /// <summary>
        /// 是否可用
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Enabled only for READYFORROOM or UNFINISHED studies, and only while the setter
                // has not turned it off.
                return _isEnabled && ((Work.StudyType == StudyType.READYFORROOM.ToString()) || (Work.StudyType == StudyType.UNFINISHED.ToString()));
            }
            // The notification follows only the stored flag; a change in Work.StudyType raises
            // nothing.
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// 是否选中状态
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// 图像类型。点位隔行以及3：2的显示（一般都取的是DetectorType这个Tag）
        /// </summary>
        public string ImageType
        {
            get
            {
                // Assumes the view has at least one image.
                return View.Images[0].ImageType;
            }
            set
            {
                View.Images[0].ImageType = value;
                RaisePropertyChanged("ImageType");
            }
        }

        /// <summary>
        /// 部位排列顺序
        /// </summary>
        public int BodyPartOrder
        {
            get
            {
                return _bodyPartOrder;
            }
            set
            {
                if (_bodyPartOrder != value)
                {
                    _bodyPartOrder = value;
                    RaisePropertyChanged("BodyPartOrder");
                }
            }
        }

        /// <summary>
        /// 检查排序(参照PatientTypeConfig->BodyParts->BodyPart->Procedures/Procedures中的Order）
        /// </summary>
        public int ProcedureOrder
        {
            get
            {
                return _procedureOrder;
            }
            set
            {
                if (_procedureOrder != value)
                {
                    _procedureOrder = value;
                    RaisePropertyChanged("ProcedureOrder");
                }
            }
        }

        /// <summary>
        /// 视野大引导图
        /// </summary>
        public string ViewBigIconName
        {
            get
            {
                return _viewBigIconName;
            }
            set
            {
                if (_viewBigIconName != value)
                {
                    _viewBigIconName = value;
                    RaisePropertyChanged("ViewBigIconName");
                }
            }
        }

        /// <summary>
        /// 视野参考图
        /// </summary>
        public string ViewCoachName
        {
            get
            {
                return _viewCoachName;
            }
            set
            {
                if (_viewCoachName != value)
                {
                    _viewCoachName = value;
                    RaisePropertyChanged("ViewCoachName");
                }
            }
        }

        /// <summary>
        /// 视野小备选图
        /// </summary>
        public string ViewIconName
        {
            get
            {
                return _viewIconName;
            }
            set
            {
                if (_viewIconName != value)
                {
                    _viewIconName = value;
                    RaisePropertyChanged("ViewIconName");
                }
            }
        }

        /// <summary>
        /// 投照体位
        /// </summary>
        public string ViewPosition
        {
            get
            {
                return _viewPosition;
            }
            set
            {
                if (_viewPosition != value)
                {
                    _viewPosition = value;
                    RaisePropertyChanged("ViewPosition");
                }
            }
        }

        /// <summary>
        /// 检查类型
        /// </summary>
        public string ProcedureType
        {
            get
            {
                return _procedureType;
            }
            set
            {
                if (_procedureType != value)
                {
                    _procedureType = value;
                    RaisePropertyChanged("ProcedureType");
                }
            }
        }

        public string Modality
        {
            get
            {
                return _modality;
            }
            set
            {
                if (_modality != value)
                {
                    _modality = value;
                    RaisePropertyChanged("Modality");
                }
            }
        }

        public string ApplicationID
        {
            get
            {
                return _appID;
            }
            set
            {
                if (_appID != value)
                {
                    _appID = value;
                    RaisePropertyChanged("ApplicationID");
                }
            }
        }

        public string AcquisitionAppType
        {
            get
            {
                return _acquisitionAppType;
            }
            set
            {
                if (_acquisitionAppType != value)
                {
                    _acquisitionAppType = value;
                    RaisePropertyChanged("AcquisitionAppType");
                }
            }
        }

        public string AcquisitionMode
        {
            get
            {
                return _acquisitionMode;
            }
            set
            {
                if (_acquisitionMode != value)
                {
                    _acquisitionMode = value;
                    RaisePropertyChanged("AcquisitionMode");
                }
            }
        }

        /// <summary>
        /// 获取ImageViewItem的APR数据
        /// </summary>
        public APR GetAPR()
        {
            // A snapshot of the current technique values; later changes do not update this object.
            // KV and AECDensity are truncated to integers, e.g. KV 70.9 becomes KVP 70.
            APR apr = new APR
            {
                AECDensity = (int)_viewAcquisitionContext.AECDensity,
                AECField = this.AECChamberField,
                AECFilm = _viewAcquisitionContext.AECFilm,
                Focus = this.FocalSpot,
                KVP = (int)this.KV,
                mA = this.MA,
                mS = this.MS,
                mAs = this.MAS,
                ExposureMode = this.ExposureMode,
                WorkstationID = this.WorkStationID,
            };

            return apr;
        }

        /// <summary>
        /// 按照排序号排序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(ImageViewItem other)
        {
            // Orders by body part order, then procedure order, then view description. For example,
            // orders 1/5 sort before 2/1, and 2/3 sort before 2/4.
            int orderResult = BodyPartOrder - other.BodyPartOrder;
            if (orderResult != 0)
                return orderResult;

            orderResult = ProcedureOrder - other.ProcedureOrder;
            if (orderResult != 0)
                return orderResult;

            // string.Compare is culture-sensitive and places a null description before any text.
            return string.Compare(View.ViewDescription,
                                       other.View.ViewDescription);
        }


    }
}
