/*
 * Code-behind for the step-by-step window. Each button or list click stores a FlexExternalCommand,
 * and for sheets the selected sheet too, on the shared MessageViewModel, then passes the model to
 * FlexCommandHandler.Raise, so the work runs in the handler and not in the click. The handler's
 * MessageCreationStarted and MessageCreated events turn NewMessageButton and a progress flag off
 * and on, and while the flag is set further create clicks only beep. Location_Click does nothing
 * until Initialise has supplied the UIApplication. On closing, the window gives focus back to its
 * native owner.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Desktop.Addin.ViewModels;
using Serilog;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexStepByStep.xaml
    /// </summary>
    public partial class FlexStepByStep : Window
    {
        private readonly ILogger _log;
        
        /// <summary>
        /// Set between the handler's MessageCreationStarted and MessageCreated events;
        /// Create_Message_Click reads it to refuse a second request.
        /// </summary>
        bool messageCreationInProgress = false;

        /// <summary>
        /// Null until Initialise runs, which is why Location_Click calls PostCommand with ?. and
        /// does nothing while it is unset.
        /// </summary>
        private UIApplication _uiApplication;
        /// <summary>
        /// Win32 call used by OnClosing to bring the owner window to the front.
        /// </summary>
        [DllImport("USER32.DLL")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        public void Initialise(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
        }

        readonly FlexCommandHandler _commandHandler;
        private readonly MessageViewModel _messageData;
        public FlexStepByStep(FlexCommandHandler handler, MessageViewModel mvvm)
        {
            _messageData = mvvm;
            InitializeComponent();
            _log = Log.ForContext<FlexPanel>();

            // The bindings and the command handler share this one view model, so a Command set by
            // a click is what the handler receives.
            DataContext = _messageData;

            _commandHandler = handler;
            // These events drive NewMessageButton's enabled state and the
            // messageCreationInProgress flag.
            _commandHandler.MessageCreated += MessageCreated;
            _commandHandler.MessageCreationStarted += MessageCreationStarted;
        }

        private void MessageCreationStarted(FlexCommandHandler arg1, EventArgs arg2)
        {
            this.NewMessageButton.IsEnabled = false;
            messageCreationInProgress = true;
        }

        private void MessageCreated(FlexCommandHandler arg1, EventArgs arg2)
        {
            this.NewMessageButton.IsEnabled = true;
            messageCreationInProgress = false;
        }

        /// <summary>
        /// The base runs first, and any exception from reading or focusing the owner is swallowed,
        /// so it can't disturb the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            try
            {
                IntPtr parent = new WindowInteropHelper(this).Owner;
                // Owner is IntPtr.Zero when the window has no native owner, and then no window is
                // focused.
                if (parent != IntPtr.Zero)
                {
                    SetForegroundWindow(parent);
                }
            }
            catch (Exception)
            {

            }
        }

        private void Location_Click(object sender, RoutedEventArgs e)
        {
            // Get and store the target location command.
            RevitCommandId id = RevitCommandId.LookupPostableCommandId(PostableCommand.Location);

            // Post the command to Revit.
            _uiApplication?.PostCommand(id);

        }

        /// <summary>
        /// While a creation is in progress the click only beeps, so no second request is raised
        /// until MessageCreated clears the flag.
        /// </summary>
        private void Create_Message_Click(object sender, RoutedEventArgs e)
        {
            if (!messageCreationInProgress)
            {
                _messageData.Command = FlexExternalCommand.CreateMessageAuthenticated;
                _commandHandler.Raise(_messageData);
            }
            else
            {
                SystemSounds.Beep.Play();
            }
        }
        /// <summary>
        /// A click made while the view model reports IsLoading is ignored, with no sound or
        /// message.
        /// </summary>
        private void Show3dViewClick(object sender, RoutedEventArgs e)
        {
            if (!_messageData.IsLoading)
            {
                _messageData.Command = FlexExternalCommand.Show3dView;
                _commandHandler.Raise(_messageData);
            }
        }

        /// <summary>
        /// Unlike Show3dViewClick and Create_Message_Click, this handler and the ones below raise
        /// whether or not IsLoading or the creation flag is set.
        /// </summary>
        private void DuplicateTemplateClick(object sender, RoutedEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.DuplicateTemplate;
            _commandHandler.Raise(_messageData);
        }

       
        private void PreviewMessageClick(object sender, RoutedEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.PreviewMessage;       
            _commandHandler.Raise(_messageData);
        }

        /// <summary>
        /// Runs on a mouse event from the Sheets list; when nothing is selected, or the item is not
        /// a FlexViewMetaData, Command is still set to ShowSheet but nothing is raised.
        /// </summary>
        private void ShowSheet(object sender, MouseButtonEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.ShowSheet;

            //save the selected sheet to pass to the command handler
            if (Sheets.SelectedItem is FlexViewMetaData fvmd)
            {
                _messageData.Command = FlexExternalCommand.ShowSheet;
                // The handler receives only the view model, so the chosen sheet travels on it.
                _messageData.SelectedSheet = fvmd;
                _commandHandler.Raise(_messageData);
            }
            
        }

        private void BuildingName_Click(object sender, RoutedEventArgs e)
        {
            // Editing is left to the handler; this window only tells it which field, name or
            // address, to edit.
            _messageData.Command = FlexExternalCommand.EditBuildingName;
            _commandHandler.Raise(_messageData);
        }

        private void Address_Click(object sender, RoutedEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.EditBuildingAddress;
            _commandHandler.Raise(_messageData);
        }

        private void RenameTemplateClick(object sender, RoutedEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.RenameTemplate;
            _commandHandler.Raise(_messageData);
        }

        private void DeleteTemplateClick(object sender, RoutedEventArgs e)
        {
            _messageData.Command = FlexExternalCommand.DeleteTemplate;
            _commandHandler.Raise(_messageData);
        }


    }
}
