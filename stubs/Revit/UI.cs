// Stand-in for Revit's Autodesk.Revit.UI, which comes only with Revit: the host's UI has no window
// here, so dialogs answer with their default button and external events aren't run.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }
    public enum DockPosition { Bottom, Right }
    public enum TaskDialogResult { Ok, Cancel }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Cancel = 8 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class ExternalEvent
    {
        private ExternalEvent() { }
        public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(); }
        public void Raise() { }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
        public void RefreshActiveView() { }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application, UIDocument activeUIDocument)
        {
            Application = application;
            ActiveUIDocument = activeUIDocument;
        }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>
        /// Each call gives a new pane, so IsShown is false unless Show was called on that same
        /// object; Revit returns the registered pane, whose state lasts between calls.
        /// </summary>
        public DockablePane GetDockablePane(DockablePaneId id) { return new DockablePane(); }
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> m_panels = new List<RibbonPanel>();

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public List<RibbonPanel> GetRibbonPanels() { return new List<RibbonPanel>(m_panels); }

        /// <summary>
        /// Duplicate names are accepted here; Revit's CreateRibbonPanel throws ArgumentException
        /// when a panel of that name already exists.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            m_panels.Add(new RibbonPanel(panelName));
            return m_panels[m_panels.Count - 1];
        }

        /// <summary>
        /// The provider's SetupDockablePane is never called, while Revit calls it to get the pane's
        /// content and initial state.
        /// </summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) { }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public void AddItem(PushButtonData itemData) { }
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) { }
        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePane
    {
        private bool m_shown;
        public bool IsShown() { return m_shown; }
        public void Show() { m_shown = true; }
        public void Hide() { m_shown = false; }
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    public class TaskDialog
    {
        public TaskDialog(string title) { }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string VerificationText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }

        public TaskDialogResult Show() { return TaskDialogResult.Ok; }
        public bool WasVerificationChecked() { return false; }
        public static TaskDialogResult Show(string title, string mainInstruction) { return TaskDialogResult.Ok; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
    public class ApplicationClosingEventArgs : EventArgs { }
    public class ViewActivatedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> m_ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() { return new List<ElementId>(m_ids); }
        public void SetElementIds(ICollection<ElementId> elementIds) { m_ids = new List<ElementId>(elementIds); }
    }
}
