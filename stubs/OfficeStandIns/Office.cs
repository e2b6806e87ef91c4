// Stand-in for office.dll's ribbon interfaces (Microsoft.Office.Core), plus, for a host program, the part Office
// plays with an XML ribbon: it asks for the ribbon's XML, calls its onLoad, and calls a control's getLabel,
// getEnabled and onAction callbacks by name, as Office does (a disabled control cannot be pressed).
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
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id)
        {
            Id = id;
        }

        public string Id { get; }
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

        // The host asks for a control's label and state each time, so there is nothing to refresh.
        public void Invalidate()
        {
        }

        public string GetLabel(string controlId)
        {
            var control = Control(controlId);
            var callback = (string)control.Attribute("getLabel");
            return callback != null ? (string)Call(callback, new RibbonControl(controlId)) : (string)control.Attribute("label");
        }

        public bool GetEnabled(string controlId)
        {
            var control = Control(controlId);
            var callback = (string)control.Attribute("getEnabled");
            return callback != null ? (bool)Call(callback, new RibbonControl(controlId)) : (string)control.Attribute("enabled") != "false";
        }

        // Returns false, calling nothing, when the control is disabled.
        public bool Press(string controlId)
        {
            if (!GetEnabled(controlId)) return false;
            Call((string)Control(controlId).Attribute("onAction"), new RibbonControl(controlId));
            return true;
        }

        XElement Control(string id) => _xml.Descendants().First(e => (string)e.Attribute("id") == id);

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
