// Stand-in for the CAD host's API (RevitAPI.dll): element ids, elements, categories and locations.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { Value = id; }
        internal ElementId(long id) { Value = id; }
        /// <summary>
        /// The host makes this constructor public; here only stub code can build an id from a
        /// category.
        /// </summary>
        internal ElementId(BuiltInCategory id) { Value = (int)id; }
        internal long Value { get; }
        public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class WorksetId
    {
        internal WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static WorksetId InvalidWorksetId => new WorksetId(-1);
    }

    /// <summary>An element of a document. Elements made with <c>new</c> join a document by <see cref="Document.AddElement"/>.</summary>
    public partial class Element
    {
        internal List<Parameter> m_params = new List<Parameter>();
        internal Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
        private string m_name = "";
        private Location m_location;
        private ElementId m_typeId = ElementId.InvalidElementId;
        private ElementId m_levelId = ElementId.InvalidElementId;

        internal Element() { }
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; }
        public string Name { get => m_name; set { var old = m_name; Track(() => m_name = old); m_name = value; OnRenamed(value); } }
        /// <summary>
        /// This setter exists so stub code can assign a category; the host's Element.Category has
        /// no setter.
        /// </summary>
        public Category Category { get; set; }
        public ElementId LevelId { get => m_levelId; set { var old = m_levelId; Track(() => m_levelId = old); m_levelId = value; } }
        public ElementId AssemblyInstanceId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// This setter exists here, but the host's Element.WorksetId has no setter.
        /// </summary>
        public WorksetId WorksetId { get; set; } = new WorksetId(0);
        /// <summary>
        /// The host's Element.Location has no setter; here assigning one also makes this element
        /// its owner, so later Curve or Point changes record undo steps against it.
        /// </summary>
        public virtual Location Location { get => m_location; set { m_location = value; if (value != null) value.Owner = this; } }
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        public List<Parameter> Parameters => new List<Parameter>(m_params);

        /// <summary>Records an undo step with the document when a transaction is open.</summary>
        internal void Track(Action undo, object kind = null) { Document?.RecordUndo(undo); Document?.NoteModified(Id, kind); }

        public virtual ElementId GetTypeId() => m_typeId;
        internal void SetTypeIdRaw(ElementId id) => m_typeId = id;

        public Parameter LookupParameter(string name) => m_params.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> LookupParameters(string name) => GetParameters(name);
        public IList<Parameter> GetParameters(string name) => m_params.Where(p => p.Definition.Name == name).ToList();
        public Parameter get_Parameter(BuiltInParameter bip) => m_params.FirstOrDefault(p => p.BuiltIn == bip);
        public Parameter get_Parameter(Guid guid) => m_params.FirstOrDefault(p => p.IsShared && p.GUID == guid);

        /// <summary>Adds (or returns the existing) parameter of this name.</summary>
        internal Parameter AddParameter(string name, StorageType storage, Guid? sharedGuid = null, bool readOnly = false)
        {
            var p = LookupParameter(name);
            if (p != null) return p;
            p = new Parameter(this, new InternalDefinition(name, storage), storage) { IsReadOnly = readOnly };
            if (sharedGuid.HasValue) { p.GUID = sharedGuid.Value; p.IsShared = true; }
            m_params.Add(p);
            return p;
        }
        /// <summary>Adds (or returns) a built-in parameter, named as the user sees it (see <see cref="BuiltInNames"/>).</summary>
        internal Parameter AddParameter(BuiltInParameter bip, StorageType storage, bool readOnly = false)
        {
            var p = get_Parameter(bip);
            if (p != null) return p;
            p = new Parameter(this, new InternalDefinition(BuiltInNames.Of(bip), storage) { BuiltInParameter = bip, DataType = BuiltInNames.SpecOf(bip, storage) }, storage) { IsReadOnly = readOnly };
            m_params.Add(p);
            return p;
        }
        /// <summary>A read-only parameter whose value is computed from the element.</summary>
        internal Parameter AddComputed(BuiltInParameter bip, Func<object> value, StorageType st = StorageType.Double)
        {
            var p = AddParameter(bip, st, true);
            p.Computed = value;
            return p;
        }

        /// <summary>
        /// Here a null schema gives an entity that is not valid, where the host throws an
        /// ArgumentNullException.
        /// </summary>
        public Entity GetEntity(Schema schema) => schema != null && m_entities.TryGetValue(schema.GUID, out var e) ? new Entity(e) : new Entity();
        public void SetEntity(Entity entity)
        {
            var g = entity.Schema.GUID;
            bool had = m_entities.TryGetValue(g, out var old);
            Track(() => { if (had) m_entities[g] = old; else m_entities.Remove(g); });
            m_entities[g] = new Entity(entity);
        }
        public bool DeleteEntity(Schema schema)
        {
            if (!m_entities.TryGetValue(schema.GUID, out var old)) return false;
            Track(() => m_entities[schema.GUID] = old);
            return m_entities.Remove(schema.GUID);
        }

        /// <summary>Points that bound the element: location and connector origins.</summary>
        internal virtual IEnumerable<XYZ> ExtentPoints()
        {
            if (Location is LocationCurve lc) { yield return lc.Curve.GetEndPoint(0); yield return lc.Curve.GetEndPoint(1); }
            else if (Location is LocationPoint lp) yield return lp.Point;
        }
        internal virtual double ExtentPad => 0;
        /// <summary>
        /// The view argument is ignored: the box always comes from the location points and the pad,
        /// whereas the host can give a box for the given view.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBoxXYZ.Of(ExtentPoints(), ExtentPad);
        /// <summary>True when deleting <paramref name="e"/> deletes this element too.</summary>
        internal virtual bool DependsOn(Element e) => false;
        internal virtual void OnAdded() { }
        internal virtual void OnDeleting() { }
        internal virtual void OnRenamed(string name) { }
    }

    public partial class ElementType : Element
    {
        internal ElementType() { }
        public string FamilyName { get; set; } = "";
        /// <summary>Renaming a type keeps its type name parameter in step.</summary>
        internal override void OnRenamed(string name) => get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.Force(name);
    }

    public abstract class Location
    {
        internal Element Owner;
        protected void Track(Action undo) => Owner?.Track(undo, ChangeType.Geometry);
        public abstract bool Move(XYZ translation);
        public abstract bool Rotate(Line axis, double angle);
    }

    public class LocationCurve : Location
    {
        private Curve m_curve;
        internal LocationCurve(Curve c) { m_curve = c; }
        public Curve Curve
        {
            get => m_curve;
            set { var old = m_curve; Track(() => SetRaw(old)); SetRaw(value); }
        }
        private void SetRaw(Curve c) { m_curve = c; (Owner as MEPCurve)?.PlaceEndConnectors(); }
        public override bool Move(XYZ translation) { Curve = m_curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }
        public override bool Rotate(Line axis, double angle) { Curve = m_curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); return true; }
    }

    public class LocationPoint : Location
    {
        private XYZ m_point;
        private double m_rotation;
        internal LocationPoint(XYZ p) { m_point = p; }
        /// <summary>Moving a fitting drags the ends of the curves connected to it along, as the host keeps them joined.</summary>
        public XYZ Point { get => m_point; set { var old = m_point; Track(() => Shift(old)); Shift(value); (Owner as FamilyInstance)?.DragConnectedCurves(); } }
        internal double Rotation => m_rotation;
        private void Shift(XYZ p) { var d = p - m_point; m_point = p; (Owner as FamilyInstance)?.MoveConnectors(Transform.CreateTranslation(d)); }
        public override bool Move(XYZ translation) { Point = m_point + translation; return true; }
        public override bool Rotate(Line axis, double angle)
        {
            var t = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            XYZ oldP = m_point; double oldR = m_rotation;
            Track(() => { (Owner as FamilyInstance)?.MoveConnectors(t.Inverse); m_point = oldP; m_rotation = oldR; });
            m_point = t.OfPoint(m_point); m_rotation += angle;
            (Owner as FamilyInstance)?.MoveConnectors(t);
            return true;
        }
    }

    public class ElementSet : HashSet<Element> { }

    public class Category
    {
        internal Category(BuiltInCategory bic, string name) { Id = new ElementId((int)bic); Name = name; BuiltInCategory = bic; }
        public ElementId Id { get; }
        public string Name { get; }
        internal BuiltInCategory BuiltInCategory { get; }

        private static readonly Dictionary<BuiltInCategory, Category> s_all = new Dictionary<BuiltInCategory, Category>();
        /// <summary>The one category object for a built-in category; named after it without the OST_ prefix.</summary>
        internal static Category GetCategory(Document document, BuiltInCategory bic)
        {
            // The document argument is ignored, so all documents share one category object per
            // built-in category; the host keeps categories per document.
            lock (s_all)
            {
                if (!s_all.TryGetValue(bic, out var c)) s_all[bic] = c = new Category(bic, CategoryNames.Of(bic));
                return c;
            }
        }
    }


    public class Categories
    {
        private readonly Document m_doc;
        internal Categories(Document d) { m_doc = d; }
        [System.Runtime.CompilerServices.IndexerName("Items")] public Category this[BuiltInCategory bic] => bic == BuiltInCategory.INVALID ? null : Category.GetCategory(m_doc, bic);
    }

    public class Settings
    {
        internal Settings(Document d) { Categories = new Categories(d); }
        public Categories Categories { get; }
    }

    public class CategorySet : HashSet<Category>
    {
        internal CategorySet() { }
        public bool Insert(Category c) => Add(c);
        internal new bool Contains(Category c) => this.Any(x => x.Id == c.Id);
    }
}
