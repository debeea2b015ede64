using System;
using System.Reflection;
using System.Windows.Forms;
using EasyMailTrimmer.Common;

namespace EasyMailTrimmerOLAddin.Common
{
    /// <summary>
    /// Helpers of the Outlook side of the add-in: error boxes, localized text and the version.
    /// </summary>
    internal static class Utils
    {
        public static void ShowError(Exception ex)
        {
            MessageBox.Show(ex.Message, "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static string GetMessage(string key)
        {
            return PublicClass.GetMessage(key);
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
