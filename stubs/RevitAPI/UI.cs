// Stand-in of the CAD host's API (Autodesk.Revit.UI): a plain replacement that plays the host's
// UI parts (ribbon, dockable panes, task dialogs, external events), written from the add-in's
// calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }
    public enum DockPosition { Right, Tabbed }
    public enum TaskDialogResult { None, Ok, Yes, No, Close, CommandLink1, CommandLink2 }
    public enum TaskDialogCommandLinkId { CommandLink1, CommandLink2 }
    public enum TaskDialogIcon { TaskDialogIconWarning }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Close = 8 }

    /// <summary>A command run from a ribbon button.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>Tells the host whether a command's button is enabled.</summary>
    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    /// <summary>An add-in's application class, started and shut down by the host.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>Code that the host runs on its API thread after an ExternalEvent is raised.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>Supplies a dockable pane's content.</summary>
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    /// <summary>What the host hands a command.</summary>
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument?.Document.ActiveView;
    }

    /// <summary>The host's UI state, shared by every UIApplication of one application.</summary>
    internal class HostUI
    {
        private static readonly Dictionary<ApplicationServices.Application, HostUI> all = new Dictionary<ApplicationServices.Application, HostUI>();
        public readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();
        public readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();
        public EventHandler<IdlingEventArgs> Idling;
        public EventHandler<ViewActivatedEventArgs> ViewActivated;
        public UIDocument ActiveUIDocument;

        public static HostUI Of(ApplicationServices.Application application)
        {
            if (!all.TryGetValue(application, out var ui))
                all[application] = ui = new HostUI();
            return ui;
        }
    }

    /// <summary>The running host's UI, handed to commands and events.</summary>
    public class UIApplication
    {
        private readonly HostUI ui;

        public UIApplication(ApplicationServices.Application application)
        {
            ui = HostUI.Of(application);
        }

        public UIDocument ActiveUIDocument => ui.ActiveUIDocument;
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => ui.Idling += value;
            remove => ui.Idling -= value;
        }

        /// <summary>Runs a host command when the API call returns; the stand-in only notes it.</summary>
        public void PostCommand(RevitCommandId commandId) => Console.WriteLine("[PostCommand] " + commandId.Name);

        public DockablePane GetDockablePane(DockablePaneId id) =>
            ui.Panes.TryGetValue(id.Guid, out var pane) ? pane : throw new Exceptions.ArgumentException("No dockable pane is registered with this id.");

        public IList<RibbonPanel> GetRibbonPanels(string tabName) =>
            ui.Tabs.TryGetValue(tabName, out var panels) ? panels : throw new Exceptions.ArgumentException("No tab of this name.");

        /// <summary>Makes the document active in its first view and raises ViewActivated (the host's side of opening a view).</summary>
        public UIDocument Activate(Document document, View view)
        {
            var previous = ui.ActiveUIDocument?.Document.ActiveView;
            ui.ActiveUIDocument = new UIDocument(document, this);
            document.ActiveView = view;
            ui.ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, previous, view));
            return ui.ActiveUIDocument;
        }

        /// <summary>The host's idle time: runs the raised external events, then the Idling handlers.</summary>
        public void RaiseIdling()
        {
            ExternalEvent.RunPending(this);
            foreach (var handler in ui.Idling?.GetInvocationList() ?? new Delegate[0])
                ((EventHandler<IdlingEventArgs>)handler)(this, new IdlingEventArgs());
        }
    }

    /// <summary>The host's UI as an application sees it during start and shutdown.</summary>
    public class UIControlledApplication
    {
        private readonly HostUI ui;

        /// <summary>The host hands in the add-in id that it read from the add-in's manifest.</summary>
        public UIControlledApplication(ApplicationServices.Application application, AddInId activeAddInId)
        {
            ControlledApplication = application;
            ActiveAddInId = activeAddInId;
            ui = HostUI.Of(application);
        }

        public ApplicationServices.Application ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => ui.Idling += value;
            remove => ui.Idling -= value;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => ui.ViewActivated += value;
            remove => ui.ViewActivated -= value;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (ui.Tabs.ContainsKey(tabName))
                throw new Exceptions.ArgumentException("A tab of this name exists.");
            ui.Tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!ui.Tabs.TryGetValue(tabName, out var panels))
                throw new Exceptions.ArgumentException("No tab of this name.");
            var panel = new RibbonPanel();
            panels.Add(panel);
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (ui.Panes.ContainsKey(id.Guid))
                throw new Exceptions.ArgumentException("A pane with this id is registered.");
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            ui.Panes[id.Guid] = new DockablePane();
        }
    }

    /// <summary>An open document in the UI.</summary>
    public class UIDocument
    {
        private readonly UIApplication application;

        internal UIDocument(Document document, UIApplication application)
        {
            Document = document;
            this.application = application;
        }

        public Document Document { get; }

        public void RequestViewChange(View view) => application.Activate(Document, view);
    }

    public enum PostableCommand { ProjectLocationSite, Location }

    /// <summary>A host command that an add-in can post.</summary>
    public class RevitCommandId
    {
        private RevitCommandId(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command.ToString());
    }

    /// <summary>The host's own panes.</summary>
    public static class DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("B5B1A3C0-3DF0-4E4E-9E8A-0B6F6C1A2D11"));
        }
    }

    /// <summary>Identifies a dockable pane.</summary>
    public class DockablePaneId
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    /// <summary>Where a pane first shows.</summary>
    public class DockablePaneState
    {
        public DockablePaneId TabBehind { get; set; }
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
    }

    /// <summary>What a pane provider fills in.</summary>
    public class DockablePaneProviderData
    {
        private object element;

        public System.Windows.FrameworkElement FrameworkElement
        {
            get => (System.Windows.FrameworkElement)element;
            set => element = value;
        }

        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
    }

    /// <summary>A registered dockable pane.</summary>
    public class DockablePane
    {
        public bool IsShown() => shown;
        private bool shown;
        public void Show() => shown = true;
        public void Hide() => shown = false;
    }

    /// <summary>A dialog: the stand-in prints its text and answers its default button.</summary>
    public class TaskDialog
    {
        private readonly List<string> links = new List<string>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public string Id { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public bool AllowCancellation { get; set; } = true;
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public void AddCommandLink(TaskDialogCommandLinkId id, string text) => links.Add(text);

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}: {MainInstruction} {MainContent} {FooterText}".TrimEnd());
            foreach (var link in links)
                Console.WriteLine($"[TaskDialog]   > {link}");
            if (DefaultButton != TaskDialogResult.None)
                return DefaultButton;
            foreach (TaskDialogCommonButtons b in Enum.GetValues(typeof(TaskDialogCommonButtons)))
                if (b != TaskDialogCommonButtons.None && CommonButtons.HasFlag(b))
                    return (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), b.ToString());
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
    }

    public enum ExternalEventRequest { Accepted, Pending }

    /// <summary>Asks the host to run a handler on its API thread, at its next idle time.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> pending = new List<ExternalEvent>();
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            lock (pending)
            {
                if (pending.Contains(this))
                    return ExternalEventRequest.Pending;
                pending.Add(this);
            }
            return ExternalEventRequest.Accepted;
        }

        internal static void RunPending(UIApplication app)
        {
            List<ExternalEvent> run;
            lock (pending)
            {
                run = pending.ToList();
                pending.Clear();
            }
            foreach (var e in run)
                e.handler.Execute(app);
        }
    }

    /// <summary>Data for a ribbon button.</summary>
    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }
        public string Text { get; }
    }

    /// <summary>An item on a ribbon panel.</summary>
    public class RibbonItem
    {
        internal RibbonItem(string name, string text)
        {
            Name = name;
            ItemText = text;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>A ribbon button that runs a command.</summary>
    public class PushButton : RibbonItem
    {
        private object largeImage;

        internal PushButton(PushButtonData data) : base(data.Name, data.Text)
        {
        }

        public string AvailabilityClassName { get; set; }

        public System.Windows.Media.ImageSource LargeImage
        {
            get => (System.Windows.Media.ImageSource)largeImage;
            set => largeImage = value;
        }
    }

    /// <summary>A panel on a ribbon tab.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        public bool Enabled { get; set; } = true;

        public RibbonItem AddItem(PushButtonData data)
        {
            if (items.Any(i => i.Name == data.Name))
                throw new Exceptions.ArgumentException("An item of this name is on the panel.");
            var button = new PushButton(data);
            items.Add(button);
            return button;
        }

        public void AddSeparator() { }

        public IList<RibbonItem> GetItems() => items.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Raised when the host is idle.</summary>
    public class IdlingEventArgs : EventArgs
    {
    }

    /// <summary>Raised when another view becomes active.</summary>
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The UI selection (not used by the built code beyond its namespace).</summary>
    public class Selection { }
}
