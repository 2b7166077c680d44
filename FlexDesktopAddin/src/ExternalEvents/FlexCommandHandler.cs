/*
 * Runs the Revit-side work behind the Flex panel's commands. Execute receives a shared
 * MessageViewModel, switches on its Command, and uses that object for both input and results. Most
 * commands open one dialog, switch the active view or call RevitService once. Message creation is
 * the long path: it checks the view and the links, exports IFC inside a transaction that is rolled
 * back, caches camera angles, creates the asset, model and conversation on the server, starts
 * uploads into UploadTasks, waits for them, finalises the conversation and opens the edit page.
 * Some commands rewrite Command and call Raise again. Every failure ends in one error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Flex.Desktop.Addin.Commands;
using Flex.Desktop.Addin.Dialogs;
using Flex.Desktop.Addin.Services;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using Flex.Revit.Addin.Dialogs;
using Flex.Revit.Addin.Services;
using Flex.Revit.Addin.Utilities;
using Serilog;
using Xbim.Flex.Client;
using View = Autodesk.Revit.DB.View;

namespace Flex.Desktop.Addin.ExternalEvents
{
    /// <summary>
    /// Execute gets the Revit application, a logger and the same MessageViewModel instance that the
    /// panels hold, so values written here, such as ids, paths, flags and the FOV cache, are what
    /// the UI and later commands read.
    /// </summary>
    public class FlexCommandHandler : FlexEventWrapper<MessageViewModel>
    {
        /// <summary>
        /// Raised from the outer finally of CreateMessage, once per run that got past the tenant
        /// check, whether the run completed, was cancelled, stopped at a dialog or threw.
        /// </summary>
        public event Action<FlexCommandHandler, EventArgs> MessageCreated;
        /// <summary>
        /// Raised right after MessageCreationInProgress is set to true, before the element count is
        /// checked, so every start is matched by one MessageCreated.
        /// </summary>
        public event Action<FlexCommandHandler, EventArgs> MessageCreationStarted;

        /// <summary>
        /// Both raisers pass a new EventArgs, and the null-conditional invoke makes them do nothing
        /// when no handler is subscribed.
        /// </summary>
        private void OnMessageCreationStarted()
        {
            MessageCreationStarted?.Invoke(this, new EventArgs());
        }

        private void OnMessageCreated()
        {
            MessageCreated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Because Execute is async void, the caller gets control back at the first incomplete
        /// await, and an exception can't reach it. The outer catch is therefore the only place
        /// errors surface. ConfigureAwait(true) on each await keeps the continuations on the
        /// captured context, and the Revit API calls and dialogs that follow run there.
        /// </summary>
        public override async void Execute(UIApplication app, ILogger executionLogger, MessageViewModel messageData)
        {
            try
            {
                switch (messageData.Command)
                {
                    case FlexExternalCommand.None:
                        break;
                    case FlexExternalCommand.CheckLatestVersion:
                        await CheckLatestAsync(app, messageData).ConfigureAwait(true);
                        break;
                    case FlexExternalCommand.CalculateViewSize:
                        // Stores the element count of the content view. CreateMessage repeats this
                        // call and compares the result with the subscription limit.
                        messageData.ElementsInView = RevitService.CalculateViewSize(messageData);
                        break;
                    case FlexExternalCommand.GettingStarted:
                        new FlexShowStepByStepCommand().Execute(app);
                        break;
                    case FlexExternalCommand.RestoreSettings:
                        messageData.RestoreSettings();
                        break;
                    case FlexExternalCommand.Show3dView:
                        // The template view is validated before the commands that read it: showing
                        // the 3D view, renaming and authenticated message creation.
                        messageData.EnsureTemplateViewIsValid();
                        Show3dView(app, executionLogger, messageData);
                        break;
                    case FlexExternalCommand.SignInOut:
                        await SignInOutAsync(app, messageData).ConfigureAwait(true);
                        break;
                    case FlexExternalCommand.DuplicateTemplate:
                        DuplicateTemplate(app, messageData);
                        break;
                    case FlexExternalCommand.RenameTemplate:
                        messageData.EnsureTemplateViewIsValid();
                        RenameTemplate(app, messageData);
                        break;
                    case FlexExternalCommand.DeleteTemplate:
                        DeleteTemplate(app, messageData);
                        break;
                    case FlexExternalCommand.ShowSheet:
                        ShowSheet(app, messageData);
                        break;
                    case FlexExternalCommand.SaveCommunicationProfile:
                        // Writes the chosen profile flag into the Flex settings of the document
                        // the view model points at, not necessarily the active one.
                        RevitService.SaveFlexSettings(messageData.ActiveDocument, messageData.StoreProfile);
                        break;
                    case FlexExternalCommand.CreateMessageAuthenticated:
                        messageData.EnsureTemplateViewIsValid();
                        // When sign-in fails or is dismissed, the check below stays false and the
                        // command ends quietly, with no dialog. The same happens when no tenant is
                        // active.
                        if (!LogInService.IsLoggedIn) //force sign in
                        {
                            await SignInOutAsync(app, messageData).ConfigureAwait(true);
                        }

                        if (LogInService.IsLoggedIn && TenantService.ActiveTenant != null)
                        {
                            //recursive call now the user is signed in
                            messageData.Command = FlexExternalCommand.CreateMessage;
                            // The same view model goes back to Raise with Command now
                            // CreateMessage, so creation runs in its own Execute call through the
                            // branch below.
                            Raise(messageData);
                        }

                        break;
                    case FlexExternalCommand.CreateMessage:
                    {
                        // Re-entry guard: a CreateMessage that arrives while another is running is
                        // dropped, and no events are raised, because creationStarted is never set.
                        if (messageData.MessageCreationInProgress)
                        {
                            break;
                        }
                        // Checked before the token source is created. The inner try checks again,
                        // because the dialogs in between can run for a long time.
                        if (messageData.ContentView3d == null)
                        {
                            TaskDialog.Show("3D content definition",
                                "Please specify a 3D view to determine the data content of this message",
                                TaskDialogCommonButtons.Ok);
                            break;
                        }

                        // The source is handed to FlexProgressDialog, and its token is checked
                        // between steps. The outer finally disposes it on every exit.
                        var cts = new System.Threading.CancellationTokenSource();
                        // Set only once the in-progress flag is true, so MessageCreated is never
                        // raised for runs stopped by the guards above or by an invalid tenant.
                        var creationStarted = false;

                        try
                        {
                            var tenant = TenantService.ActiveTenant;
                            // Only the tenant's first client app is used, and its subscription
                            // plan supplies the element limit. Throwing here comes before
                            // creationStarted, so the outer catch at the bottom shows "Invalid
                            // Tenant" and no events fire.
                            var clientApp = tenant?.ClientApps.FirstOrDefault();
                            if (clientApp == null)
                            {
                                throw new Exception("Invalid Tenant");
                            }

                            messageData.MessageCreationInProgress = true;
                            creationStarted = true;
                            OnMessageCreationStarted();
                            messageData.MaxElementsInView = clientApp.SubscriptionPlan.MaximumModelEntities.Value;
                            messageData.ElementsInView = RevitService.CalculateViewSize(messageData);
                            // When the view is over the limit, the flag is cleared before the
                            // dialog. A Yes answer re-raises the view model as Show3dView so the
                            // user can edit the content view. The break leaves the switch, but
                            // both finally blocks still run.
                            if (messageData.TooManyElementsInView)
                            {
                                var dlg = new TaskDialog("Message too large")
                                {
                                    MainInstruction = "Do you want to edit the 3D content of the message?",
                                    MainContent =
                                        "The number of elements in the message 3D content exceeds the limits of your subscription. " +
                                        "You can try to use Revit's Visibility/Graphics, Filters, Section and Crop boxes to reduce the content of the view",
                                    CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                                    DefaultButton = TaskDialogResult.Yes,
                                    FooterText = 
                                        "Learn more about the <a href=\"http://vendor.example/pricing \">Professional Version</a>"
                                };

                                messageData.MessageCreationInProgress = false;
                                if (dlg.Show() == TaskDialogResult.Yes)
                                {
                                    messageData.Command = FlexExternalCommand.Show3dView;
                                    Raise(messageData);
                                }

                                break;
                            }

                            // Links found in the view don't block the message. The user can go on,
                            // in which case their content is left out, or answer No, which clears
                            // the flag and stops.
                            var externalReferences = RevitService.GetRvtLinksInView(messageData);
                            if (externalReferences.Any())
                            {
                                var dlg = new TaskDialog("External Revit Links")
                                {
                                    MainInstruction = "Do you want to continue drafting this message?",
                                    MainContent =
                                        "The 3D content of the message contains links to other Revit models. " +
                                        "Support for model linking is available in the Professional version of Flex\n"
                                };
                                // Appends the link names, one per line, under the warning text.
                                dlg.MainContent += "\nContent from these files will be ignored\n" +
                                                   string.Join("\n", externalReferences);
                                dlg.FooterText = "Learn more about the <a href=\"http://vendor.example/pricing \">Professional Version</a>";
                                dlg.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                                dlg.DefaultButton = TaskDialogResult.Yes;

                                if (dlg.Show() == TaskDialogResult.No)
                                {
                                    messageData.MessageCreationInProgress = false;
                                    break;
                                }
                            }

                            var cToken = cts.Token;
                            var flexProgressDlg = new FlexProgressDialog(cts, executionLogger);
                            // Makes the Revit main window the owner of the progress dialog, so it
                            // stays in front of Revit. Every other dialog in this class gets its
                            // owner the same way, except in EditBuildingName and
                            // ValidForPublishing.
                            new RevitHandle(app).SetAsOwnerTo(flexProgressDlg);

                            //Do the work
                            try
                            {
                                // A break inside this try still runs its finally, which closes the
                                // progress dialog and clears the in-progress flag.
                                if (messageData.ContentView3d == null)
                                {
                                    TaskDialog.Show("Specify a 3D view",
                                        "Flex Requires a 3D View to define the 3D content of the message to be sent",
                                        TaskDialogCommonButtons.Ok);
                                    messageData.MessageCreationInProgress = false;
                                    break;
                                }

                                //check if we have the required name
                                if (string.IsNullOrWhiteSpace(messageData.BuildingName))
                                {
                                    // The name dialog starts empty. OK stores the name on the view
                                    // model only; the document itself is not renamed here. Any
                                    // other result stops the run.
                                    var nameDlg = new FlexAssetNameDialog(null);
                                    new RevitHandle(app).SetAsOwnerTo(nameDlg);
                                    var result = nameDlg.ShowDialog();
                                    if (result == true)
                                    {
                                        messageData.BuildingName = nameDlg.AssetName;
                                    }
                                    else
                                    {
                                        messageData.MessageCreationInProgress = false;
                                        break;
                                    }
                                }

                                var doc = app.ActiveUIDocument.Document;
                                // The export works on messageData.ActiveDocument while later steps
                                // use the active UI document. If they differ, the run throws into
                                // the general catch, which cleans up and rethrows.
                                if (!doc.Equals(messageData.ActiveDocument))
                                {
                                    throw new Exception("Active Document is incorrect");
                                }

                                //mark it to avoid the user clicking on send message while this is still executing
                                messageData.Subject = "";

                                // Sign-in is checked again because the session can end after
                                // CreateMessageAuthenticated did its check.
                                if (!LogInService.IsLoggedIn)
                                {
                                    flexProgressDlg.MessageLogger.Warning("Cannot send message - Not signed in");
                                    throw new FlexRevitException("User not signed in: " + messageData.Command);
                                }

                                //show form
                                flexProgressDlg.PanelMainMessage = "Creating Message";
                                flexProgressDlg.PanelSubMessage = "Exporting 3D Content";
                                executionLogger.Information("Creating Message: Exporting 3D Content");

                                // The dialog is shown modelessly. Synchronous Dispatcher.Invoke
                                // calls at Render and then Background priority make WPF first run
                                // queued work of higher priority, such as layout and rendering, so
                                // the dialog is painted before the blocking export. The later
                                // Background invokes serve the same purpose for each status line.
                                flexProgressDlg.Show();
                                flexProgressDlg.Dispatcher.Invoke(() => flexProgressDlg.PanelSubMessage = "Exporting 3D Content",
                                    System.Windows.Threading.DispatcherPriority.Render);
                                flexProgressDlg.Dispatcher.Invoke(
                                    () => flexProgressDlg.PanelSubMessage = "Exporting 3D Content",
                                    System.Windows.Threading.DispatcherPriority.Background);

                                // A cancel at this point uses break rather than throw, so the
                                // cancelled message and the cleanup are skipped, because nothing
                                // has been exported yet.
                                if (cToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                // Fills ExportedModelPaths and processes the IFC. From here on,
                                // CleanUpIfcExport has files to delete when something fails.
                                ExportIfcModel(messageData, flexProgressDlg, executionLogger); //view to ifc export Transaction must be opened

                                cToken.ThrowIfCancellationRequested();

                                flexProgressDlg.Dispatcher.Invoke(() => flexProgressDlg.PanelSubMessage = "3D Content Exported",
                                    System.Windows.Threading.DispatcherPriority.Background);
                                executionLogger.Information("3D Content Exported");

                                // Must run after ExportIfcModel has rolled back its transaction.
                                // GetFieldOfViewAndDir may open a transaction of its own, and
                                // Revit can't start one while another is open.
                                CacheFOVAndDir(app, messageData);


                                flexProgressDlg.Dispatcher.Invoke(
                                    () => flexProgressDlg.PanelSubMessage = "Initialising Flex Message",
                                    System.Windows.Threading.DispatcherPriority.Background);
                                executionLogger.Information("Initialising Flex Message");
                                cToken.ThrowIfCancellationRequested();
                                // The ids returned by the server are copied onto the view model.
                                // The upload calls and the edit URL below read them from there.
                                var msgArgs = await InitialiseMessageAsync(app, executionLogger, messageData).ConfigureAwait(true);
                                messageData.TenantName = msgArgs.TenantName;
                                messageData.TenantIdentifier = msgArgs.TenantIdentifier;
                                messageData.TenantId = msgArgs.TenantId;
                                messageData.AssetId = msgArgs.AssetId;
                                messageData.ModelId = msgArgs.ModelId;
                                messageData.ConversationId =
                                    msgArgs.ConversationDefinition.Conversation.Id.Value;
                                messageData.MessageId = msgArgs.ConversationDefinition.Message.Id.Value;
                                // Replaces the dialog's logger with one enriched from the view
                                // model, so every later entry carries the message's ids.
                                flexProgressDlg.MessageLogger = executionLogger.ForContext(new MessageEnricher(messageData));

                                // Both collections outlive a run, ExportSheets on the view model
                                // and UploadTasks as a field. Without clearing them, a second
                                // message would re-upload or wait on the first message's tasks.
                                messageData.ExportSheets.Clear(); //clear content to be exported
                                UploadTasks.Clear();

                                //start uploads asynchronously

                                //first upload the IfC (we need a definition in order to export content)
                                cToken.ThrowIfCancellationRequested();
                                // The model upload is started and not awaited, so it runs while
                                // the images below are exported. Errors in it surface at
                                // Task.WhenAll.
                                UploadTasks.Add(UploadModelAsync(app, messageData, flexProgressDlg.MessageLogger));


                                //then upload the 3D views as sheets
                                cToken.ThrowIfCancellationRequested();
                                flexProgressDlg.Dispatcher.Invoke(
                                    () => flexProgressDlg.PanelSubMessage = "Exporting Main 3D Image",
                                    System.Windows.Threading.DispatcherPriority.Background);
                                flexProgressDlg.MessageLogger.Information("Exporting Main 3D image");

                                //first export main content
                                var mainContentSheet = RevitService.ExportToImage(doc, messageData.ContentView3d);
                                messageData.ContentView3d.Thumb = mainContentSheet.Thumb;
                                messageData.ExportSheets.Add(mainContentSheet);
                                UploadTasks.Add(FlexCommsService.UploadSheetAsync(mainContentSheet, messageData.ConversationId, messageData.MessageId, messageData, flexProgressDlg.MessageLogger));


                                //then export the sheets, schedules and views
                                flexProgressDlg.Dispatcher.Invoke(
                                    () => flexProgressDlg.PanelSubMessage =
                                        "Exporting Sheets, Views and Schedules",
                                    System.Windows.Threading.DispatcherPriority.Background);
                                flexProgressDlg.MessageLogger.Information(
                                    "Exporting Sheets, Views and Schedules");
                                cToken.ThrowIfCancellationRequested();
                                // Schedules are skipped by comparing the ViewType string. When
                                // ExportToImage returns null, nothing is added or uploaded, but
                                // the status line still reports the view as exported.
                                foreach (var sheet in messageData.AllViews.SelectedViews()
                                    .Where(v => v.ViewType != ViewType.Schedule.ToString()))
                                {
                                    var sheetOrView = RevitService.ExportToImage(doc, sheet); //gets a mix of views and sheets
                                    if (sheetOrView != null)
                                    {
                                        messageData.ExportSheets.Add(sheetOrView); //adding the prepared and exported view
                                        UploadTasks.Add(FlexCommsService.UploadSheetAsync(sheetOrView,
                                            messageData.ConversationId, messageData.MessageId, messageData, flexProgressDlg.MessageLogger));
                                        cToken.ThrowIfCancellationRequested();
                                    }

                                    flexProgressDlg.Dispatcher.Invoke(
                                        () => flexProgressDlg.PanelSubMessage =
                                            sheet.ViewName + " exported",
                                        System.Windows.Threading.DispatcherPriority.Background);
                                    flexProgressDlg.MessageLogger.Information(
                                        "Exporting View {viewName}", sheet.ViewName);
                                }


                                //wait until all uploads are complete
                                try
                                {
                                    flexProgressDlg.MessageLogger.Information("Uploading to Flex");
                                    flexProgressDlg.Dispatcher.Invoke(
                                        () => flexProgressDlg.PanelSubMessage = "Uploading to Flex.....",
                                        System.Windows.Threading.DispatcherPriority.Background);
                                    // Only faulted tasks stop the flow here; the bool results are
                                    // not read. Any fault is wrapped in a FlexRevitException, and
                                    // that reaches the general catch, which cleans up the export;
                                    // a cancellation goes on to the cancellation catch.
                                    await Task.WhenAll(UploadTasks).ConfigureAwait(true);
                                    flexProgressDlg.Dispatcher.Invoke(
                                        () => flexProgressDlg.PanelSubMessage = "Upload to Flex completed",
                                        System.Windows.Threading.DispatcherPriority.Background);
                                    flexProgressDlg.MessageLogger.Information("Upload to Flex completed");
                                    cToken.ThrowIfCancellationRequested();
                                }
                                catch (Exception ex) when (!(ex is OperationCanceledException))
                                {
                                    // The filter lets OperationCanceledException pass through
                                    // untouched, so a cancel reaches the cancellation catch and
                                    // not the general one.
                                    flexProgressDlg.MessageLogger.Error(ex, "Failed to upload comms sheet data");
                                    throw new FlexRevitException(
                                        "Failed to upload schedule or sheet data: " + messageData.Command,
                                        ex);
                                }

                                //then finally complete
                                try
                                {
                                    flexProgressDlg.Dispatcher.Invoke(
                                        () => flexProgressDlg.PanelSubMessage =
                                            "Finalising Flex Message",
                                        System.Windows.Threading.DispatcherPriority.Background);
                                    flexProgressDlg.MessageLogger.Information(
                                        "Finalising Flex Message");
                                    cToken.ThrowIfCancellationRequested();
                                    // Runs only after every upload finished without a fault, so
                                    // the conversation is finalised only once its content is on
                                    // the server.
                                    await FlexCommsService.UpdateConversationAsync(messageData, flexProgressDlg.MessageLogger).ConfigureAwait(true);

                                    // The URL is CommsHomeEndPoint, then the tenant identifier,
                                    // then "conversations", the conversation id, "edit" and the
                                    // message id. With the values "t1", "c7" and "m9" it ends in
                                    // "/t1/conversations/c7/edit/m9".
                                    var editPage =
                                        $"{Constants.CommsHomeEndPoint}/{messageData.TenantIdentifier}/conversations/{messageData.ConversationId}/edit/{messageData.MessageId}";
                                    flexProgressDlg.Dispatcher.Invoke(
                                        () => flexProgressDlg.PanelSubMessage =
                                            "Launching Flex Message " + editPage,
                                        System.Windows.Threading.DispatcherPriority.Background);
                                    flexProgressDlg.MessageLogger.Information(
                                        "Launching Flex Message {commsUrl}", editPage);
                                    // Hands the edit URL to Process.Start. If this throws, the
                                    // catch below wraps the exception as a failure to create the
                                    // conversation, even though the server step already succeeded.
                                    System.Diagnostics
                                        .Process
                                        .Start(
                                            editPage);
                                }
                                catch (Exception ex) when (!(ex is OperationCanceledException))
                                {
                                    flexProgressDlg.MessageLogger.Error(ex,
                                        "Failed to update conversation");
                                    throw new FlexRevitException(
                                        "Failed to create conversation: " + messageData.Command,
                                        ex);
                                }

                                flexProgressDlg.Dispatcher.Invoke(
                                    () => flexProgressDlg.PanelSubMessage = "Message creation completed",
                                    System.Windows.Threading.DispatcherPriority.Background);
                                flexProgressDlg.MessageLogger.Information("Message creation completed");
                            }
                            catch (OperationCanceledException)
                            {
                                // Deletes the exported files and tells the user. The exception is
                                // not rethrown, so the outer catch shows no error dialog.
                                flexProgressDlg.MessageLogger.Information("Message operation cancelled");
                                CleanUpIfcExport(messageData);
                                TaskDialog.Show("Flex Message Creation", "Flex message creation has been cancelled", TaskDialogCommonButtons.Ok);
                            }
                            catch (Exception e)
                            {
                                // Deletes the exported files and then rethrows. The finally closes
                                // the progress dialog before the outer catch shows the error.
                                flexProgressDlg.MessageLogger.Error(e, "Message dispatch Failed");
                                CleanUpIfcExport(messageData);
                                throw;
                            }
                            finally
                            {
                                flexProgressDlg.Close();
                                // Cleared on every exit from the inner try, so the re-entry guard
                                // never stays set after a failure.
                                messageData.MessageCreationInProgress = false;
                            }

                        }
                        finally
                        {
                            cts.Dispose();
                            // Lets the panels enable their New Message button again, on every
                            // exit after creation started.
                            if (creationStarted)
                                OnMessageCreated();
                        }

                        break;
                    }
                    case FlexExternalCommand.EditBuildingName:
                        // The project name is changed only when it differs from the name on the
                        // view model, which avoids a rename that would change nothing.
                        if (messageData.BuildingName !=
                            app.ActiveUIDocument.Document.ProjectInformation.Name)
                        {
                            RevitService.RenameBuilding(
                                app.ActiveUIDocument.Document, messageData.BuildingName);
                        }

                        break;
                    case FlexExternalCommand.EditBuildingAddress:
                        EditBuildingAddress(app, messageData);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Appends the message of every inner exception on its own line. A
                // FlexRevitException "Failed to initialise conversation: CreateMessage" that wraps
                // "No active tenant set" is shown as "CreateMessage execution failed." followed by
                // those two lines.
                executionLogger.Error(ex, "Unexpected Error executing command: {command}",
                    messageData.Command);
                string msg = ex.Message;
                var inEx = ex.InnerException;
                while (inEx != null)
                {
                    msg += System.Environment.NewLine + inEx.Message;
                    inEx = inEx.InnerException;
                }
                TaskDialog.Show("Flex Error", $"{messageData.Command} execution failed.{System.Environment.NewLine}{msg}",
                    TaskDialogCommonButtons.Ok);
            }
        }

        /// <summary>
        /// For each exported path, deletes the file and its sibling .log file if they exist, and
        /// deletes the .zip sibling only for the first path. For a.ifc and b.ifc in one folder, it
        /// deletes a.ifc, a.log, a.zip, b.ifc and b.log. ExportedModelPaths has to be set before
        /// this is called.
        /// </summary>
        public static void CleanUpIfcExport(MessageViewModel mvm)
        {
            bool first = true;
            foreach (var exportedModelPath in mvm.ExportedModelPaths.Select(v => v.Path))
            {
                if (File.Exists(exportedModelPath))
                    File.Delete(exportedModelPath);
                var logFile = Path.ChangeExtension(exportedModelPath, ".log");
                if (File.Exists(logFile))
                    File.Delete(logFile);
                if (first)
                {
                    var zipFile = Path.ChangeExtension(exportedModelPath, ".zip");
                    if (File.Exists(zipFile))
                        File.Delete(zipFile);
                    first = false;
                }
            }
        }

        private void CacheFOVAndDir(UIApplication app, MessageViewModel data)
        {
            var doc = app.ActiveUIDocument.Document;
            /*
             * 1. Get a unique list of all the IDs of 3D views to be exported
             *  - The selected 3D views
             *  - 3d Views placed on selected sheets (we don't use the selected sheets themselves as revit is picky about types of sheets etc
             *
             * 2. Create a dictionary of the updates necessary
             *  - get the IDs we don't already have a caached FovDir Dictionary for
             *  - extract the FovDir from each of these
             */

            //1.1
            var perspectiveViews =
                data.AllViews.SelectedViews().Where(v => v.ViewType == ViewType.ThreeD.ToString())
                    .Select(
                        v => doc.GetElement(v.ElementId) as View3D
                    )
                    .Where(v => v.IsPerspective).ToList();
            //1.2
            var perspectiveViewsOnSheets = data.AllViews.SelectedViews().Where(v => v.ViewType == ViewType.DrawingSheet.ToString())
                .Select(v => doc.GetElement(v.ElementId) as ViewSheet)
                .SelectMany(s => s.GetAllPlacedViews())
                .Select(id => doc.GetElement(id))
                .OfType<View3D>()
                .Where(v => v.IsPerspective);

            //2
            var vTemplate = doc.GetElement(data.ContentView3d.UniqueId) as View3D;
            // The content view is looked up by its UniqueId and joins the list only if it is
            // perspective, because only perspective views have a field of view to cache.
            if (vTemplate.IsPerspective) perspectiveViews.Add(vTemplate);

            // A new dictionary replaces any cache from an earlier run, so the cache only holds
            // views from the current selection.
            data.FovDirCache = new Dictionary<string, FOVandDIR>();
            foreach (var view in perspectiveViews.Concat(perspectiveViewsOnSheets))
            {
                // A view that is selected directly and also placed on a selected sheet, or that is
                // also the content view, is measured only once and keyed by UniqueId.
                if (data.FovDirCache.ContainsKey(view.UniqueId))
                    continue;

                var fovAndDir = GetFieldOfViewAndDir(view);
                data.FovDirCache.Add(view.UniqueId, fovAndDir);
            }
        }

        /// <summary>
        /// Measures the vertical angle between the eye and two points: the middle of the crop box's
        /// top edge and the middle of its bottom edge, both on the crop box's Max.Z face and moved
        /// into model coordinates. The direction is the unit vector from the eye to the centre of
        /// that face. If each edge point is 30° off the centre line, AngleTo returns π/3 radians,
        /// and the 180/π factor turns that into 60 degrees.
        /// </summary>
        private static FOVandDIR GetFieldOfViewAndDir(View3D view)
        {
            if (view == null || !view.IsPerspective)
                throw new FlexRevitException("Field of view is only available for perspective view");


            /// START Get FOV /// 
            var cropbox = view.CropBox;
            // The eye position is read once, before any change made in the transaction, and is
            // used with whichever set of points is chosen below.
            var eyePosition = view.GetOrientation().EyePosition;
            var fmax =
                cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d, cropbox.Max.Y, cropbox.Max.Z));
            var fmin =
                cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d, cropbox.Min.Y, cropbox.Max.Z));
            var fmidch = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                (cropbox.Min.Y + cropbox.Max.Y) / 2d, cropbox.Max.Z));
            var far = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
            double FOV;

            //camera is zoomed, need to zoom out to get real FOV
            if (far.AsDouble() > 100d)
            {
                //this is risky as the view 3d might be linked to a sheet
                using (var t = new Transaction(view.Document, "Reading 3D view bounding box"))
                {
                    t.Start();
                    // If the parameter is read-only, the view is unlocked and the parameter read
                    // again, since the old parameter object still reports the locked state.
                    if (far.IsReadOnly)
                    {
                        view.Unlock();
                        far = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
                    }

                    if (far.IsReadOnly)
                    {
                        // When the far bound still can't be changed, the points are taken on the
                        // plane at local Z -0.1 instead of Max.Z. Only the distance along the view
                        // changes; the angle rays keep their direction.
                        fmax = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            cropbox.Max.Y, -0.1));
                        fmin = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            cropbox.Min.Y, -0.1));
                        fmidch = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            (cropbox.Min.Y + cropbox.Max.Y) / 2d, -0.1));
                    }
                    else
                    {
                        // Setting the far offset to 50 changes the crop box, so the CropBox is
                        // read again before the three points are recomputed.
                        far.Set(50d);

                        cropbox = view.CropBox;
                        fmax = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            cropbox.Max.Y, cropbox.Max.Z));
                        fmin = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            cropbox.Min.Y, cropbox.Max.Z));
                        fmidch = cropbox.Transform.OfPoint(new XYZ((cropbox.Max.X + cropbox.Min.X) / 2d,
                            (cropbox.Min.Y + cropbox.Max.Y) / 2d, cropbox.Max.Z));
                    }

                    // Rollback undoes both the far offset change and the unlock. Only the computed
                    // points leave this block.
                    t.RollBack();
                }
            }

            var firstvec = fmax - eyePosition;
            var secondvec = fmin - eyePosition;
            FOV = firstvec.AngleTo(secondvec) * (180 / Math.PI);
            var dir = (fmidch - eyePosition).Normalize();
            return new FOVandDIR(FOV, dir);
            /// END Get FOV ///
        }

        private void RenameTemplate(UIApplication app, MessageViewModel messageData)
        {
            // The dialog gets the whole view model and does all the renaming itself; its result is
            // not read here.
            var dlg = new FlexRenameTemplateDialog(messageData);
            new RevitHandle(app).SetAsOwnerTo(dlg);
            dlg.ShowDialog();
        }

        private void DeleteTemplate(UIApplication app, MessageViewModel messageData)
        {
            var dlg = new TaskDialog("Flex Delete Template")
            {
                Id = FlexExternalCommand.DeleteTemplate.ToString(),
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                Title = "Flex: Delete Template.",
                TitleAutoPrefix = false
            };
            // At least one template must remain, so with one template or none only an information
            // dialog is shown.
            if (messageData.TemplateSettings.Count < 2)
            {
                dlg.MainInstruction = "You cannot delete the last template.";
                dlg.CommonButtons = TaskDialogCommonButtons.Ok;
                dlg.DefaultButton = TaskDialogResult.Ok;
                dlg.Show();
            }
            else
            {
                dlg.AllowCancellation = true;
                dlg.MainInstruction = "Do you want to delete this template.";
                dlg.MainContent = messageData.TemplateView.TemplateName;
                dlg.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                // No is the default button, so pressing Enter doesn't delete. Only Yes removes the
                // current TemplateView from TemplateSettings.
                dlg.DefaultButton = TaskDialogResult.No;

                if (dlg.Show() == TaskDialogResult.Yes)
                {
                    messageData.TemplateSettings.Remove(messageData.TemplateView);
                }
            }
        }

        private void EditBuildingAddress(UIApplication app, MessageViewModel messageData)
        {
            // The dialog starts with the project's current address. Only OK writes the new
            // address, to the view model first and then to the document.
            var dlg = new FlexAddressDialog(app.ActiveUIDocument.Document.ProjectInformation.Address);
            new RevitHandle(app).SetAsOwnerTo(dlg);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                messageData.Address = dlg.Address;
                RevitService.EditAddress(app.ActiveUIDocument.Document, dlg.Address);
            }
        }

        private void EditBuildingName(UIApplication app, MessageViewModel messageData)
        {
            // The dialog starts with the current project name. OK renames the document first and
            // then updates the view model, so both end up with the same name.
            var dlg = new FlexAssetNameDialog(app.ActiveUIDocument.Document.ProjectInformation.Name);

            var result = dlg.ShowDialog();
            if (result == true)
            {
                RevitService.RenameBuilding(app.ActiveUIDocument.Document, dlg.AssetName);
                messageData.BuildingName = dlg.AssetName;
            }
        }

        private bool ValidForPublishing(UIApplication app, ILogger logger, MessageViewModel messageData)
        {
            try
            {
                var doc = app.ActiveUIDocument.Document;

                // Three checks run in order: geographic location, project name, subject. A Yes to
                // the location question posts Revit's Location command and returns false, so
                // publishing stops while the user sets the site.
                if (string.IsNullOrEmpty(messageData.PlaceName) &&
                    MessageBox.Show("Geographic location not specified", "Do you want to select the geographic location for the site?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var geolocationCommand = RevitCommandId.LookupPostableCommandId(PostableCommand.Location);
                    app?.PostCommand(geolocationCommand);
                    logger.Information("User cancelled publishing to set location");
                    return false;
                }

                //check if we have the required name
                if (string.IsNullOrEmpty(doc.ProjectInformation.Name))
                {

                    // Unlike the name prompt in CreateMessage, OK here renames the project in the
                    // document as well as on the view model.
                    var nameDlg = new FlexAssetNameDialog(null);
                    var result = nameDlg.ShowDialog();
                    if (result == true)
                    {
                        RevitService.RenameBuilding(app.ActiveUIDocument.Document, nameDlg.AssetName);
                        messageData.BuildingName = nameDlg.AssetName;
                    }
                    else
                    {
                        logger.Information("User cancelled publishing when setting building name");
                        return false;
                    }
                }

                if (string.IsNullOrWhiteSpace(messageData.Subject))
                {

                    var subjectDlg = new FlexMessageSubjectDialog(null);
                    new RevitHandle(app).SetAsOwnerTo(subjectDlg);
                    var result = subjectDlg.ShowDialog();
                    if (result == true)
                    {
                        messageData.Subject = subjectDlg.NewName;
                    }
                    else
                    {
                        logger.Information("User cancelled publishing when setting subject");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure in the checks, including one from a dialog, is wrapped with the
                // command name, so the caller sees a single exception type.
                throw new FlexRevitException("Failed to validate for publishing: " + messageData.Command, e);
            }
        }

        /// <summary>
        /// The sign-in window is owned by the WPF root visual behind Revit's main window handle.
        /// The result is read from LogInService after the attempt, so a cancelled sign-in returns
        /// false.
        /// </summary>
        private async Task<bool> SignedInAsync(UIApplication app)
        {
            if (!LogInService.IsLoggedIn)
            {
                //use the hidden root visual of the revit process as a owner
                
                await LogInService.SignInAsync((Window)HwndSource.FromHwnd(app.MainWindowHandle).RootVisual).ConfigureAwait(false);
            }
            return LogInService.IsLoggedIn;
        }

        private async Task<MessageCreatedEventArgs> InitialiseMessageAsync(UIApplication app, ILogger executionLogger, MessageViewModel messageData)
        {
            try
            {
                //get or create the comms asset
                var asset = await AssetService.GetOrCreateAssetAsync(messageData).ConfigureAwait(false);
                if (asset == null || !asset.TenantGuid.HasValue)
                    throw new Exception("Failed to get valid Asset");
                var tenant = TenantService.ActiveTenant;
                if (tenant == null)
                    throw new Exception("No active tenant set");

                //now create the model
                var model = await AssetService.CreateModelAsync(asset).ConfigureAwait(false);

                if (model == null)
                    throw new Exception("Failed to create valid Model");

                // These ids and tenant names are what Execute copies onto the view model once this
                // method returns.
                var msgArgs = new MessageCreatedEventArgs();
                msgArgs.TenantId = asset.TenantGuid.Value;
                msgArgs.AssetId = asset.AssetId.Value;
                msgArgs.ModelId = model.AssetModelId.Value;
                msgArgs.TenantName = tenant.Name;
                msgArgs.TenantIdentifier = tenant.Identifier;


                // The subject is sent empty. The address, building name and coordinates come from
                // the view model.
                var convCreate = new Xbim.Flex.Comms.Client.ConversationCreate
                {
                    AssetId = msgArgs.AssetId,
                    TenantId = msgArgs.TenantId,
                    Subject = "",
                    Address = messageData.Address,
                    BuildingName = messageData.BuildingName,
                    Location = new Xbim.Flex.Comms.Client.Point
                    {
                        Latitude = messageData.Latitude,
                        Longitude = messageData.Longitude
                    }
                };

                var msgCreate = new Xbim.Flex.Comms.Client.MessageCreate
                {
                    AssetId = msgArgs.AssetId,
                    ModelId = msgArgs.ModelId
                };

                msgArgs.ConversationDefinition = new ConversationDefinition
                {
                    ConversationCreate = convCreate,
                    MessageCreate = msgCreate
                };
                // Posting fills in the Conversation and Message objects whose ids Execute reads
                // next. A null id there throws outside this try block.
                await msgArgs.ConversationDefinition.PostConversationAsync().ConfigureAwait(false);

                return msgArgs;
            }
            catch (Exception e)
            {
                executionLogger.Error(e, "Failed to initialise conversation for command {command}", messageData.Command);
                // The error is logged here and then wrapped, so Execute's outer catch logs it
                // again under "Unexpected Error".
                throw new FlexRevitException("Failed to initialise conversation: " + messageData.Command, e);
            }
        }

        private void ExportIfcModel(MessageViewModel messageData, FlexProgressDialog flexProgressDlg, ILogger logger)
        {
            // The export needs an open transaction, and it is always rolled back so nothing it
            // changes stays in the model. If Start fails, nothing is exported and
            // ExportedModelPaths keeps its old value.
            using (var t = new Transaction(messageData.ActiveDocument, "Flex Export Ifc"))
            {
                if (t.Start() == TransactionStatus.Started)
                {
                    messageData.ExportedModelPaths =
                        RevitService.ExportIfcModel(messageData, flexProgressDlg);

                    flexProgressDlg.Dispatcher.Invoke(() => flexProgressDlg.PanelSubMessage = "Main 3D Content Exported",
                        System.Windows.Threading.DispatcherPriority.Background);

                    RevitService.ProcessIfcModel(messageData, flexProgressDlg, logger.ForContext(typeof(RevitService)));
                }
                t.RollBack();
            }
        }

        /// <summary>
        /// Holds the model and image uploads of one message run. It is cleared at the start of each
        /// run's upload phase and awaited as a whole with Task.WhenAll.
        /// </summary>
        private List<Task<bool>> UploadTasks = new List<Task<bool>>();
        private async Task<bool> UploadModelAsync(UIApplication app, MessageViewModel mvm, ILogger logger)
        {
            // The check reads the path the IFC export stored on the content view. Because the
            // method is async, the exception ends up in the returned task and surfaces at
            // Task.WhenAll, not at the call that adds the task.
            var ifcFile = mvm.ContentView3d.ExportedPath;
            if (string.IsNullOrWhiteSpace(ifcFile) || !File.Exists(ifcFile))
                throw new Exception("Ifc Model export failed");


            var success = await FlexCommsService
                .UploadModelAsync(mvm, $"Conversation:#{mvm.ConversationId} Message:#{mvm.MessageId}", logger).ConfigureAwait(false);

            // Progress advances only after the upload finished without throwing. The upload's bool
            // result is returned unchanged.
            mvm.StepProgress(null);

            return success;
        }

        private void ShowSheet(UIApplication app, MessageViewModel messageData)
        {
            // Does nothing when the sheet has no UniqueId or the element found is not a View.
            if (!string.IsNullOrWhiteSpace(messageData.SelectedSheet.UniqueId))
            {
                var sheet = messageData.ActiveDocument.GetElement(messageData.SelectedSheet.UniqueId) as View;
                if (sheet != null)
                {
                    app.ActiveUIDocument.RequestViewChange(sheet);
                }
            }
        }

        private void DuplicateTemplate(UIApplication app, MessageViewModel messageData)
        {
            var dlg = new FlexDuplicateTemplateDialog(messageData);
            new RevitHandle(app).SetAsOwnerTo(dlg);
            dlg.ShowDialog();
        }

        private async Task SignInOutAsync(UIApplication app, MessageViewModel messageData)
        {
            // Switches state: signs in when signed out and signs out when signed in. The bool from
            // SignedInAsync is not used.
            if (!LogInService.IsLoggedIn)
            {
                await SignedInAsync(app).ConfigureAwait(false);
            }
            else
            {
                await LogInService.SignOutAsync().ConfigureAwait(false);
            }
        }

        private async Task CheckLatestAsync(UIApplication app, MessageViewModel messageData)
        {
            // Both parameters are unused. Only the update check runs.
            await VersionService.CheckForUpdate();
        }

        private void IdlingHandler(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // Unsubscribes itself from Idling on the first idle tick where no authorisation is
            // running.
            if (!LogInService.IsAuthorising)
            {
                (sender as UIApplication).Idling -= IdlingHandler;
            }
        }

        private void Show3dView(UIApplication app, ILogger logger,
            MessageViewModel messageData)
        {
            // Returns without a message when no content view is set, and does nothing when its
            // element is missing or is not a 3D view.
            if (messageData.ContentView3d == null)
                return;
            if (!string.IsNullOrWhiteSpace(messageData.ContentView3d.UniqueId))
            {
                var threeD = messageData.ActiveDocument.GetElement(messageData.ContentView3d.UniqueId) as View3D;
                if (threeD != null)
                {
                    app.ActiveUIDocument.RequestViewChange(threeD);
                }
            }
        }
    }
}
