/*
 * Holds the image view state shared by the module: the current ImageViewContext with its change
 * event, and a table of ViewControl instances keyed by name. Every registered control is bound to
 * one IMCComposition. Initialize must run before SetImageControl, because registration binds to
 * the composition field as it stands. GetIMCComposition instead creates the composition on demand
 * if the field is still null.
 */
using BELROREL.DIOS.Modules.ImageView.Model;
using IDX.Commons.Logger;
using IDX.Commons.Setting;
using IDX.Commons.ZeroConfig;
using IDX.Controls.ImageView;
using IDX.IMC.Engine.Container;
using System;
using System.Collections.Generic;

namespace LANVETOR.DIOS.Modules.ImageView.ImageControl
{
    public class ImageControlManager
    {
        private const uint IMM_APP_ID = 10000;
        private IMCComposition _imcComposition;
        public event EventHandler<ImageViewContext> ImageViewContextChanged;
        public ImageViewContext _imageViewContext;
        private Dictionary<string, ViewControl> _imageControlTable = new Dictionary<string, ViewControl>(); 

        public ImageControlManager()
        {
            _imageViewContext = new ImageViewContext();
        }

        public void Initialize()
        {
            LogFactory.GetLogger("FlyViewControlLogging");
            LogFactory.LogHelper.Info("", "Start ViewControl app.");
            // Asks the zero-config service at the loopback address for its bus list. Only when at
            // least one bus comes back are the default IP and the first bus ID stored; otherwise
            // DefaultSetting is left unchanged.
            IMMZeroConfig service = new IMMZeroConfig();
            string ip = "127.0.0.1";
            IMSQueryResult result = service.Get(ip);

            if (result != null && result.LIST_BUSID_IMM.Count > 0)
            {
                DefaultSetting.IPAddress = ip;
                DefaultSetting.IMM_BusID = result.LIST_BUSID_IMM[0];
            }

            // Each call creates a new composition, replacing any one GetIMCComposition already
            // made.
            _imcComposition = new IMCComposition(IMM_APP_ID);
        }

        public ImageViewContext ImageViewContext
        {
            get
            {
                return _imageViewContext;
            }
        }

        public void SetImageViewContext(ImageViewContext imageViewContext)
        {
            _imageViewContext = imageViewContext;
            if (ImageViewContextChanged != null)
                ImageViewContextChanged(this, _imageViewContext);
        }

        public void SetImageControl(string name,ViewControl viewControl)
        {
            viewControl.BindingIMCComposition(this._imcComposition);
            // A repeated name replaces the earlier control instead of throwing.
            _imageControlTable[name] = viewControl;
        }

        public ViewControl GetImageControl(string name)
        {
            // The null check keeps ContainsKey from throwing; a null or unknown name returns null.
            if(name!=null && _imageControlTable.ContainsKey(name))
            {
                return _imageControlTable[name];
            }
            return null;
        }

        /// <summary>
        /// 获取IMCComposition
        /// </summary>
        public IMCComposition GetIMCComposition()
        {
            if (this._imcComposition == null)
            {
                _imcComposition = new IMCComposition(IMM_APP_ID);
            }
            return _imcComposition;
        }

    }
}
