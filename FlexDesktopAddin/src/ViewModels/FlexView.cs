/*
 * View models for choosing Revit views. FlexViewType groups the views of one Revit view type under
 * a display name, FlexViewMetaData describes a single view, and FlexViewMetaDataComparer orders
 * entries by type and name. Selection changes flow upward: FlexViewMetaData raises
 * SelectionStateChanged when IsSelected changes, ViewMetaDataCollection forwards it, and
 * FlexViewType re-raises it with itself as sender. Property setters raise PropertyChanged through
 * MvvmBase for binding, while Update and InitSelected set fields directly without events.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Flex.Revit.Addin.Commands;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Flex.Desktop.Addin.ViewModels
{
    public class FlexViewType : MvvmBase
    {
        /// <summary>
        /// Holds the ViewType enum name as text, and DisplayName is derived from it.
        /// </summary>
        private string viewTypeName;
        private ViewMetaDataCollection views;
        private string displayName;

        public event Action<Object, SelectionStateChangedEventArgs> SelectionStateChanged;

        public FlexViewType()
        {
            this.views = new ViewMetaDataCollection();
            // Only the collection created here is subscribed. A collection assigned later through
            // the Views setter has no handler attached.
            this.views.SelectionStateChanged += Views_SelectionStateChanged;
        }

        /// <summary>
        /// Relays the event so listeners see this view type as the sender instead of the
        /// collection.
        /// </summary>
        private void Views_SelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            OnSelectionStateChanged(e);
        }

        protected virtual void OnSelectionStateChanged(SelectionStateChangedEventArgs e)
        {
            SelectionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the collection exists and is subscribed
        /// before ViewTypeName is set.
        /// </summary>
        public FlexViewType(string name)
            : this()
        {
            this.ViewTypeName = name;
        }

        public string ViewTypeName
        {
            get { return viewTypeName; }
            set
            {
                // Skips the work when the name is unchanged, so no duplicate notification is
                // raised.
                if (viewTypeName != value)
                {
                    ViewType vt;
                    // TryParse matches the enum member name, so "FloorPlan" gives DisplayName
                    // "Floor Plans". A string that does not parse is still stored, but DisplayName
                    // keeps its earlier value.
                    if (Enum.TryParse(value, out vt))
                    {
                        switch (vt)
                        {
                            case ViewType.FloorPlan:
                                DisplayName = "Floor Plans";
                                break;
                            case ViewType.AreaPlan:
                                DisplayName = "Area Plans";
                                break;
                            case ViewType.CeilingPlan:
                                DisplayName = "Ceiling Plans";
                                break;
                            case ViewType.Elevation:
                                DisplayName = "Elevations";
                                break;
                            case ViewType.Section:
                                DisplayName = "Sections";
                                break;
                            case ViewType.ThreeD:
                                DisplayName = "3D Views";
                                break;
                            case ViewType.Schedule:
                                DisplayName = "Schedules";
                                break;
                            case ViewType.DrawingSheet:
                                DisplayName = "Sheets";
                                break;
                            default:
                                // Other parsed types show their enum name, so Legend is shown as
                                // "Legend".
                                DisplayName = vt.ToString();
                                break;
                        }
                    }
                    // Stored after DisplayName is set, so DisplayName's notification fires before
                    // this one.
                    viewTypeName = value; OnPropertyChanged("ViewTypeName");
                }
            }
        }

        internal bool Remove(ElementId delElemId)
        {
            return Views.Remove(delElemId);
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; OnPropertyChanged("DisplayName"); }
        }

        public ViewMetaDataCollection Views
        {
            get { return views; }
            set { views = value; OnPropertyChanged("Views"); }
        }

        internal void SetSelection(ISet<string> ids)
        {
            this.Views.SetSelection(ids);
        }
    }

    public class FlexViewMetaDataComparer : IComparer<DictionaryEntry>
    {
        /// <summary>
        /// Both entries must hold FlexViewMetaData values, or the casts throw InvalidCastException.
        /// </summary>
        public int Compare(DictionaryEntry x, DictionaryEntry y)
        {
            var a = (FlexViewMetaData)x.Value;
            var b = (FlexViewMetaData)y.Value;
            // Sorts on one combined key, type first and then name, ignoring case. For example,
            // "FloorPlan-level 2" sorts before "Section-A", and "ThreeD-Bb" sorts after
            // "ThreeD-aa".
            return string.Compare(a.ViewType + "-" + a.ViewName, b.ViewType + "-" + b.ViewName,
                StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public class FlexViewMetaData : MvvmBase
    {
        /// <summary>
        /// Sentinel unique id for the startup template, used by IsStartUp and the default
        /// constructor.
        /// </summary>
        public const string StartupTemplateViewId = "12E34BB3E3D44AACA11DE1DD70DDCC71";
        private string uniqueId;
        private string viewName;
        private string exportedPath;
        private string thumb;
        private Xbim.Flex.Comms.Client.Blob uploadBlob;
        private string viewType;
        private bool isSelected;
        private ElementId elementId;

        public bool IsStartUp
        {
            get
            {
                // True for objects made by the default constructor unless UniqueId is changed
                // afterwards.
                return uniqueId == StartupTemplateViewId;
            }
        }

        public event Action<FlexViewMetaData, SelectionStateChangedEventArgs> SelectionStateChanged;

        protected void OnSelectionStateChanged(SelectionStateChangedEventArgs e)
        {
            SelectionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Default startup template, used when we don't know what this view was.
        /// </summary>
        public FlexViewMetaData()
        {
            this.uniqueId = StartupTemplateViewId;
        }


        /// <summary>
        /// Copies identity and name from a live Revit view, so later code can find the view again
        /// by unique id or element id.
        /// </summary>
        public FlexViewMetaData(View view)
        {
            uniqueId = view.UniqueId;
            elementId = view.Id;

            if (view is ViewSheet)
            {
                var sheet = (ViewSheet)view;
                // Sheets are labelled by number and then name, for example "A101 Ground Floor".
                viewName = sheet.SheetNumber + " " + sheet.Name;
            }
            else
            {
                viewName = view.Name;
            }
            // Stored as the enum name, which is the same text FlexViewType.ViewTypeName parses.
            this.ViewType = view.ViewType.ToString();
        }

        public int Index { get; set; }

        /// <summary>
        /// Returns the view name, which is null for an object made by the default constructor.
        /// </summary>
        public override string ToString()
        {
            return viewName;
        }

        /// <summary>
        /// Gets or sets the unique id of the Revit view that this instance represents.
        /// </summary>
        public string UniqueId
        {
            get { return uniqueId; }
            set
            {
                if (value != uniqueId)
                {
                    uniqueId = value;
                    OnPropertyChanged("UniqueId");
                }
            }
        }


        /// <summary>
        /// Gets or sets the physical file path of this thumbnail image.
        /// </summary>
        public string ExportedPath
        {
            get { return exportedPath; }
            set
            {
                if (value != exportedPath)
                {
                    exportedPath = value;
                    OnPropertyChanged("ExportedPath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the revit view name of the view that this thumbnail represents.
        /// </summary>
        public string ViewName
        {
            get { return viewName; }
            set { if (value != viewName) { viewName = value; OnPropertyChanged("ViewName"); } }
        }

        /// <summary>
        /// Assigns the fields directly, so no PropertyChanged is raised for the id, element id or
        /// name.
        /// </summary>
        internal void Update(FlexViewMetaData savedView)
        {
            this.uniqueId = savedView.uniqueId;
            this.elementId = savedView.elementId;
            this.viewName = savedView.ViewName;
        }

        /// <summary>
        /// Gets or sets the string value of the view type of the Revit view that this thumbnail represents.
        /// </summary>
        public string ViewType
        {
            get { return viewType; }
            set
            {
                if (value != viewType)
                {
                    viewType = value;
                    OnPropertyChanged("ViewType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the thumbnail image for this instance.
        /// </summary>
        public string Thumb
        {
            get { return thumb; }
            set { if (value != thumb) { thumb = value; OnPropertyChanged("Thumb"); } }
        }

        public Xbim.Flex.Comms.Client.Blob UploadBlob
        {
            get { return uploadBlob; }
            set { uploadBlob = value; OnPropertyChanged("UploadBlob"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    var oldState = isSelected;
                    isSelected = value;
                    // Raised before PropertyChanged, so selection listeners such as FlexViewType
                    // hear of the change first. The arguments carry the old state, the new state
                    // and this view's unique id.
                    OnSelectionStateChanged(
                        new SelectionStateChangedEventArgs()
                        {
                            PreviousState = oldState,
                            CurrentState = isSelected,
                            ViewId = this.UniqueId
                        });
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public ElementId ElementId { get => elementId; set => elementId = value; }

        internal bool SetConsistentColourRendering(Document activeDoc)
        {
            // GetElement returns null for an unknown unique id, so the pattern match fails and
            // false is returned. The same happens when the element is not a 3D view.
            if (activeDoc.GetElement(this.UniqueId) is View3D v3)
            {
                // Sets the model graphics style to flat colours. This modifies the document and
                // needs an open transaction.
                v3.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE).Set((int)DisplayStyle.FlatColors);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the field without raising SelectionStateChanged or PropertyChanged, so setting the
        /// initial state triggers no listeners.
        /// </summary>
        internal void InitSelected(bool selected)
        {
            this.isSelected = selected;
        }
    }
}
