// Stand-in for Office's command bars (Microsoft.Office.Core), not the real library: each command bar
// is a WinForms menu or tool strip of the stand-in Outlook's window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Extensibility;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoBarPosition { msoBarTop = 1 }

    public enum MsoButtonStyle { msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

    /// <summary>The host's record of one loaded add-in; Connect = false unloads it.</summary>
    public class COMAddIn
    {
        internal static readonly List<COMAddIn> Loaded = new List<COMAddIn>();
        internal readonly IDTExtensibility2 AddIn;

        public COMAddIn(IDTExtensibility2 addIn)
        {
            AddIn = addIn;
            Loaded.Add(this);
        }

        public bool Connect
        {
            get { return Loaded.Contains(this); }
            // Setting true does nothing in this stub, unlike Office, where it loads the add-in
            // again. Setting false unloads once, calling OnDisconnection with ext_dm_UserClosed.
            set
            {
                if (value || !Loaded.Remove(this)) return;
                Array custom = new object[0];
                AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
            }
        }
    }

    public class CommandBars
    {
        private readonly Control window;
        private readonly List<CommandBar> bars = new List<CommandBar>();

        public CommandBars(Control window)
        {
            this.window = window;
            ActiveMenuBar = Add("Menu Bar", MsoBarPosition.msoBarTop, true, false);
        }

        public CommandBar ActiveMenuBar { get; private set; }

        public CommandBar this[object Index]
        {
            get { return bars.First(b => b.Name == (string)Index); }
        }

        /// <summary>
        /// Position and Temporary are ignored and every bar docks at the top, unlike Office, which
        /// places the bar by Position.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            ToolStrip strip = true.Equals(MenuBar) ? new MenuStrip() : new ToolStrip();
            strip.Name = strip.Text = (string)Name;
            Dock(window, strip);
            CommandBar bar = new CommandBar(strip, bars);
            bars.Add(bar);
            return bar;
        }

        /// <summary>Puts a strip under the window's other strips and above its content.</summary>
        internal static void Dock(Control window, ToolStrip strip)
        {
            window.Controls.Add(strip);
            window.Controls.SetChildIndex(strip, 1);
        }
    }

    public class CommandBar
    {
        private readonly ToolStrip strip;
        private readonly List<CommandBar> bars;

        public CommandBar(ToolStrip strip, List<CommandBar> bars)
        {
            this.strip = strip;
            this.bars = bars;
            Controls = new CommandBarControls(strip.Items);
        }

        public CommandBarControls Controls { get; private set; }

        public string Name { get { return strip.Name; } }

        public string NameLocal { get { return strip.Text; } set { strip.Text = value; } }

        public bool Visible { get { return strip.Visible; } set { strip.Visible = value; } }

        public void Delete()
        {
            bars.Remove(this);
            strip.Dispose();
        }
    }

    public class CommandBarControls
    {
        private readonly ToolStripItemCollection items;

        public CommandBarControls(ToolStripItemCollection items)
        {
            this.items = items;
        }

        /// <summary>
        /// Id, Parameter, Before and Temporary are ignored and each control is appended at the end,
        /// unlike Office, where Before sets its position.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            items.Add(item);
            if (MsoControlType.msoControlPopup.Equals(Type)) return new CommandBarPopup(item);
            return new CommandBarButton(item);
        }
    }

    public class CommandBarControl
    {
        protected readonly ToolStripMenuItem item;

        public CommandBarControl(ToolStripMenuItem item)
        {
            this.item = item;
        }

        public string Caption { get { return item.Text; } set { item.Text = value; } }

        public string TooltipText { get { return item.ToolTipText; } set { item.ToolTipText = value; } }

        public bool Visible { get { return item.Available; } set { item.Available = value; } }

        public void Delete(object Temporary)
        {
            item.Dispose();
        }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(ToolStripMenuItem item) : base(item)
        {
            item.Click += delegate
            {
                bool cancel = false;
                Microsoft.Office.Interop.Outlook.Application.Raise(() => { if (Click != null) Click(this, ref cancel); });
            };
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style { get; set; }

        /// <summary>
        /// Only stored here, unlike Office, where Picture sets the image shown on the button.
        /// </summary>
        public stdole.IPictureDisp Picture { get; set; }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup(ToolStripMenuItem item) : base(item)
        {
            Controls = new CommandBarControls(item.DropDownItems);
        }

        public CommandBarControls Controls { get; private set; }
    }
}
