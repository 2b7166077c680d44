// Stand-in of the CAD host's API (Autodesk.Revit.DB elements and parameters): a plain replacement
// written from the add-in's calls, keeping elements in memory. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    /// <summary>The id of an element, or of a built-in parameter or category.</summary>
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }

        public ElementId(BuiltInCategory category) : this((int)category) { }

        public static ElementId InvalidElementId => new ElementId(-1);
        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>A set of elements handed to a command.</summary>
    public class ElementSet
    {
    }

    /// <summary>A category of elements.</summary>
    public class Category
    {
        public Category(BuiltInCategory builtInCategory)
        {
            Id = new ElementId(builtInCategory);
        }

        public ElementId Id { get; }
        public override bool Equals(object obj) => obj is Category c && c.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    /// <summary>A set of categories.</summary>
    public class CategorySet
    {
    }

    /// <summary>Names a parameter.</summary>
    public class Definition
    {
        public Definition(string name, UnitType unitType = UnitType.UT_Undefined)
        {
            Name = name;
            UnitType = unitType;
        }

        public string Name { get; }
        public UnitType UnitType { get; }
    }

    /// <summary>A value on an element, kept in the document's undo log when it is set.</summary>
    public class Parameter
    {
        private readonly Element element;
        private object value;

        internal Parameter(Element element, string name, StorageType storageType, object value = null, BuiltInParameter builtIn = BuiltInParameter.INVALID, UnitType unitType = UnitType.UT_Undefined)
        {
            this.element = element;
            Definition = new Definition(name, unitType);
            StorageType = storageType;
            this.value = value;
            Id = new ElementId(builtIn == BuiltInParameter.INVALID ? -1000000 - Math.Abs(name.GetHashCode() % 1000000) : (int)builtIn);
        }

        public Definition Definition { get; }
        public ElementId Id { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public bool HasValue => value != null;

        /// <summary>Called after each change, so that the owner can follow it.</summary>
        internal Action Changed { get; set; }

        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public int AsInteger() => value is int i ? i : 0;
        public string AsString() => value as string;

        public string AsValueString() => value?.ToString();

        public bool Set(double newValue) => SetValue(newValue);
        public bool Set(int newValue) => SetValue(newValue);
        public bool Set(string newValue) => SetValue(newValue);

        private bool SetValue(object newValue)
        {
            if (IsReadOnly)
                return false;
            var old = value;
            element.Document?.Record(element, () => { value = old; Changed(); });
            value = newValue;
            Changed();
            return true;
        }
    }

    /// <summary>Base of every element in a document.</summary>
    public class Element
    {
        private readonly List<Parameter> parameters = new List<Parameter>();
        private readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        private string name = "";

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = "";
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public virtual string Name
        {
            get => name;
            set
            {
                var old = name;
                Document?.Record(this, () => name = old);
                name = value;
                Document?.MarkModified(this, BuiltInParameter.INVALID);
            }
        }

        public virtual ElementId GetTypeId() => TypeId;

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameterId);

        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>Adds a parameter to this element (host side).</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, BuiltInParameter builtIn = BuiltInParameter.INVALID, UnitType unitType = UnitType.UT_Undefined)
        {
            var p = new Parameter(this, name, storageType, value, builtIn, unitType);
            p.Changed = () => Document?.MarkModified(this, builtIn);
            parameters.Add(p);
            return p;
        }

        public Entity GetEntity(Schema schema) =>
            entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            var had = entities.TryGetValue(guid, out var old);
            Document?.Record(this, () => { if (had) entities[guid] = old; else entities.Remove(guid); });
            entities[guid] = entity.Copy();
            Document?.MarkModified(this, BuiltInParameter.INVALID);
        }

        public static ChangeType GetChangeTypeAny() => new ChangeType(ChangeKinds.Any);
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType(ChangeKinds.Addition);
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType(ChangeKinds.Deletion);
        public static ChangeType GetChangeTypeParameter(ElementId parameterId) => new ChangeType(ChangeKinds.Parameter, parameterId.IntegerValue);
    }

    /// <summary>A type (family symbol, view family type).</summary>
    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";

        /// <summary>Copies the type under a new name.</summary>
        public ElementType Duplicate(string name)
        {
            var copy = (ElementType)MemberwiseClone();
            Document.AddElement(copy);
            copy.Name = name;
            return copy;
        }
    }

    /// <summary>The type of a view.</summary>
    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    /// <summary>A placed model element (wall, door, duct...).</summary>
    public class FamilyInstance : Element
    {
        /// <summary>Location of the element in the document's internal units.</summary>
        public XYZ Location { get; set; } = XYZ.Zero;
        public Element Host { get; set; }
        public Reference HostFace { get; }
    }

    /// <summary>A reference to a piece of geometry.</summary>
    public class Reference { }

    /// <summary>A level.</summary>
    public class Level : Element
    {
        public double Elevation { get; set; }
        public double ProjectElevation => Elevation;
    }

    /// <summary>The project information element.</summary>
    public class ProjectInfo : Element
    {
        public ProjectInfo()
        {
            AddParameter("Project Address", StorageType.String, "", BuiltInParameter.PROJECT_ADDRESS);
            AddParameter("Building Name", StorageType.String, "", BuiltInParameter.PROJECT_BUILDING_NAME);
        }

        public string Address
        {
            get => get_Parameter(BuiltInParameter.PROJECT_ADDRESS).AsString();
            set => get_Parameter(BuiltInParameter.PROJECT_ADDRESS).Set(value);
        }

        public string BuildingName => get_Parameter(BuiltInParameter.PROJECT_BUILDING_NAME).AsString();
    }

    /// <summary>The site: latitude and longitude in radians.</summary>
    public class SiteLocation : Element
    {
        public string PlaceName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>Shared position of the project's origin.</summary>
    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
        public double Angle { get; }
    }

    /// <summary>A named shared location of the project.</summary>
    public class ProjectLocation : Element
    {
        /// <summary>The project's origin is the shared origin, so a point's position is its coordinates.</summary>
        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(point.X, point.Y, point.Z, 0);
    }

    /// <summary>An instance of a linked model, placed with a transform.</summary>
    public class RevitLinkInstance : Element
    {
        public Document LinkedDocument { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
        public Document GetLinkDocument() => LinkedDocument;
        public Transform GetTransform() => new Transform(Transform);
    }
}
