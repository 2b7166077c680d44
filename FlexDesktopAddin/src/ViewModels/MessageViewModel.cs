/*
 * Holds the state the add-in's UI binds to when composing a message from the active Revit
 * document: site and project details, sign-in and update status, progress, the printable views and
 * schedules, and the saved message templates. SetActiveDocument runs when the document changes. It
 * copies site data, rebuilds the view list and calls RestoreSettings, which loads the stored
 * templates and selects one. Selecting a template through TemplateView then restores that
 * template's 3D view and view selection and recalculates the element count. Edits to the current
 * template, the template list, the view selection or the 3D view raise SaveChanges. The shared
 * IsLoading flag suppresses that event while any of these restore steps run, so loading a document
 * does not produce save requests.
 */
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.Services;
using Flex.Desktop.Common;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Revit.Addin.Services;
using Flex.Revit.Addin.ViewModels;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using System.Windows.Threading;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.ApplicationServices;

namespace Flex.Desktop.Addin.ViewModels
{
    /// <summary>
    /// This acts as the middle agent between the UI, the data, and the ribbon control.
    /// </summary>
    public class MessageViewModel : INotifyPropertyChanged, INotifyPropertyChanging
    {

        #region Settings

        /// <summary>
        /// Only whether this file exists is used. ShowStepByStepOnStartup is true while it is
        /// missing, and it is created empty when a document with stored templates is restored or
        /// when the same document is set again.
        /// </summary>
        private static readonly string settingsPath = Constants.AppDataDir + "/Settings.dat";

        /// <summary>
        /// Raised when something that should be persisted changes; the arguments carry the name of
        /// the property or collection that changed.
        /// </summary>
        public event Action<object, PropertyChangedEventArgs> SaveChanges;
        protected void OnSaveChanges(PropertyChangedEventArgs e)
        {
            // Suppressed while IsLoading is set, so changes made by SetActiveDocument,
            // RestoreSettings, RestoreTemplateSettings and CloseDown are not reported as edits.
            if (!_isLoading)
            {
                SaveChanges?.Invoke(this, e);
            }
        }

        #endregion Settings

        #region Multi-threading and locking

        /// <summary>
        /// Shared by the restore methods. Each saves the value on entry and clears it only if it
        /// was clear then, so nested calls keep it set until the outermost one finishes.
        /// </summary>
        bool _isLoading;

        /// <summary>
        /// Flag to prevent saving on document load.
        /// </summary>
        public bool IsLoading { get => _isLoading; private set => _isLoading = value; }

        #endregion Multi-threading and locking

        #region Core Properties

        /// <summary>
        /// Backing fields written both by the Set methods below and by the properties of the same
        /// names.
        /// </summary>
        private string placeName, address, buildingName, userName, email, signInStatus;

        private Document activeDocument;

        FlexTemplateSettings selectedTemplate;
        /// <summary>
        /// RestoreTemplateSettings writes selected3dView directly instead of going through
        /// ContentView3d, so restoring a template does not request a save.
        /// </summary>
        FlexViewMetaData selected3dView, selectedSheet;
        /// <summary>
        /// RestoreSettings moves the template view's current item to the restored template, and
        /// RestoreTemplateSettings moves the 3D view's current item to the stored 3D view.
        /// </summary>
        private ICollectionView _templateViews, _view3dCollection;

        /// <summary>
        /// Like the PlaceName setter, this changes the field and notifies only when the value
        /// differs.
        /// </summary>
        public void SetPlaceName(string placeName)
        {
            if (this.placeName != placeName)
            {
                this.placeName = placeName;
                OnPropertyChanged("PlaceName");
            }
        }

        /// <summary>
        /// Unlike the BuildingName setter, this does not raise BuildingNameChanged; it only
        /// notifies bindings.
        /// </summary>
        public void SetBuildingName(string buildingName)
        {
            if (this.buildingName != buildingName)
            {
                this.buildingName = buildingName;
                OnPropertyChanged("BuildingName");
            }
        }

        public void SetAddress(string address)
        {
            if (this.address != address)
            {
                this.address = address;
                OnPropertyChanged("Address");
            }
        }

        internal void Update(FlexViewMetaData updated)
        {
            AllViews.Update(updated);
        }
        #endregion Properties

        #region INotify Stuff

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised by the BuildingName setter with the previous and the new name, before
        /// PropertyChanged for BuildingName.
        /// </summary>
        public event Action<Object, BuildingNameChangedEventArgs> BuildingNameChanged;

        /// <summary>
        /// An event that is fired before any processing occurs so that we can update the UI and show a progress bar, 
        /// or start a timer to track how long the transaction takes.
        /// </summary>
        public event Action<MessageViewModel, TemplateViewChangingEventArgs> TemplateViewChanging;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void OnPropertyChanging(string name)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
        }

        /// <summary>
        /// The event fires while TemplateView still returns the old template. The PropertyChanged
        /// subscription then moves from the old template to the new one, so only edits to the
        /// current template reach SaveChanges.
        /// </summary>
        protected void OnTemplateViewChanging(FlexTemplateSettings currentView, FlexTemplateSettings nextView)
        {
            TemplateViewChanging?.Invoke(this, new TemplateViewChangingEventArgs(currentView, nextView));

            if (currentView != null)
            {
                currentView.PropertyChanged -= TemplateView_PropertyChanged;
            }

            if (nextView != null)
            {
                nextView.PropertyChanged += TemplateView_PropertyChanged;
            }
        }

        /// <summary>
        /// Every property change on the current template becomes a save request, subject to the
        /// IsLoading check.
        /// </summary>
        private void TemplateView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnSaveChanges(e);
        }

        protected void OnBuildingNameChanged(string oldName, string newName)
        {
            BuildingNameChanged?.Invoke(this, new BuildingNameChangedEventArgs(oldName, newName));
        }

        #endregion Properties

        FlexThumbnail view3DThumbnail = new FlexThumbnail();

        ObservableCollection<FlexThumbnail> view2DThumbnails = new ObservableCollection<FlexThumbnail>();

        ObservableCollection<FlexTemplateSettings> templateViewsSettings = new ObservableCollection<FlexTemplateSettings>();

        /// <summary>
        /// Holds the printable views and schedules of the active document; SetActiveDocument
        /// rebuilds it and CloseDown empties it.
        /// </summary>
        ViewTypeCollection allViewsMetaData = new ViewTypeCollection();

        List<FlexViewMetaData> exportedSheets = new List<FlexViewMetaData>();

        /// <summary>
        /// Starts with a placeholder user name, reads the current sign-in status and subscribes to
        /// the static login and update events. Those static events hold a reference to this
        /// instance for as long as it is subscribed.
        /// </summary>
        public MessageViewModel()
        {
            placeName = null;
            userName = @"Please Sign In...";
            signInStatus = LogInService.GetSignInStatus();
            Command = FlexExternalCommand.None;

            LogInService.LoggedInStatusChanged += LoggedInStatusChanged;
            Common.VersionService.UpdateStatusChanged += UpdateStatusChanged;

            // We want to let the ViewModel know whether a view is selected or not so we subscribe to what we care about 
            allViewsMetaData.SelectionStateChanged += AllViewsMetaData_SelectionStateChanged;

            // We can filter this collection later on using the handy "Where" method 
            _view3dCollection = CollectionViewSource.GetDefaultView(allViewsMetaData.ThreeDViews());

            // Both collection views wrap the live collections, so items added later appear in them
            // without being wrapped again.
            _templateViews = CollectionViewSource.GetDefaultView(templateViewsSettings);

            // Any add, remove or clear on the template list becomes a save request.
            templateViewsSettings.CollectionChanged += TemplateViews_CollectionChanged;

            // Int32.MaxValue means no limit: ElementsInView can never exceed it, so
            // TooManyElementsInView stays false until a smaller maximum is set. The field is
            // written directly, so no notification is raised here.
            maxElementsInView = Int32.MaxValue;
        }

        private Visibility progressVisibility = Visibility.Hidden;
        private Visibility addinUpdateVisibility = Visibility.Collapsed;
        /// <summary>
        /// Shows the update notice only when an update is available, but always copies the version
        /// and the download link from the event.
        /// </summary>
        private void UpdateStatusChanged(object sender, UpdateAvailableChangeEventArgs updateArgs)
        {
            AddinUpdateVisibility = updateArgs.IsUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
            AddinUpdateVersion = updateArgs.LatestVersion.ToString();
            AddinUpdateUrl = updateArgs.DownloadLink;
        }

        private void TemplateViews_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnSaveChanges(new PropertyChangedEventArgs("TemplateViews"));
        }

        /// <summary>
        /// A view being selected or deselected in the view list becomes a save request.
        /// </summary>
        private void AllViewsMetaData_SelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            OnSaveChanges(new PropertyChangedEventArgs("SelectedItems"));
        }

        public Dispatcher RevitDispatcher { get; set; }

        /// <summary>
        /// IsLoggedIn has a private setter, and this handler is the only place in the class that
        /// assigns it.
        /// </summary>
        private void LoggedInStatusChanged(object arg1, LoginServiceChangeEventArgs loginArgs)
        {
            IsLoggedIn = loginArgs.IsLoggedIn;
        }

        /// <summary>
        /// Starts the progress bar with the message.
        /// </summary>
        /// <param name="message"></param>
        internal void StartProgress(string message)
        {
            ProgressValue = 1;
            ProgressVisibility = Visibility.Visible;
            // Computed once from the views selected at the start, as twice the selected count plus
            // one, doubled, plus one. With 3 selected views ProgressMax is ((3 + 1) * 2) + 1 = 9,
            // and ProgressValue starts at 1.
            ProgressMax = ((AllViews.SelectedViews().Count() + 1) * 2) + 1;
            ProgressMessage = message;
        }

        internal void EndProgress()
        {
            // Resets the value to 1 so the next StartProgress begins from the same point;
            // ProgressMax is left unchanged.
            ProgressValue = 1;
            ProgressVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Advances by exactly one and replaces the message only when one is given; the value is
        /// not capped at ProgressMax.
        /// </summary>
        internal void StepProgress(string message = null)
        {
            if (message != null)
            {
                ProgressMessage = message;
            }
            ProgressValue += 1;
        }

        private double progressValue;
        private string progressMessage;
        private double progressMax;
        private bool isLoggedIn;
        private string addinUpdateVersion, addinUpdateUrl;

        /// <summary>
        /// The setter is private, so only StartProgress, StepProgress and EndProgress move the
        /// value.
        /// </summary>
        public double ProgressValue
        {
            get
            {
                return progressValue;
            }

            private set
            {
                if (value != progressValue)
                {
                    progressValue = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }

        public double ProgressMax
        {
            get
            {
                return progressMax;
            }

            private set
            {
                if (value != progressMax)
                {
                    progressMax = value;
                    OnPropertyChanged("ProgressMax");
                }
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                return isLoggedIn;
            }

            private set
            {
                if (value != isLoggedIn)
                {
                    isLoggedIn = value;
                    OnPropertyChanged("IsLoggedIn");
                }
            }
        }

        public Visibility AddinUpdateVisibility
        {
            get
            {
                return addinUpdateVisibility;
            }

            private set
            {
                if (value != addinUpdateVisibility)
                {
                    addinUpdateVisibility = value;
                    OnPropertyChanged("AddinUpdateVisibility");
                }
            }
        }

        /// <summary>
        /// Stored as the version's string form and set only from UpdateStatusChanged, together with
        /// the visibility and the URL.
        /// </summary>
        public string AddinUpdateVersion
        {
            get
            {
                return addinUpdateVersion;
            }

            private set
            {
                if (value != addinUpdateVersion)
                {
                    addinUpdateVersion = value;
                    OnPropertyChanged("AddinUpdateVersion");
                }
            }
        }

        public string AddinUpdateUrl
        {
            get
            {
                return addinUpdateUrl;
            }

            private set
            {
                if (value != addinUpdateUrl)
                {
                    addinUpdateUrl = value;
                    OnPropertyChanged("AddinUpdateUrl");
                }
            }
        }

        /// <summary>
        /// Stores a reference to the progress status
        /// </summary>
        public Visibility ProgressVisibility
        {
            get { return progressVisibility; }
            set
            {
                if (value != progressVisibility)
                {
                    progressVisibility = value;
                    OnPropertyChanged("ProgressVisibility");
                }
            }
        }

        /// <summary>
        /// Stores the current status message to the UI.
        /// </summary>
        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                if (value != progressMessage)
                {
                    progressMessage = value;
                    OnPropertyChanged("ProgressMessage");
                }
            }
        }

        #region Properties

        #region General

        /// <summary>
        /// The last command to run through the external command system    
        /// </summary>
        public FlexExternalCommand Command { get; set; }

        /// <summary>
        /// Returns the same list instance every time, so callers read and change it in place.
        /// </summary>
        public List<FlexViewMetaData> ExportSheets { get { return exportedSheets; } }

        private string tenantName;
        public string TenantName
        {
            get
            {
                return tenantName;
            }

            set
            {
                if (value != tenantName)
                {
                    tenantName = value;
                    OnPropertyChanged("TenantName");
                }
            }
        }

        private string tenantIdentifier;
        /// <summary>
        /// RestoreSettings fills this from the stored settings' TenantId. It is separate from the
        /// Guid TenantId property.
        /// </summary>
        public string TenantIdentifier
        {
            get
            {
                return tenantIdentifier;
            }

            set
            {
                if (value != tenantIdentifier)
                {
                    tenantIdentifier = value;
                    OnPropertyChanged("TenantIdentifier");
                }
            }
        }


        public string PlaceName
        {
            get
            {
                return placeName;
            }

            set
            {
                if (value != placeName)
                {
                    placeName = value;
                    OnPropertyChanged("PlaceName");
                }
            }
        }

        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                if (value != address)
                {
                    address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// The old name is captured before the field changes so that BuildingNameChanged can report
        /// both names. The event is raised before PropertyChanged.
        /// </summary>
        public string BuildingName
        {
            get
            {
                return buildingName;
            }
            set
            {
                if (value != buildingName)
                {
                    var oldBuildingName = buildingName;
                    buildingName = value;

                    OnBuildingNameChanged(oldBuildingName, value);

                    OnPropertyChanged("BuildingName");
                }
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (value != userName)
                {
                    userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                if (value != email)
                {
                    email = value;
                    OnPropertyChanged("Email");
                }
            }
        }

        public FlexViewMetaData SelectedSheet
        {
            get
            {
                return selectedSheet;
            }
            set
            {
                // Assigns and notifies even when the same value is set again.
                selectedSheet = value;
                OnPropertyChanged("SelectedSheet");
            }
        }

        public FlexTemplateSettings TemplateView
        {
            get
            {
                return selectedTemplate;
            }

            set
            {
                // Order matters. TemplateViewChanging fires while the old template is still
                // current. The field is updated next, so RestoreTemplateSettings and
                // CalculateViewSize, which read this view model, see the new template.
                // TemplateView is announced last.
                if (selectedTemplate != value)
                {
                    OnTemplateViewChanging(selectedTemplate, value);
                    selectedTemplate = value;

                    // Moves the 3D view and the view selection to what the new template stored,
                    // with saving suppressed.
                    RestoreTemplateSettings();
                    // Calculate the element in view for this template
                    ElementsInView = RevitService.CalculateViewSize(this);
                    OnPropertyChanged("TemplateView");
                }
            }
        }

        public FlexViewMetaData ContentView3d
        {
            get
            {
                return selected3dView;
            }

            set
            {
                if (selected3dView != value)
                {
                    selected3dView = value;
                    OnPropertyChanged("ContentView3d");
                    // Also requests a save, so choosing a 3D view is persisted unless IsLoading is
                    // set.
                    OnSaveChanges(new PropertyChangedEventArgs("ContentView3d"));
                }
            }
        }

        /// <summary>
        /// Repairs a template whose stored 3D view id no longer resolves to a View3D in the active
        /// document. The replacement is the document's Flex 3D view, else the first 3D view, else a
        /// newly created default Flex view. That view is added to AllViews, its id is written into
        /// the template, and its entry becomes ContentView3d.
        /// </summary>
        public void EnsureTemplateViewIsValid()
        {
            // Nothing can be checked or repaired without both a document and a template.
            if (ActiveDocument == null || TemplateView == null)
                return;
            if (!string.IsNullOrWhiteSpace(TemplateView.View3dUniqueId)
                && ActiveDocument.GetElement(TemplateView.View3dUniqueId) is View3D)
                return;
            // The template's 3D view is gone: take a Flex view, else any 3D view, else make one.
            var view = RevitService.GetFlex3DView(ActiveDocument) ?? RevitService.Get3DViews(ActiveDocument).FirstOrDefault();
            var metaData = view != null ? new FlexViewMetaData(view) : RevitService.CreateDefaultFlexView3D(ActiveDocument);
            AllViews.Add(metaData);
            TemplateView.View3dUniqueId = metaData.UniqueId;
            // First throws if no entry with this UniqueId is among ThreeDViews, so the view just
            // added must be listed there. Setting ContentView3d also requests a save unless
            // loading.
            ContentView3d = AllViews.ThreeDViews().First(v => v.UniqueId == metaData.UniqueId);
        }
        #endregion General

        #endregion Properties
        #region External Data

        #endregion External Data

        #region External Data
        /// <summary>
        /// Sets all properties based on the active document - including all the settings.
        /// </summary>
        internal void SetActiveDocument(Document document)
        {
            // Captures the flag so that, when this runs inside another loading step, the finally
            // block leaves it set for that caller.
            var wasLoading = IsLoading;
            try
            {
                IsLoading = true;
                // A null document empties the views and templates and leaves an empty sheet
                // selection. The finally block still runs on this early return.
                if (document == null)
                {
                    ActiveDocument = null;
                    allViewsMetaData.ClearViews();
                    templateViewsSettings.Clear();
                    SelectedSheet = new FlexViewMetaData();
                    return;
                }
                else if (ActiveDocument != null && ActiveDocument.Equals(document))
                {
                    // No change so leave.
                    if (!File.Exists(settingsPath))
                    {
                        File.Create(settingsPath).Dispose();
                    }
                    return;
                }
                else
                {
                    ActiveDocument = document;
                }

                // Copies place, address, building name and coordinates before the views are
                // rebuilt.
                DocumentContentChanged(document);
                //Populate Views
                var viewMetaData = RevitService.GetPrintableViews(document, false)
                    .Select(v => new FlexViewMetaData(v));

                // The list is emptied and refilled with printable views first and printable
                // schedules after them.
                allViewsMetaData.ClearViews();
                allViewsMetaData.AddRange(viewMetaData);

                var tableMetaData = RevitService.GetPrintableSchedules(document)
                    .Select(v => new FlexViewMetaData(v));

                allViewsMetaData.AddRange(tableMetaData);

                //NOTE: This shouldn't be a side-effect
                RestoreSettings(); //_view3dCollection will be refreshed at the end of this
            }
            finally
            {
                if (!wasLoading)
                {
                    IsLoading = false;
                }
            }
        }

        public void PurgeDeletedTemplateViews()
        {
            throw new System.Exception("Look at this");
        }

        /// <summary>
        /// Restore the current template, updating the 3D views and selection states from the stored template.
        /// </summary>
        public void RestoreTemplateSettings()
        {
            // Uses the same nested-loading pattern as SetActiveDocument. For example,
            // SetActiveDocument sets the flag, then RestoreSettings and this method see it already
            // set, so neither clears it; SetActiveDocument's finally clears it last.
            var wasLoading = IsLoading;
            IsLoading = true;
            try
            {
                // With no template there is nothing to restore, and the 3D view and the selection
                // are left as they are.
                if (TemplateView != null)
                {
                    //Restore 3D View
                    if (!string.IsNullOrWhiteSpace(TemplateView.View3dUniqueId)
                        && ActiveDocument.GetElement(TemplateView.View3dUniqueId) is View3D)
                    {
                        // Reached only when the stored id resolves to a View3D in ActiveDocument,
                        // so ActiveDocument must be set whenever the template has a 3D view id. If
                        // no entry in the list matches, the current item is left unchanged.
                        foreach (FlexViewMetaData view in View3dCollection)
                        {
                            if (view.UniqueId == TemplateView.View3dUniqueId)
                            {
                                View3dCollection.MoveCurrentTo(view);
                                // Written to the field rather than to ContentView3d, so neither a
                                // ContentView3d notification nor a save request is raised.
                                selected3dView = view;
                                View3dCollection.Refresh();
                                break;
                            }
                        }
                    }

                    //Restore selected views 
                    allViewsMetaData.SetSelection(TemplateView);
                }
            }
            finally
            {
                if (!wasLoading)
                {
                    IsLoading = false;
                }
            }

        }

        #endregion External Data

        #region UI Data
        /// <summary>
        /// VM stores a thumbnail instance in order to remember the last 
        /// zoom level on a particular view.
        /// When capturing the image we use the ThumbnailBitmapSource
        /// </summary>
        public FlexThumbnail View3DThumbnail { get { return view3DThumbnail; } }

        /// <summary>
        /// VM stores a thumbnail instance in order to remember the last 
        /// zoom level on a particular view.
        /// When capturing the image we use the ThumbnailBitmapSource
        /// </summary>
        public ObservableCollection<FlexThumbnail> View2DThumbnails { get { return view2DThumbnails; } }

        public ICollectionView TemplateViews { get { return _templateViews; } }
        /// <summary>
        /// This will collect all views for the current project, filtering on View type "3D".
        /// </summary>
        /// <returns>ICOllectionView of views</returns>
        public ICollectionView View3dCollection { get { return _view3dCollection; } }

        public ViewTypeCollection AllViews { get { return allViewsMetaData; } }

        /// <summary>
        /// True until the settings marker file exists; RestoreSettings and SetActiveDocument create
        /// that file.
        /// </summary>
        public bool ShowStepByStepOnStartup
        {
            get
            {
                return !File.Exists(settingsPath);
            }
        }

        #endregion UI Data

        #region Message Properties

        public string SignInStatus { get { return signInStatus; } set { if (value != signInStatus) { signInStatus = value; OnPropertyChanged("SignInStatus"); } } }

        public Document ActiveDocument
        {
            get
            {
                return activeDocument;
            }

            internal set
            {
                // Notifies only when a different value is assigned. SetActiveDocument and
                // CloseDown assign it.
                if (value != activeDocument)
                {
                    activeDocument = value;
                    OnPropertyChanged("ActiveDocument");
                }
            }
        }

        public bool MessageCreationInProgress { get; set; }

        private int modelId;
        public int ModelId
        {
            get
            {
                return modelId;
            }

            internal set
            {
                if (value != modelId)
                {
                    modelId = value;
                    OnPropertyChanged("ModelId");
                }
            }
        }

        private int assetId = 0;
        public int AssetId
        {
            get
            {
                return assetId;
            }

            internal set
            {
                if (value != assetId)
                {
                    // RestoreSettings sets this from the stored settings when the document has
                    // stored templates.
                    assetId = value;
                    OnPropertyChanged("AssetId");
                }
            }
        }

        private string subject;
        public string Subject
        {
            get
            {
                return subject;
            }

            internal set
            {
                if (value != subject)
                {
                    subject = value;
                    OnPropertyChanged("Subject");
                }
            }
        }

        private Guid tenantId;
        public Guid TenantId
        {
            get
            {
                return tenantId;
            }

            internal set
            {
                if (value != tenantId)
                {
                    tenantId = value;
                    OnPropertyChanged("TenantId");
                }
            }
        }
        private double latitude;
        public double Latitude
        {
            get
            {
                return latitude;
            }

            set
            {
                if (value != latitude)
                {
                    // Holds degrees, converted from the document's radians in
                    // DocumentContentChanged.
                    latitude = value;
                    OnPropertyChanged("Latitude");
                }
            }
        }
        private double longitude;
        public double Longitude
        {
            get
            {
                return longitude;
            }

            set
            {
                if (value != longitude)
                {
                    longitude = value;
                    OnPropertyChanged("Longitude");
                }
            }
        }
        public int ConversationId { get; internal set; }
        public int MessageId { get; internal set; }

        /// <summary>
        /// Copies site and project data from the document. Setting BuildingName here raises
        /// BuildingNameChanged whenever the name differs from the previous document's.
        /// </summary>
        internal void DocumentContentChanged(Document document)
        {
            PlaceName = document.SiteLocation?.PlaceName;
            Address = document.ProjectInformation.Address;
            BuildingName = document.ProjectInformation.Name;
            // Revit stores site latitude and longitude in radians, so each is scaled by 180/π. For
            // example, 0.7854 radians becomes about 45 degrees.
            Latitude = document.SiteLocation.Latitude *180/Math.PI;
            Longitude = document.SiteLocation.Longitude *180/Math.PI;
        }

        public FlexSettings StoreProfile { get; set; }

        /// <summary>
        /// Caches the FOV and dir incase the current view isn't in a 3D or hasn't changed.
        /// </summary>
        public Dictionary<string, FOVandDIR> FovDirCache { get; set; }

        /// <summary>
        /// The same instance that TemplateViews wraps, so changes made through it show in that view
        /// and trigger save requests.
        /// </summary>
        public ObservableCollection<FlexTemplateSettings> TemplateSettings => templateViewsSettings;

        public IEnumerable<LinkedExportWithTransform> ExportedModelPaths { get; internal set; }

        bool tooManyElementsInView;
        int maxElementsInView;
        /// <summary>
        /// This sets or gets a boolean on whether there's too many elements in the current view template.
        /// </summary>
        public bool TooManyElementsInView
        {
            get
            {
                return tooManyElementsInView;
            }

            set
            {
                // Notifies on every assignment, even when the flag does not change.
                // MaxElementsInView and ElementsInView both recompute it.
                tooManyElementsInView = value;
                OnPropertyChanged("TooManyElementsInView");
            }
        }

        /// <summary>
        /// This gets or sets the maximum number of objects visible in a view template.
        /// </summary>
        public int MaxElementsInView
        {
            get
            {
                return maxElementsInView;
            }

            set
            {
                if (value != maxElementsInView)
                {
                    maxElementsInView = value;
                    // Example: with 5000 elements in view, lowering the maximum to 4000 sets the
                    // flag, and raising it to 6000 clears it again.
                    TooManyElementsInView = (elementsInView > maxElementsInView);
                    OnPropertyChanged("MaxElementsInView");
                }
            }
        }

        int elementsInView;
        public int ElementsInView
        {
            get
            {
                return elementsInView;
            }

            set
            {
                if (value != elementsInView)
                {
                    elementsInView = value;
                    // Uses the same comparison as MaxElementsInView, so the flag stays consistent
                    // whichever value changes. A count equal to the maximum is not too many.
                    TooManyElementsInView = (elementsInView > maxElementsInView);
                    OnPropertyChanged("ElementsInView");
                }
            }
        }
        #endregion Message Properties

        #region Public Functions
        /// <summary>
        /// Restores the Revit document so that it becomes a document that sent a message.
        /// </summary>
        public void RestoreSettings()
        {
            var wasLoading = IsLoading;
            IsLoading = true;
            try
            {
                // Loads the stored settings for the current ActiveDocument. Every branch below
                // replaces the template list and selects exactly one template.
                var settings = FlexSettings.Load(ActiveDocument);

                if (!settings.MessageTemplateSettings.Any())
                {
                    templateViewsSettings.Clear();
                    // This branch creates no marker file, so ShowStepByStepOnStartup stays true
                    // for documents without stored templates.
                    var defaultTemplate = new FlexTemplateSettings { TemplateName = "Flex Default Communication Template" };
                    // Without any 3D view, View3dUniqueId is left unset, and
                    // RestoreTemplateSettings then skips the 3D view step.
                    var view = allViewsMetaData.ThreeDViews().FirstOrDefault();
                    if (view != null)
                    {
                        defaultTemplate.View3dUniqueId = view.UniqueId;
                    }
                    this.templateViewsSettings.Add(defaultTemplate);
                    // Assigning TemplateView runs RestoreTemplateSettings and recalculates
                    // ElementsInView. The collection view's current item is moved to match
                    // afterwards.
                    TemplateView = defaultTemplate;
                    TemplateViews.MoveCurrentTo(defaultTemplate);
                }
                else
                {
                    TenantIdentifier = settings.TenantId;
                    AssetId = settings.AssetId;

                    FlexTemplateSettings templateView = null;

                    // The stored templates replace the current list and keep their stored order.
                    templateViewsSettings.Clear();

                    foreach (var viewSettings in settings.MessageTemplateSettings)
                    {
                        templateViewsSettings.Add(viewSettings);

                        // When several templates share LastTemplateName, the last one in the list
                        // wins.
                        if (settings.LastTemplateName == viewSettings.TemplateName)
                        {
                            templateView = viewSettings;
                        }
                    }

                    // Falls back to the first stored template when no template name matches
                    // LastTemplateName.
                    TemplateView = templateView ?? settings.MessageTemplateSettings.FirstOrDefault();
                    TemplateViews.MoveCurrentTo(TemplateView);

                    if (!File.Exists(settingsPath))
                    {
                        File.Create(settingsPath).Dispose();
                    }
                }
            }
            finally
            {
                if (!wasLoading)
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Drops the document, views and templates with saving suppressed. Unlike the other loading
        /// steps it clears IsLoading unconditionally, so calling it inside one of them ends that
        /// step's suppression early.
        /// </summary>
        public void CloseDown()
        {
            IsLoading = true;
            try
            {
                ActiveDocument = null;
                allViewsMetaData.ClearViews();
                templateViewsSettings.Clear();
                // Clearing TemplateView last goes through OnTemplateViewChanging, which detaches
                // the save handler from the old template.
                TemplateView = null;
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a field of view with a view direction; FovDirCache keeps one pair per string key.
    /// </summary>
    public struct FOVandDIR
    {
        public double FieldOfView;
        public XYZ ViewDirection;

        public FOVandDIR(double fov, XYZ dir)
        {
            FieldOfView = fov;
            ViewDirection = dir;
        }
    }
}
