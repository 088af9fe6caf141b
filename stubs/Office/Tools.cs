// Stand-in for the VSTO runtime types (Microsoft.Office.Tools*, Microsoft.VisualStudio.Tools.Applications.Runtime)
// that the add-in names. The host (stubs/Word) plays the VSTO loader's part. Not VSTO itself.
using System;

namespace Microsoft.Office.Tools
{
    /// <summary>Base of a VSTO add-in: the host sets Application, raises Startup and asks for the ribbon.</summary>
    public abstract class AddInBase
    {
        private object _host;

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The add-in's own start-up code (VSTO's generated Initialize) takes its host items here.</summary>
        protected virtual void Initialize() { }

        protected T GetHostItem<T>(Type type, string primaryCookie) { return (T)_host; }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }

        // ---- what the loader (stubs/Word) calls, in this order ----

        /// <summary>Hand the add-in its host application.</summary>
        public void Load(object hostApplication)
        {
            _host = hostApplication;
            Initialize();
        }

        /// <summary>Take the add-in's ribbon.</summary>
        public Microsoft.Office.Core.IRibbonExtensibility GetRibbon() { return CreateRibbonExtensibilityObject(); }

        public void RaiseStartup() { if (Startup != null) Startup(this, EventArgs.Empty); }

        public void RaiseShutdown() { if (Shutdown != null) Shutdown(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Office.Tools.Word
{
    /// <summary>What VSTO hands a Word add-in to create its host items; nothing here creates any.</summary>
    public interface Factory { }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>Base of a designer ribbon; this add-in uses Ribbon XML instead.</summary>
    public abstract class RibbonBase { }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in's startup object, as the VSTO designer code does.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }
}
