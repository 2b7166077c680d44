/*
 * Revit entry point for the Flex add-in. On startup it builds the Flex ribbon tab and its buttons,
 * creates one MessageViewModel, and shares it with the dockable Flex panel, the step-by-step
 * dialog and the two updaters that keep it in step with view and project changes. It hooks the
 * first Idling event to run a silent sign-in and initialise the panel once the UI is up, and it
 * shows the panel each time a document is opened. Shutdown closes the dialog if it is showing,
 * unregisters both updaters by their fixed ids and flushes the log.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Flex.Desktop.Addin.Commands;
using Flex.Desktop.Addin.Dialogs;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using Flex.Revit.Addin.Commands;
using Serilog;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Flex.Desktop.Addin.Applications
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FlexApplication : IExternalApplication
    {
        /// <summary>
        /// Runs when Revit loads the class, before OnStartup. The context logger is taken only
        /// after SetUpLogger, because Serilog's Log.ForContext binds to whichever global logger is
        /// set at the moment of the call.
        /// </summary>
        public FlexApplication()
        {
            DependencyManager.Initialise();
            Constants.SetUpLogger("FlexRevitAddin");

            log = Log.ForContext<FlexApplication>();

            log.Information("Flex Plugin initialised");
        }

        private ILogger log;
        public static string TabName = "Flex";
        /// <summary>
        /// Single view model shared by the panel, the dialog and both updaters; it stays null until
        /// OnStartup creates it.
        /// </summary>
        private MessageViewModel mvvm;
        /// <summary>
        /// Non-null only while a step-by-step dialog is open; ShowStepByStep sets it and the Closed
        /// handler clears it.
        /// </summary>
        private FlexStepByStep stepByStepDialog;
        /// <summary>
        /// Set in OnStartup so other code in the assembly can reach the running instance.
        /// </summary>
        internal static FlexApplication thisApp = null;
        private FlexPanel flexPanel;

        /// <summary>
        /// Each call builds a new panel with its own command handler but the shared mvvm, so it
        /// must run after OnStartup has created the view model.
        /// </summary>
        internal FlexPanel CreateFlexPanel()
        {
            return new FlexPanel(new FlexCommandHandler(), mvvm);
        }

        /// <summary>
        /// Opens at most one step-by-step dialog; while one exists the call does nothing. A new
        /// dialog gets a fresh command handler and the shared view model, is passed to
        /// RevitHandle.SetAsOwnerTo and initialised with the UIApplication, then shown.
        /// </summary>
        public void ShowStepByStep(UIApplication uiapp)
        {
            if (stepByStepDialog == null)
            {
                stepByStepDialog = new FlexStepByStep(new FlexCommandHandler(), mvvm);
                var handle = new RevitHandle(uiapp);
                handle.SetAsOwnerTo(stepByStepDialog);
                stepByStepDialog.Initialise(uiapp);
                // Subscribing before Show lets the handler clear the field when the dialog closes,
                // so a later call can open a new one.
                stepByStepDialog.Closed += StepByStepDialog_Closed;
                stepByStepDialog.Show();
            }

        }

        private void StepByStepDialog_Closed(object sender, EventArgs e)
        {
            stepByStepDialog = null;
        }

        private RibbonPanel _panelPublishing;

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Clears any dialog reference before the rest of setup, then publishes this
                // instance through thisApp.
                stepByStepDialog = null;
                thisApp = this;

                application.CreateRibbonTab(TabName);
                _panelPublishing = application.CreateRibbonPanel(TabName, "Flex Communications");
                _panelPublishing.Enabled = true;
                // The add-in assembly's file path; every PushButtonData below pairs it with a
                // command class full name so Revit can load that command when the button is
                // clicked.
                var path = Assembly.GetAssembly(GetType()).Location;

                //request log in
                Type commandType = typeof(FlexSignInOutCommand);
                // The button label is read from LogInService once, here at startup.
                var loginBtnData = new PushButtonData("FlexSignIn",
                    LogInService.GetSignInStatus(), path, commandType.FullName);
                var pushButton = _panelPublishing.AddItem(loginBtnData) as PushButton;
                pushButton.LargeImage = LoadBitmap("lock.ico");
                // Revit asks this class whether the button is enabled, and LandingPageAvailability
                // always answers true.
                pushButton.AvailabilityClassName = typeof(LandingPageAvailability).FullName;
                pushButton.ToolTip = "Sign in or out of Flex";
                pushButton.LongDescription = "You need to sign into the Flex platform to send and receive messages to your project team. Signing up is free!";


                //switch workspace
                // Falls back to "no tenant" when there is no active tenant. The button stays
                // hidden until something else makes it visible.
                var tenantButton = _panelPublishing.AddItem
                    (new PushButtonData("FlexTenant", TenantService.ActiveTenant?.Name ?? "no tenant", path, typeof(FlexTenantSwitcherCommand).FullName)) as PushButton;
                tenantButton.LargeImage = LoadBitmap("integrate.ico");
                tenantButton.AvailabilityClassName = typeof(Flex.Revit.Addin.Applications.FlexTenantSwitchAvailability).FullName;
                tenantButton.ToolTip = "Change workspace";
                tenantButton.LongDescription = "Switch between different Flex workspaces";
                tenantButton.Visible = false;


                _panelPublishing.AddSeparator();
                //message builder
                var showPanelButton = _panelPublishing.AddItem
                    (new PushButtonData("FlexShowPanel", "Message Builder", path, typeof(FlexShowPanelCommand).FullName)) as PushButton;
                showPanelButton.LargeImage = LoadBitmap("comms.ico");
                showPanelButton.AvailabilityClassName = typeof(DocumentAvailability).FullName;
                showPanelButton.ToolTip = "Show and Edit Current Message Configuration";
                showPanelButton.LongDescription = "Show the Flex current message builder panel. Use this panel to see which 3D view, views, drawing sheets and schedules will be sent together with your message.";


                var stepByStepButton = _panelPublishing.AddItem
                    (new PushButtonData("FlexShowStepByStep", "Step By Step Guide", path, typeof(FlexShowStepByStepCommand).FullName)) as PushButton;

                stepByStepButton.LargeImage = LoadBitmap("stepbystep.ico");
                stepByStepButton.AvailabilityClassName = typeof(DocumentAvailability).FullName;
                stepByStepButton.ToolTip = "Show the Flex Step-by-Step getting started guide";
                stepByStepButton.LongDescription = "The Flex Step-by-Step Guide takes you through setting up a message template and creating your first Flex Message";

                //Show About Form
                var aboutButton = _panelPublishing.AddItem
                    (new PushButtonData("FlexAbout", "About Flex", path, typeof(FlexAboutCommand).FullName)) as PushButton;
                aboutButton.LargeImage = LoadBitmap("flex_transparent.ico");
                aboutButton.AvailabilityClassName = typeof(LandingPageAvailability).FullName;
                aboutButton.ToolTip = "Learn more about Xbim Flex";
                aboutButton.LongDescription = "Get more information about Flex and this Addin, and how you can use flex to share BIM data with your team, directly from Revit.";

                // Create the message view model
                mvvm = new MessageViewModel();
                

                // The view model must already exist here, because CreateFlexPanel passes mvvm to
                // the new panel; the updaters below get the same instance.
                RegisterFlexPanel(application);

                //create view updater
                var viewUpdater = new ViewUpdater(application.ActiveAddInId, mvvm);
                UpdaterRegistry.RegisterUpdater(viewUpdater);
                var filter = new ElementClassFilter(typeof(View));
                // Fires on addition or deletion of elements passing the View class filter and on
                // changes to the VIEW_NAME parameter; two nested ConcatenateChangeTypes calls
                // merge the three change types.
                UpdaterRegistry.AddTrigger(viewUpdater.GetUpdaterId(), filter,
                    ChangeType.ConcatenateChangeTypes(
                        ChangeType.ConcatenateChangeTypes(Element.GetChangeTypeElementAddition(), Element.GetChangeTypeElementDeletion()),
                        Element.GetChangeTypeParameter(new ElementId(BuiltInParameter.VIEW_NAME))));

                

                var projectUpdater = new ProjectUpdater(application.ActiveAddInId, mvvm);
                UpdaterRegistry.RegisterUpdater(projectUpdater);
                var projectInfoFilter = new ElementClassFilter(typeof(ProjectInfo));
                var projectLocationFilter = new ElementClassFilter(typeof(ProjectLocation));
                // Any change to a ProjectInfo or ProjectLocation element triggers the project
                // updater.
                UpdaterRegistry.AddTrigger(projectUpdater.GetUpdaterId(), projectInfoFilter, Element.GetChangeTypeAny());
                UpdaterRegistry.AddTrigger(projectUpdater.GetUpdaterId(), projectLocationFilter, Element.GetChangeTypeAny());

                application.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;

                // Application_Initialisation removes itself on its first call, so it runs once;
                // the two command handlers stay subscribed for every idle event.
                application.Idling += Application_Initialisation;
                application.Idling += FlexTenantSwitcherCommand.IdlingHandler;
                application.Idling += FlexSignInOutCommand.IdlingHandler;


                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any failure in the setup above is logged and reported to Revit as Failed; steps
                // that already ran are not undone.
                log.Error(ex, "Failed to initialize the Revit Addin application");
                return Result.Failed;
            }

        }

        /// <summary>
        /// Builds the panel, registers it as the provider of the dockable pane whose id comes from
        /// Constants.DockingGuid under the title Flex, and subscribes its OnActivateView to every
        /// view activation.
        /// </summary>
        private void RegisterFlexPanel(UIControlledApplication application)
        {
            // Create the dockable window
            flexPanel = CreateFlexPanel();

            //register the Flex Panel
            var data = new DockablePaneProviderData { FrameworkElement = flexPanel };
            data.InitialState = new DockablePaneState() { DockPosition = DockPosition.Right };
            var pane = new DockablePaneId(Constants.DockingGuid);
            application.RegisterDockablePane(pane, "Flex", flexPanel);

            application.ViewActivated += flexPanel.OnActivateView;
        }

        /// <summary>
        /// Runs on the first Idling event after startup, whose sender is the UIApplication needed
        /// for sign-in and panel set-up; it relies on flexPanel having been created in OnStartup.
        /// </summary>
        private void Application_Initialisation(object sender, IdlingEventArgs e)
        {

            log.Debug("Flex Application Initialisation: Signing in");

            var app = sender as UIApplication;
            // Unsubscribing first keeps this a one-time step even if sign-in or panel set-up below
            // throws.
            app.Idling -= Application_Initialisation;

            var silentSignIn = new FlexSilentSignInCommand();
            silentSignIn.Execute(app);

            flexPanel.Initialise(app);

        }

        /// <summary>
        /// Builds a WPF pack URI into the Icons folder of the Flex.Revit.Addin assembly; for
        /// example, lock.ico resolves to Icons/lock.ico inside that assembly, so the file must be
        /// embedded there.
        /// </summary>
        static BitmapImage LoadBitmap(string imageName)
        {
            return new BitmapImage(
               new Uri("pack://application:,,,/Flex.Revit.Addin;component/Icons/" + imageName, UriKind.Absolute));
        }

        /// <summary>
        /// Runs for each opened document and shows the Flex panel by running FlexShowPanelCommand
        /// against a UIApplication that wraps the sender as the Revit Application.
        /// </summary>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            var showWindow = new FlexShowPanelCommand();
            showWindow.Execute(new UIApplication(sender as Autodesk.Revit.ApplicationServices.Application));
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Closes the dialog only if it exists and is still visible.
            if (stepByStepDialog != null && stepByStepDialog.IsVisible)
            {
                stepByStepDialog.Close();
            }
            log.Information("Flex Plugin shutdown");

            // A new updater is built only to get its id; that id comes from the add-in id and a
            // fixed GUID, so it matches the one registered in OnStartup.
            var viewUpdater = new ViewUpdater(application.ActiveAddInId, mvvm);
            UpdaterRegistry.UnregisterUpdater(viewUpdater.GetUpdaterId());

            var projectUpdater = new ProjectUpdater(application.ActiveAddInId, mvvm);
            UpdaterRegistry.UnregisterUpdater(projectUpdater.GetUpdaterId());
            // Comes last so the shutdown message above is written before the log is closed.
            Log.CloseAndFlush();
            return Result.Succeeded;
        }
    }
}
