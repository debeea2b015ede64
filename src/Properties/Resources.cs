/*
 * Each property read looks its entry up by name through one shared ResourceManager over the
 * embedded table; the icon is the stored object cast to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace EasyMailTrimmerOLAddin.Properties
{
    /// <summary>
    /// The mail window's ribbon XML and the add-in's icon.
    /// </summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("EasyMailTrimmerOLAddin.Properties.Resources", typeof(Resources).Assembly);

        internal static string RibbonX
        {
            get { return ResourceManager.GetString("RibbonX"); }
        }

        internal static Bitmap icon
        {
            get { return (Bitmap)ResourceManager.GetObject("icon"); }
        }
    }
}
