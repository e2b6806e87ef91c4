// Stand-in for office.dll's ribbon interfaces (Microsoft.Office.Core), plus, for a host program, the part Office
// plays with an XML ribbon: it asks for the ribbon's XML, calls its onLoad, and calls a control's getLabel,
// getEnabled and onAction callbacks by name, as Office does (a disabled control cannot be pressed).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null, string tag = null)
        {
            Id = id;
            Context = context;
            Tag = tag;
        }

        public string Id { get; }

        public object Context { get; }

        public string Tag { get; }
    }

    public class RibbonUI : IRibbonUI
    {
        readonly object _callbacks;
        readonly XDocument _xml;

        public RibbonUI(IRibbonExtensibility ribbon, string ribbonId)
        {
            _callbacks = ribbon;
            Xml = ribbon.GetCustomUI(ribbonId);
            if (!string.IsNullOrEmpty(Xml))
            {
                _xml = XDocument.Parse(Xml);
                var onLoad = (string)_xml.Root.Attribute("onLoad");
                if (onLoad != null) Call(onLoad, this);
            }
        }

        public string Xml { get; }

        // The control id, or null for the whole ribbon: the host asks for labels and states again.
        public event Action<string> Invalidated;

        public void Invalidate() => Invalidated?.Invoke(null);

        public void InvalidateControl(string ControlID) => Invalidated?.Invoke(ControlID);

        public string GetLabel(string controlId, object context = null)
        {
            var control = Control(controlId);
            var callback = (string)control.Attribute("getLabel");
            return callback != null ? (string)Call(callback, Argument(control, context)) : (string)control.Attribute("label");
        }

        public bool GetEnabled(string controlId, object context = null)
        {
            var control = Control(controlId);
            var callback = (string)control.Attribute("getEnabled");
            return callback != null ? (bool)Call(callback, Argument(control, context)) : (string)control.Attribute("enabled") != "false";
        }

        // Returns false, calling nothing, when the control is disabled.
        public bool Press(string controlId, object context = null)
        {
            if (!GetEnabled(controlId, context)) return false;
            var control = Control(controlId);
            Call((string)control.Attribute("onAction"), Argument(control, context));
            return true;
        }

        XElement Control(string id) => _xml.Descendants().First(e => (string)e.Attribute("id") == id);

        static IRibbonControl Argument(XElement control, object context) =>
            new RibbonControl((string)control.Attribute("id"), context, (string)control.Attribute("tag"));

        object Call(string name, params object[] arguments)
        {
            try
            {
                return _callbacks.GetType().GetMethod(name).Invoke(_callbacks, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
