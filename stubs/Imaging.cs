// Stand-in for the camera library (TIS.Imaging): two stand-in cameras that keep their property
// values and snap blank images. Gain, white balance, brightness and gamma start on automatic,
// and a value set to a property on automatic does not hold.
using System.Collections.Generic;
using System.Drawing;

namespace TIS.Imaging
{
    public static class VCDIDs
    {
        public const string VCDID_Exposure = "Exposure";
        public const string VCDID_Gain = "Gain";
        public const string VCDID_Gamma = "Gamma";
        public const string VCDID_Hue = "Hue";
        public const string VCDID_Saturation = "Saturation";
        public const string VCDID_WhiteBalance = "WhiteBalance";
        public const string VCDID_Brightness = "Brightness";
    }

    public class ImageBuffer
    {
        public Bitmap Bitmap { get; internal set; }
    }

    public class VCDPropertyItems
    {
        internal readonly Dictionary<string, int> values = new Dictionary<string, int>();
        internal readonly Dictionary<string, bool> automation = new Dictionary<string, bool>
        {
            { VCDIDs.VCDID_Gain, true },
            { VCDIDs.VCDID_WhiteBalance, true },
            { VCDIDs.VCDID_Brightness, true },
            { VCDIDs.VCDID_Gamma, true }
        };
    }

    public class ICImagingControl
    {
        /// <summary>
        /// This stub always lists these two names, whatever hardware is attached, whereas the real
        /// control lists the devices that are actually connected.
        /// </summary>
        public string[] Devices { get; } = { "Stand-in camera 0", "Stand-in camera 1" };
        public string Device { get; set; }
        public float DeviceFrameRate { get; set; }
        public VCDPropertyItems VCDPropertyItems { get; } = new VCDPropertyItems();
        public ImageBuffer ImageActiveBuffer { get; } = new ImageBuffer();

        public void LiveStart()
        {
        }
        public void LiveStop()
        {
        }
        /// <summary>
        /// The timeout is ignored and a blank 640x480 bitmap is stored in the buffer, instead of a
        /// frame snapped from the camera as the real library does.
        /// </summary>
        public void MemorySnapImage(int timeout)
        {
            ImageActiveBuffer.Bitmap = new Bitmap(640, 480);
        }
    }
}

namespace TIS.Imaging.VCDHelpers
{
    public static class VCDSimpleModule
    {
        public static VCDSimpleProperty GetSimplePropertyContainer(VCDPropertyItems items)
        {
            return new VCDSimpleProperty(items);
        }
    }

    public class VCDSimpleProperty
    {
        readonly VCDPropertyItems items;

        public VCDSimpleProperty(VCDPropertyItems items)
        {
            this.items = items;
            RangeValue = new RangeValues(items);
        }
        public RangeValues RangeValue { get; }
        public Dictionary<string, bool> Automation
        {
            get { return items.automation; }
        }
        public bool AutoAvailable(string id)
        {
            return items.automation.ContainsKey(id);
        }
    }

    public class RangeValues
    {
        readonly VCDPropertyItems items;

        public RangeValues(VCDPropertyItems items)
        {
            this.items = items;
        }
        public int this[string id]
        {
            get
            {
                int value;
                items.values.TryGetValue(id, out value);
                return value;
            }
            set
            {
                bool automatic;
                if (!items.automation.TryGetValue(id, out automatic) || !automatic)
                {
                    items.values[id] = value;
                }
            }
        }
    }
}
