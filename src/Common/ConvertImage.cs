/*
 * Turns a System.Drawing image into an OLE IPictureDisp by subclassing AxHost to reach its
 * protected static conversion helper.
 */
using System;
using System.Windows.Forms;
using stdole;

namespace EasyMailTrimmerOLAddin.Common
{
    internal class ConvertImage : AxHost
    {
        public ConvertImage()
            : base("59EE46BA-677D-4d20-BF10-8D8067CB8B32")
        {
        }

        public static IPictureDisp Convert(System.Drawing.Image Image)
        {
            return GetIPictureDispFromPicture(Image) as IPictureDisp;
        }
    }
}
