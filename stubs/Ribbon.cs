// Stand-in for Office's ribbon: the interfaces that host and add-in share, and the host's part that
// turns an add-in's ribbon XML into buttons of a mail window. Not the real Office.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EasyMailTrimmerOLAddin.Office1;

namespace EasyMailTrimmerOLAddin.Office1
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
    }

    public interface IRibbonControl
    {
        object Context { get; }
        string Id { get; }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    internal class Ribbon : IRibbonUI, IRibbonControl
    {
        public object Context { get; set; }

        public string Id { get; set; }

        /// <summary>A strip with a button for each button element; callbacks are the add-in's methods of those names.</summary>
        internal static ToolStrip Build(object addIn, string xml, object context)
        {
            ToolStrip strip = new ToolStrip { Name = "Ribbon" };
            if (string.IsNullOrEmpty(xml)) return strip;
            XElement ui = XElement.Parse(xml);
            Func<XElement, string, object, object> call = (element, callback, argument) => element.Attribute(callback) == null
                ? null : addIn.GetType().GetMethod(element.Attribute(callback).Value).Invoke(addIn, new[] { argument });
            call(ui, "onLoad", new Ribbon());
            foreach (XElement button in ui.Descendants(ui.Name.Namespace + "button"))
            {
                Ribbon control = new Ribbon { Context = context, Id = (string)button.Attribute("id") };
                ToolStripButton item = new ToolStripButton((string)button.Attribute("label"));
                if (button.Attribute("image") != null) item.Image = call(ui, "loadImage", (string)button.Attribute("image")) as Image;
                item.Available = button.AncestorsAndSelf().All(e => !false.Equals(call(e, "getVisible", control)));
                item.Enabled = !false.Equals(call(button, "getEnabled", control));
                item.Click += delegate { Application.Raise(() => call(button, "onAction", control)); };
                strip.Items.Add(item);
            }
            return strip;
        }
    }
}
