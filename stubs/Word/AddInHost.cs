// Stand-in for Word / the VSTO runtime as the add-in's host: creates Word's Application, creates the add-in,
// hands it the Application, takes its ribbon, reads the Ribbon XML, calls onLoad with an IRibbonUI, raises
// Startup, and calls a control's onAction / getImage callback by name. Not Word itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Word = Microsoft.Office.Interop.Word;

namespace WordStandIn
{
    /// <summary>One control of the add-in's Ribbon XML.</summary>
    public sealed class RibbonControl : IRibbonControl
    {
        public string Kind { get; internal set; }
        public string Id { get; internal set; }
        public string Tag { get; internal set; }
        public string Label { get; internal set; }
        public string OnAction { get; internal set; }
        public string GetImage { get; internal set; }
        /// <summary>
        /// Always null, whereas in Office it is the window that holds the ribbon.
        /// </summary>
        public object Context { get { return null; } }
        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public sealed class RibbonGroup
    {
        public string Id { get; internal set; }
        public string Label { get; internal set; }
        public List<RibbonControl> Controls { get; } = new List<RibbonControl>();
    }

    public sealed class AddInHost : IRibbonUI
    {
        public Word.Application Application { get; private set; }
        public AddInBase AddIn { get; private set; }
        public IRibbonExtensibility Ribbon { get; private set; }
        public string TabId { get; private set; }
        public string TabLabel { get; private set; }
        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
        public string ActiveTab { get; private set; }

        /// <summary>Raised when the add-in asks the ribbon to redraw (Invalidate / InvalidateControl).</summary>
        public event EventHandler Invalidated;

        /// <summary>Load the add-in into a new Word: its type is GBTHelper.ThisAddIn.</summary>
        public static AddInHost Start()
        {
            var host = new AddInHost();
            host.Application = new Word.Application();
            Type type = typeof(GBTHelper.GBTHelperRibbon).Assembly.GetType("GBTHelper.ThisAddIn", true);
            host.AddIn = (AddInBase)Activator.CreateInstance(type);
            host.AddIn.Load(host.Application);
            host.Ribbon = host.AddIn.GetRibbon();
            host.ReadRibbon(host.Ribbon.GetCustomUI("Microsoft.Word.Document"));
            host.AddIn.RaiseStartup();
            return host;
        }

        private void ReadRibbon(string xml)
        {
            XDocument x = XDocument.Parse(xml);
            XNamespace ns = x.Root.Name.Namespace;
            string onLoad = (string)x.Root.Attribute("onLoad");
            // Only the first tab is read and any later tab in the XML is ignored, unlike Office,
            // which shows each custom tab.
            XElement tab = x.Root.Descendants(ns + "tab").First();
            TabId = (string)tab.Attribute("id");
            TabLabel = (string)tab.Attribute("label");
            foreach (XElement g in tab.Elements(ns + "group"))
            {
                var group = new RibbonGroup { Id = (string)g.Attribute("id"), Label = (string)g.Attribute("label") };
                foreach (XElement c in g.Elements()) group.Controls.Add(ReadControl(c, ns));
                Groups.Add(group);
            }
            if (!string.IsNullOrEmpty(onLoad)) Invoke(onLoad, this);
        }

        private static RibbonControl ReadControl(XElement c, XNamespace ns)
        {
            var rc = new RibbonControl
            {
                Kind = c.Name.LocalName,
                Id = (string)c.Attribute("id"),
                Tag = (string)c.Attribute("tag"),
                Label = (string)c.Attribute("label"),
                OnAction = (string)c.Attribute("onAction"),
                GetImage = (string)c.Attribute("getImage"),
            };
            foreach (XElement item in c.Elements()) rc.Items.Add(ReadControl(item, ns));
            return rc;
        }

        public IEnumerable<RibbonControl> AllControls()
        {
            foreach (RibbonGroup g in Groups)
                foreach (RibbonControl c in g.Controls)
                {
                    yield return c;
                    foreach (RibbonControl i in c.Items) yield return i;
                }
        }

        public RibbonControl Find(string id)
        {
            return AllControls().First(c => c.Id == id);
        }

        /// <summary>A click on a control: its onAction callback by name, with the control.</summary>
        public void Click(RibbonControl control)
        {
            if (string.IsNullOrEmpty(control.OnAction)) return;
            Invoke(control.OnAction, control);
        }

        public void Click(string id) { Click(Find(id)); }

        /// <summary>The control's image from its getImage callback (null when there is none).</summary>
        public Image ImageOf(RibbonControl control)
        {
            if (string.IsNullOrEmpty(control.GetImage)) return null;
            object picture = Invoke(control.GetImage, control);
            return picture == null ? null : PictureImage.From(picture);
        }

        /// <summary>
        /// Finds a public instance method by name alone, passes only one argument and rethrows the
        /// callback's exception, whereas Office matches the callback signature and by default hides
        /// callback errors.
        /// </summary>
        private object Invoke(string name, object argument)
        {
            MethodInfo m = Ribbon.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            if (m == null) throw new MissingMethodException(Ribbon.GetType().FullName, name);
            try
            {
                return m.Invoke(Ribbon, new[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }

        public void Shutdown()
        {
            AddIn.RaiseShutdown();
            Application.Quit();
        }

        // ---------------------------------------------------------------- IRibbonUI

        public void ActivateTab(string controlID)
        {
            // Only the add-in's own tab id is recorded and any other id is ignored, whereas Office
            // activates whichever custom tab is named.
            if (controlID == TabId) ActiveTab = controlID;
        }

        public void Invalidate() { var h = Invalidated; if (h != null) h(this, EventArgs.Empty); }

        /// <summary>
        /// Redraws the whole ribbon and ignores controlID, whereas Office refreshes only the named
        /// control.
        /// </summary>
        public void InvalidateControl(string controlID) { Invalidate(); }
    }

    /// <summary>Turns the IPictureDisp a getImage callback returns back into an Image.</summary>
    internal sealed class PictureImage : System.Windows.Forms.AxHost
    {
        private PictureImage() : base("00000000-0000-0000-0000-000000000000") { }

        public static Image From(object picture)
        {
            try { return GetPictureFromIPicture(picture); }
            catch (Exception) { return null; }
        }
    }
}
