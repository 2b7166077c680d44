// Stand-in of the CAD host's API (Autodesk.Revit.DB views, sheets and schedules): a plain
// replacement written from the add-in's calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A view of the model.</summary>
    public class View : Element
    {
        public View()
        {
            AddParameter("View Name", StorageType.String, "", BuiltInParameter.VIEW_NAME);
            AddParameter("Detail Level", StorageType.Integer, (int)ViewDetailLevel.Coarse, BuiltInParameter.VIEW_DETAIL_LEVEL);
        }

        public ViewType ViewType { get; set; }
        public bool IsTemplate { get; set; }
        /// <summary>
        /// IsAssemblyView is always false in this stub; Revit gives true for views made for an
        /// assembly.
        /// </summary>
        public bool IsAssemblyView { get; }
        public bool CanBePrinted { get; } = true;
        /// <summary>
        /// Scale stays 100 in this stub and has no public setter, whereas Revit's View.Scale can be
        /// set inside a transaction.
        /// </summary>
        public int Scale { get; private set; } = 100;
        public XYZ ViewDirection { get; } = new XYZ(0, 0, 1);
        public XYZ UpDirection { get; } = new XYZ(0, 1, 0);
        public XYZ RightDirection => UpDirection.CrossProduct(ViewDirection);
        public XYZ Origin { get; } = XYZ.Zero;
        public virtual BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 0) };
        public BoundingBoxUV Outline => new BoundingBoxUV(CropBox.Min.X / Scale, CropBox.Min.Y / Scale, CropBox.Max.X / Scale, CropBox.Max.Y / Scale);
        public string Title => ViewType + ": " + Name;

        public override string Name
        {
            get => get_Parameter(BuiltInParameter.VIEW_NAME).AsString();
            set
            {
                if (Document != null && Document.AllElements.OfType<View>().Any(v => v != this && v.ViewType == ViewType && v.Name == value))
                    throw new Exceptions.ArgumentException("The name is already in use.");
                get_Parameter(BuiltInParameter.VIEW_NAME).Set(value);
            }
        }

        public virtual ICollection<ElementId> GetAllViewports() => new List<ElementId>();

        /// <summary>
        /// Only non-template 3D views can be duplicated in this stub; Revit also duplicates plans,
        /// sections and drafting views, among others.
        /// </summary>
        public bool CanViewBeDuplicated(ViewDuplicateOption option) => !IsTemplate && this is View3D;

        /// <summary>Copies the view, named as the host names copies ("name Copy 1").</summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            if (!CanViewBeDuplicated(option))
                throw new Exceptions.InvalidOperationException("The view cannot be duplicated.");
            var source = (View3D)this;
            var copy = new View3D { IsPerspective = source.IsPerspective, TypeId = TypeId, Scale = Scale };
            Document.AddElement(copy);
            copy.SetOrientation(source.GetOrientation());
            copy.CropBox = source.CropBox;
            var name = Name + " Copy 1";
            for (int i = 2; Document.AllElements.OfType<View3D>().Any(v => v != copy && v.Name == name); i++)
                name = Name + " Copy " + i;
            copy.Name = name;
            return copy.Id;
        }
    }

    /// <summary>
    /// Only the plain option exists in this stub; Revit's ViewDuplicateOption also offers
    /// AsDependent and WithDetailing.
    /// </summary>
    public enum ViewDuplicateOption { Duplicate }
    /// <summary>
    /// Revit's PlanViewPlane also has the top clip, bottom clip and view depth planes; this stub
    /// has only the cut plane.
    /// </summary>
    public enum PlanViewPlane { CutPlane }

    /// <summary>The planes of a plan view, relative to levels.</summary>
    public class PlanViewRange
    {
        private readonly ElementId levelId;

        public PlanViewRange(ElementId levelId)
        {
            this.levelId = levelId;
        }

        /// <summary>
        /// Every plane gives the view's own level and an offset of 4 in this stub, whatever plane
        /// is asked for; Revit returns the level and offset set for each plane of the view range.
        /// </summary>
        public ElementId GetLevelId(PlanViewPlane plane) => levelId;
        public double GetOffset(PlanViewPlane plane) => 4;
    }

    /// <summary>A 3D view, perspective or isometric.</summary>
    public class View3D : View
    {
        private ViewOrientation3D orientation = new ViewOrientation3D(new XYZ(0, -100, 20), new XYZ(0, 0, 1), new XYZ(0, 1, 0));
        private BoundingBoxXYZ cropBox;
        private BoundingBoxXYZ sectionBox;

        public View3D()
        {
            ViewType = ViewType.ThreeD;
            AddParameter("Far Clip Offset", StorageType.Double, 100d, BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
            AddParameter("Graphic Display Style", StorageType.Integer, (int)DisplayStyle.Shading, BuiltInParameter.MODEL_GRAPHICS_STYLE);
        }

        public bool IsPerspective { get; set; }
        public bool IsSectionBoxActive => sectionBox != null;

        /// <summary>
        /// For a perspective view: local -Z looks from the eye; Max.Z is the near plane and Min.Z
        /// follows the far clip offset.
        /// </summary>
        public override BoundingBoxXYZ CropBox
        {
            get
            {
                var box = cropBox ?? base.CropBox;
                if (!IsPerspective)
                    return box;
                return new BoundingBoxXYZ
                {
                    Transform = box.Transform,
                    Max = box.Max,
                    Min = new XYZ(box.Min.X, box.Min.Y, -get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble())
                };
            }
            set
            {
                var old = cropBox;
                Document?.Record(this, () => cropBox = old);
                cropBox = value;
                if (IsPerspective)
                {
                    var far = get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);
                    far.IsReadOnly = false;
                    far.Set(-value.Min.Z);
                }
            }
        }

        public static View3D CreatePerspective(Document document, ElementId viewFamilyTypeId) =>
            Create(document, viewFamilyTypeId, true);

        private static View3D Create(Document document, ElementId viewFamilyTypeId, bool perspective)
        {
            if (!document.IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of a transaction.");
            var view = new View3D { IsPerspective = perspective, TypeId = viewFamilyTypeId };
            document.AddElement(view);
            var name = "3D View";
            for (int i = 1; document.AllElements.OfType<View3D>().Any(v => v != view && v.Name == name); i++)
                name = "3D View " + i;
            view.Name = name;
            return view;
        }

        public ViewOrientation3D GetOrientation() => orientation;

        public void SetOrientation(ViewOrientation3D newOrientation)
        {
            var old = orientation;
            Document?.Record(this, () => orientation = old);
            orientation = newOrientation;
            Document?.MarkModified(this, BuiltInParameter.INVALID);
        }

        public BoundingBoxXYZ GetSectionBox() => sectionBox;

        public void Unlock() => get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).IsReadOnly = false;
    }

    /// <summary>A plan view.</summary>
    public class ViewPlan : View
    {
        public ElementId GenLevelId { get; set; } = ElementId.InvalidElementId;
        public PlanViewRange GetViewRange() => new PlanViewRange(GenLevelId);
    }

    /// <summary>A section or elevation view.</summary>
    public class ViewSection : View { }

    /// <summary>A drawing sheet holding viewports.</summary>
    public class ViewSheet : View
    {
        private readonly List<ElementId> viewports = new List<ElementId>();

        public ViewSheet()
        {
            ViewType = ViewType.DrawingSheet;
        }

        public string SheetNumber { get; set; } = "";

        public override ICollection<ElementId> GetAllViewports() => viewports.ToList();

        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(viewports.Select(id => ((Viewport)Document.GetElement(id)).ViewId));

        /// <summary>Places a view on this sheet, centred at the point.</summary>
        public Viewport AddViewport(View view, XYZ center)
        {
            var viewport = Document.AddElement(new Viewport(view.Id, center, view.Outline));
            viewports.Add(viewport.Id);
            return viewport;
        }
    }

    /// <summary>A view placed on a sheet.</summary>
    public class Viewport : Element
    {
        private readonly XYZ center;
        private readonly BoundingBoxUV viewOutline;

        public Viewport(ElementId viewId, XYZ center, BoundingBoxUV viewOutline)
        {
            ViewId = viewId;
            this.center = center;
            this.viewOutline = viewOutline;
        }

        public ElementId ViewId { get; }

        public Outline GetBoxOutline()
        {
            double hu = (viewOutline.Max.U - viewOutline.Min.U) / 2, hv = (viewOutline.Max.V - viewOutline.Min.V) / 2;
            return new Outline(new XYZ(center.X - hu, center.Y - hv, 0), new XYZ(center.X + hu, center.Y + hv, 0));
        }
    }

    /// <summary>One column of a schedule: a parameter of the listed elements.</summary>
    public class ScheduleField
    {
        public ScheduleField(ScheduleFieldId fieldId, string name)
        {
            FieldId = fieldId;
            ColumnHeading = name;
        }

        public ScheduleFieldId FieldId { get; }
        public string ColumnHeading { get; }
        public bool IsHidden { get; }
        public ScheduleHeadingOrientation HeadingOrientation { get; } = ScheduleHeadingOrientation.Horizontal;
        public ScheduleHorizontalAlignment HorizontalAlignment { get; } = ScheduleHorizontalAlignment.Left;
        public string GetName() => ColumnHeading;
    }

    /// <summary>Identifies a field in a schedule definition.</summary>
    public class ScheduleFieldId
    {
        public ScheduleFieldId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is ScheduleFieldId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    /// <summary>What a schedule lists and which fields it shows.</summary>
    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> fields = new List<ScheduleField>();

        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;
        public bool IsEmbedded { get; set; }
        public bool IsMaterialTakeoff { get; set; }
        public IList<ScheduleFieldId> GetFieldOrder() => fields.Select(f => f.FieldId).ToList();
        public ScheduleField GetField(ScheduleFieldId id) => fields.First(f => f.FieldId.Equals(id));

        /// <summary>Adds a column for the parameter of that name.</summary>
        public ScheduleField AddField(string parameterName)
        {
            var field = new ScheduleField(new ScheduleFieldId(fields.Count), parameterName);
            fields.Add(field);
            return field;
        }
    }

    /// <summary>A schedule view: lists the elements of a category with some of their parameters.</summary>
    public class ViewSchedule : TableView
    {
        public ViewSchedule()
        {
            ViewType = ViewType.Schedule;
        }

        public ScheduleDefinition Definition { get; } = new ScheduleDefinition();
        public bool IsInternalKeynoteSchedule { get; }
        public bool IsTitleblockRevisionSchedule { get; set; }

        /// <summary>The elements that the schedule lists: those of its category.</summary>
        internal IEnumerable<Element> GetListedElements() =>
            Document.AllElements.Where(e => !(e is ElementType) && e.Category != null && e.Category.Id == Definition.CategoryId);

        public TableData GetTableData() => new TableData(this);

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            // No open transaction is checked here, unlike CreatePerspective above and unlike
            // Revit, where ViewSchedule.CreateSchedule throws
            // ModificationOutsideTransactionException outside a transaction.
            var schedule = document.AddElement(new ViewSchedule());
            schedule.Definition.CategoryId = categoryId;
            return schedule;
        }
    }

    /// <summary>The table of a schedule.</summary>
    public class TableData
    {
        private readonly ViewSchedule schedule;

        internal TableData(ViewSchedule schedule)
        {
            this.schedule = schedule;
        }

        /// <summary>
        /// The section type is ignored in this stub and the body is always returned; Revit gives
        /// the header or the body section as asked.
        /// </summary>
        public TableSectionData GetSectionData(SectionType sectionType) => new TableSectionData(schedule);
    }

    /// <summary>The body of a schedule's table: a row per listed element.</summary>
    public class TableSectionData
    {
        private readonly ViewSchedule schedule;
        private List<Element> rows;

        internal TableSectionData(ViewSchedule schedule)
        {
            this.schedule = schedule;
            RefreshData();
        }

        public void RefreshData() => rows = schedule.GetListedElements().ToList();

        public int NumberOfRows => rows.Count;
    }

    /// <summary>A drafting view.</summary>
    public class ViewDrafting : View { }

    /// <summary>Base of table views.</summary>
    public class TableView : View { }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Namespace of structural elements (none called).</summary>
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Lighting
{
    /// <summary>Namespace of lighting elements (none called).</summary>
    public enum LightType { Undefined }
}
