/*
 * Dockable Revit pane that binds its controls to a shared MessageViewModel and turns user actions
 * into requests on a FlexCommandHandler. Most handlers set messageData.Command to the wanted
 * action and pass that same view model to Raise, so Command is what tells the handler which work
 * to do. The pane also reacts to sign-in changes, building name edits, the start and end of
 * message creation, and save requests from the view model. When a different view is activated it
 * tracks that view's document and asks for a version check. Undoing or redoing the settings
 * transaction raises a restore.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Desktop.Addin.Services;
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using Flex.Revit.Addin.ViewModels;
using Serilog;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexPanel.xaml
    /// </summary>
    public partial class FlexPanel : IDockablePaneProvider
    {
        /// <summary>
        /// Shared view model: it is the pane's DataContext and the object passed to most Raise
        /// calls, so its Command value is overwritten before each request.
        /// </summary>
        private MessageViewModel  messageData;

        /// <summary>
        /// Step-by-step guide built in the constructor with the same handler and view model as the
        /// pane.
        /// </summary>
        private FlexStepByStep _stepByStepDlg;

        private readonly ILogger log;
        /// <summary>
        /// True from MessageCreationStarted until MessageCreated; while it is set,
        /// Create_Message_Click beeps instead of raising another request.
        /// </summary>
        private bool messageCreationInProgress = false;
        // required data when this window is used as a docking dialog
        private Guid m_targetGuid;
        /// <summary>
        /// Docking values stored by SetInitialDockingParameters; these defaults hold until that
        /// method is called.
        /// </summary>
        private DockPosition m_position = DockPosition.Right;
        private int m_left = 1;
        private int m_right = 1;
        private int m_top = 1;
        private int m_bottom = 1;

        // dialog initialization
        private UIApplication uiApplication;
        /// <summary>
        /// Receives every request this pane raises; its MessageCreationStarted and MessageCreated
        /// events drive the new message button.
        /// </summary>
        private FlexCommandHandler commandHandler;
        
        /// <summary>
        /// Creates an instance of the dockable dialogs form
        /// </summary>
        public FlexPanel(FlexCommandHandler handler, MessageViewModel mvvm)
        {
            // The view model becomes the DataContext and receives this pane's Dispatcher as
            // RevitDispatcher; the pane then subscribes to login, building-name, message-creation
            // and save events.
            messageData = mvvm;
            InitializeComponent();
            log = Log.ForContext<FlexPanel>();
            LogInService.LoggedInStatusChanged += LogInService_LoggedInStatusChanged;
            this.DataContext = messageData;
            messageData.RevitDispatcher = this.Dispatcher;
            messageData.BuildingNameChanged += BuildingNameChanged;
            commandHandler = handler;
            commandHandler.MessageCreated += MessageCreated;
            commandHandler.MessageCreationStarted += MessageCreationStarted;
            messageData.SaveChanges += SaveChanges;
            _stepByStepDlg = new FlexStepByStep(commandHandler, messageData);
        }

        /// <summary>
        /// Runs when the view model reports a change to persist: the changed selection is first
        /// copied into the current template, then the profile is saved.
        /// </summary>
        void SaveChanges(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Replaces the template's view id list with the UniqueIds of the views now
                // selected, in the order SelectedViews returns them.
                case "SelectedItems":
                    {
                        //update template settings
                        var selViews = messageData.AllViews.SelectedViews();
                        messageData.TemplateView.ViewUniqueIds = selViews.Select(f => f.UniqueId).ToList();
                    }
                    break;

                // Stores the chosen 3D view's UniqueId, or clears it when no 3D view is chosen.
                case "ContentView3d":
                    if (messageData.ContentView3d == null)
                        messageData.TemplateView.View3dUniqueId = null;
                    else
                        messageData.TemplateView.View3dUniqueId = messageData.ContentView3d.UniqueId;
                    break;
                default:
                    break;
            }
            // Every property name, including ones not matched above, leads to a save.
            SaveSettings();
        }

        private void BuildingNameChanged(object sender, BuildingNameChangedEventArgs e)
        {
            // A building name change reported by the view model is handled the same way as a click
            // on the building name button.
            this.messageData.Command = FlexExternalCommand.EditBuildingName;
            this.commandHandler.Raise(this.messageData);
        }

        private void SaveSettings()
        {
            
            // Nothing is saved until a document has been set active, because the save request
            // carries that document.
            if (messageData.ActiveDocument == null)
                return;
            // A separate view model carries the save command, so messageData.Command is left
            // untouched. A missing tenant id is stored as an empty string, and ToList gives the
            // profile its own copy of the template list.
            var saveMessage = new MessageViewModel
            {
                Command = FlexExternalCommand.SaveCommunicationProfile,
                ActiveDocument = messageData.ActiveDocument,
                StoreProfile = new FlexSettings
                {
                    TenantId = messageData.TenantIdentifier??"",
                    AssetId = messageData.AssetId,
                    LastTemplateName = messageData.TemplateView.TemplateName,
                    MessageTemplateSettings = messageData.TemplateSettings.ToList(),
                }
            };
            this.commandHandler.Raise(saveMessage);
        }

        private void MessageCreationStarted(FlexCommandHandler arg1, EventArgs arg2)
        {
            // Disabling the button and setting the flag together block a second create request
            // while one is in progress.
            this.NewMessageButton.IsEnabled = false;
            messageCreationInProgress = true;
        }

        private void MessageCreated(FlexCommandHandler handler, EventArgs msgArgs)
        {
            // Creation is allowed again once the handler reports that the message is done.
            this.NewMessageButton.IsEnabled = true;
            
            messageCreationInProgress = false;
        }

        private void ActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
        {
        }

        private void LogInService_LoggedInStatusChanged(object empty, LoginServiceChangeEventArgs loginEventArgs)
        {
            var isLoggedIn = loginEventArgs.IsLoggedIn;
            // When signed out, the name shows a sign-in prompt and the email is blank; the sign-in
            // status is read from LogInService in both cases.
            messageData.UserName = (isLoggedIn ? LogInService.User.Identity.Name : "Please sign in...");
            messageData.Email = (isLoggedIn ? LogInService.Email : "");
           
            messageData.SignInStatus = LogInService.GetSignInStatus();
        }

        /// <summary>
        /// Initialises the panel
        /// </summary>
        /// <param name="uiApplication"></param>
        public void Initialise(UIApplication uiApplication)
        {
            // Location_Click needs this to post Revit commands; until it is called, that button
            // does nothing.
            this.uiApplication = uiApplication;
        }


        /// <summary>
        /// Handles view activation: tracks the active document and its events
        /// </summary>
        internal void OnActivateView(object sender, ViewActivatedEventArgs e)
        {
            View currView = e.CurrentActiveView;
            View prevView = e.PreviousActiveView;
            var doc = e.Document;


            // when the document currently access is switched (allow for possibility that the
            // first view call could result in a null version).


            if (currView != null && currView != prevView)
            {
                // Removing each handler before adding it keeps one subscription per document even
                // when its views are activated many times, because removing a handler that is not
                // attached has no effect. DocumentChanged is attached on the application, not on
                // the document.
                doc.DocumentClosing -= DocumentClosing;
                doc.Application.DocumentChanged -= DocumentContentChanged;
                doc.DocumentClosing += DocumentClosing;
                doc.Application.DocumentChanged += DocumentContentChanged;
                messageData.SetActiveDocument(currView.Document);

                if (messageData.ShowStepByStepOnStartup)
                {
                    // A separate view model carries the guide command, as SaveSettings does, so
                    // the version check below does not overwrite it.
                    commandHandler.Raise(new MessageViewModel { Command = FlexExternalCommand.GettingStarted });
                }
                // Each switch to a different view also asks the handler, through the shared view
                // model, to check for the latest version.
                messageData.Command = FlexExternalCommand.CheckLatestVersion;
                commandHandler.Raise(messageData);
            }
        }

        private void DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Only the closing handler is detached here, and then the view model is told to close
            // down.
            var doc = sender as Document;
            if (doc != null)
            {
                doc.DocumentClosing -= DocumentClosing;
                messageData.CloseDown();
            }
        }

        private void DocumentContentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Undoing or redoing a transaction named "Flex Save Settings" means the stored
            // settings were rolled back or reapplied, so the view model is asked to restore them.
            if (e.Operation == UndoOperation.TransactionRedone)
            {
                // One restore is raised for each matching name the event reports.
                foreach (var name in e.GetTransactionNames())
                {
                    if (name == "Flex Save Settings")
                    {
                        messageData.Command = FlexExternalCommand.RestoreSettings;
                        commandHandler.Raise(messageData);
                    }
                }
            }
            else if (e.Operation == UndoOperation.TransactionUndone)
            {
                foreach (var name in e.GetTransactionNames())
                {
                    if (name == "Flex Save Settings")
                    {
                        messageData.Command = FlexExternalCommand.RestoreSettings;
                        commandHandler.Raise(messageData);
                    }
                }
            }
        }

        /// <summary>
        /// This is the implementation of the DockablePaneProvider Interface.
        /// This sets up the dockable page to be initially tabbed behind the 
        /// project browser - this can be changed by the user in the normal ways for a dockable window.
        /// </summary>
        /// <param name="data"></param>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;

            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Tabbed;
            
            data.InitialState.TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser;
            
        }

        /// <summary>
        /// Manage the placement of the dockable pane and its properties
        /// Called when the form is initialised (i.e. when it is instantiated.
        /// It may be changed after that.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="top"></param>
        /// <param name="bottom"></param>
        /// <param name="position"></param>
        /// <param name="targetGuid"></param>
        public void SetInitialDockingParameters(
          int left, int right, int top, int bottom,
          DockPosition position, Guid targetGuid)
        {
            m_position = position;
            m_left = left;
            m_right = right;
            m_top = top;
            m_bottom = bottom;
            m_targetGuid = targetGuid;
        }


        private void DockableDialogs_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }


        private void Location_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //use Revit command to edit site properties
            var postId = RevitCommandId.LookupPostableCommandId(PostableCommand.ProjectLocationSite);
            // The null-conditional call makes the click do nothing before Initialise has supplied
            // the UI application.
            uiApplication?.PostCommand(postId);
        }

        private void Create_Message_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!messageCreationInProgress)
            {
                messageData.Command = FlexExternalCommand.CreateMessageAuthenticated;
                this.commandHandler.Raise(messageData);
            }
            else
            {
                // A beep is the only feedback for a click made while creation is in progress.
                SystemSounds.Beep.Play();
            }

        }

        private void Show3dViewClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicks are ignored while the view model is loading.
            if (!messageData.IsLoading)
            {
                messageData.Command = FlexExternalCommand.Show3dView;
                commandHandler.Raise(messageData);
            }
        }

        private void SignInClick(object sender, System.Windows.RoutedEventArgs e)
        {
            messageData.Command = FlexExternalCommand.SignInOut;
            commandHandler.Raise(messageData);
        }

        private void DuplicateTemplateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            messageData.Command = FlexExternalCommand.DuplicateTemplate;
            commandHandler.Raise(messageData);
        }

        private void PreviewMessageClick(object sender, System.Windows.RoutedEventArgs e)
        {
            messageData.Command = FlexExternalCommand.PreviewMessage;
            commandHandler.Raise(messageData);
        }

        private void ShowSheet(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            messageData.Command = FlexExternalCommand.ShowSheet;
            // Nothing is raised unless the selected sheet item is a FlexViewMetaData, which is
            // handed to the handler as SelectedSheet.
            if (Sheets.SelectedItem is FlexViewMetaData selected)
            {
                messageData.Command = FlexExternalCommand.ShowSheet;
                messageData.SelectedSheet = selected;
                commandHandler.Raise(messageData);
            }
        }

        private void BuildingName_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.messageData.Command = FlexExternalCommand.EditBuildingName;
            commandHandler.Raise(messageData);
        }

        private void Address_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.messageData.Command = FlexExternalCommand.EditBuildingAddress;
            commandHandler.Raise(messageData);


        }

        private void RenameTemplateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.messageData.Command = FlexExternalCommand.RenameTemplate;
            commandHandler.Raise(messageData);
        }
        private void DeleteTemplateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.messageData.Command = FlexExternalCommand.DeleteTemplate;
            commandHandler.Raise(messageData);
        }

        private void GettingStarted_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            messageData.Command = FlexExternalCommand.GettingStarted;
            commandHandler.Raise(messageData);
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void TooManyElements_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
             // Hovering over the warning recounts the elements for the current view selection
             // through RevitService.
             messageData.ElementsInView = RevitService.CalculateViewSize(messageData);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link outside the pane; marking the event as handled stops any further
            // handling of the navigation request.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

      

     
    }
}
