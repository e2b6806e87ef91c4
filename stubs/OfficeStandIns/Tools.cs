// Stand-in for the VSTO runtime types (Microsoft.Office.Tools, .Tools.Outlook, .Tools.Ribbon) that an Outlook
// add-in's ThisAddIn and its generated Globals use. A host program plays the VSTO runtime with the public
// Load, RequestRibbonExtensibility and Unload methods of AddInBase; the host items (the Outlook Application)
// come from the IServiceProvider given to the add-in's constructor. As in VSTO, the stand-in starts nothing
// itself: the add-in's generated FinishInitialization hooks its handlers and calls OnStartup, which raises Startup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Ribbon.RibbonFactory GetRibbonFactory();
    }

    public abstract class AddInBase
    {
        readonly IServiceProvider _serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        // What the runtime does when Outlook loads the add-in: Initialize, then FinishInitialization, which the
        // add-in's own plumbing overrides to start itself.
        public void Load()
        {
            Initialize();
            FinishInitialization();
        }

        // What the runtime does when Outlook asks the add-in for its ribbon.
        public IRibbonExtensibility RequestRibbonExtensibility() => CreateRibbonExtensibilityObject();

        // What the runtime does when Outlook unloads the add-in.
        public void Unload() => OnShutdown();

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)_serviceProvider.GetService(type);
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Tools.Factory
    {
    }

    public class FactoryClass : Factory
    {
        readonly Ribbon.RibbonFactory _ribbonFactory = new Ribbon.RibbonFactoryClass();

        public Ribbon.RibbonFactory GetRibbonFactory() => _ribbonFactory;
    }

    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list) : base(list)
        {
        }
    }

    // Form regions come from form-region factories an add-in declares; the stand-in takes none, so every
    // window has none.
    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }

        public IList<IFormRegion> GetFormRegions() => new List<IFormRegion>();

        public IList<IFormRegion> GetFormRegions(global::Microsoft.Office.Interop.Outlook.Explorer explorer, Type customCollectionType) =>
            (IList<IFormRegion>)Activator.CreateInstance(customCollectionType, GetFormRegions());

        public IList<IFormRegion> GetFormRegions(global::Microsoft.Office.Interop.Outlook.Inspector inspector, Type customCollectionType) =>
            (IList<IFormRegion>)Activator.CreateInstance(customCollectionType, GetFormRegions());
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }

    class RibbonFactoryClass : RibbonFactory
    {
    }

    public interface IRibbonExtension
    {
        void Invalidate();
    }

    // Holds the ribbons made with the ribbon designer; the stand-in takes none (an XML ribbon goes through
    // IRibbonExtensibility), so every collection is empty.
    public abstract class RibbonCollectionBase : IEnumerable<IRibbonExtension>
    {
        readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            _factory = factory;
        }

        public T GetRibbonContextCollection<T>(object contextWindow) where T : RibbonCollectionBase =>
            (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { _factory }, null);

        public IEnumerator<IRibbonExtension> GetEnumerator() => Enumerable.Empty<IRibbonExtension>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
