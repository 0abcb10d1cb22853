// Stand-in for Revit's Autodesk.Revit.DB, which comes only with Revit: a small in-memory model with
// the types and members that the add-in calls. Transactions don't undo, and the model has one view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_Windows, OST_Walls, OST_ProjectInformation }
    public enum StorageType { None, Integer, Double, String }
    public enum ParameterType { Invalid, Text, Integer, YesNo, Number, Length }
    public enum UnitType { UT_Undefined, UT_Number, UT_Length }
    public enum FamilySource { Family, Project }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    public class ElementSet { }

    public class Category
    {
        internal Category(string name) { Name = name; }
        public string Name { get; }
    }

    public class Categories
    {
        private readonly Dictionary<BuiltInCategory, Category> m_categories = new Dictionary<BuiltInCategory, Category>
        {
            { BuiltInCategory.OST_Windows, new Category("Windows") },
            { BuiltInCategory.OST_Walls, new Category("Walls") },
            { BuiltInCategory.OST_ProjectInformation, new Category("Project Information") },
        };

        public Category get_Item(BuiltInCategory category) { return m_categories[category]; }
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class CategorySet : HashSet<Category>
    {
        public bool Insert(Category category) { return Add(category); }
    }

    public class Definition
    {
        public Definition(string name, ParameterType parameterType)
        {
            Name = name;
            ParameterType = parameterType;
            UnitType = parameterType == ParameterType.Length ? UnitType.UT_Length
                : parameterType == ParameterType.Number || parameterType == ParameterType.Integer ? UnitType.UT_Number
                : UnitType.UT_Undefined;
        }

        public string Name { get; }
        public ParameterType ParameterType { get; }
        public UnitType UnitType { get; }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public IList<Definition> Definitions { get; } = new List<Definition>();
    }

    public class DefinitionGroups
    {
        internal readonly List<DefinitionGroup> m_groups = new List<DefinitionGroup>();

        public DefinitionGroup get_Item(string name) { return m_groups.FirstOrDefault(g => g.Name == name); }
    }

    public class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();

        /// <summary>
        /// Reads Revit's shared parameter format: tab-separated rows, each kind of row headed by a
        /// "*KIND" row that names its columns, and lines starting with '#' as comments.
        /// </summary>
        internal static DefinitionFile read(string path)
        {
            DefinitionFile file = new DefinitionFile();
            Dictionary<string, string[]> headers = new Dictionary<string, string[]>();
            Dictionary<string, DefinitionGroup> groups = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] cells = line.Split('\t');
                if (line.StartsWith("*"))
                    headers[cells[0].Substring(1)] = cells;
                if (line.StartsWith("#") || !headers.TryGetValue(cells[0], out string[] header))
                    continue;
                Func<string, string> cell = column => cells[Array.IndexOf(header, column)];
                if (cells[0] == "GROUP")
                {
                    groups[cell("ID")] = new DefinitionGroup(cell("NAME"));
                    file.Groups.m_groups.Add(groups[cell("ID")]);
                }
                else if (cells[0] == "PARAM")
                {
                    // Only the six ParameterType names parse here, and any other DATATYPE makes
                    // Enum.Parse throw, while Revit's own reader takes its full range of shared
                    // parameter types.
                    ParameterType type = (ParameterType)Enum.Parse(typeof(ParameterType), cell("DATATYPE"), true);
                    groups[cell("GROUP")].Definitions.Add(new Definition(cell("NAME"), type));
                }
            }
            return file;
        }
    }

    public class InstanceBinding
    {
        internal InstanceBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class BindingMap
    {
        private readonly Document m_doc;
        private readonly HashSet<string> m_bound = new HashSet<string>();

        internal BindingMap(Document doc) { m_doc = doc; }

        /// <summary>
        /// Gives the elements of the bound categories the definition's parameter. False when the
        /// definition is bound already.
        /// </summary>
        public bool Insert(Definition definition, InstanceBinding binding)
        {
            return !m_bound.Contains(definition.Name) && ReInsert(definition, binding);
        }

        public bool ReInsert(Definition definition, InstanceBinding binding)
        {
            m_bound.Add(definition.Name);
            // Only elements that exist now get the parameter; in Revit, an instance binding also
            // gives it to elements of the bound categories created later.
            foreach (Element element in m_doc.m_elements)
            {
                if (binding.Categories.Contains(element.Category) && element.GetParameters(definition.Name).Count == 0)
                    element.m_parameters.Add(new Parameter(definition));
            }
            return true;
        }
    }

    public class Parameter
    {
        private object m_value;

        public Parameter(Definition definition) { Definition = definition; }

        public Definition Definition { get; }

        public StorageType StorageType
        {
            get
            {
                switch (Definition.ParameterType)
                {
                    case ParameterType.Invalid: return StorageType.None;
                    case ParameterType.Text: return StorageType.String;
                    case ParameterType.Integer:
                    case ParameterType.YesNo: return StorageType.Integer;
                    default: return StorageType.Double;
                }
            }
        }

        public string AsString() { return m_value as string; }

        /// <summary>Numbers as text, null for text and for a parameter without a value.</summary>
        public string AsValueString() { return m_value is string ? null : m_value?.ToString(); }

        public bool Set(string value) { return store(StorageType.String, value); }
        public bool Set(double value) { return store(StorageType.Double, value); }
        public bool Set(int value) { return store(StorageType.Integer, value); }

        /// <summary>
        /// There is no read-only check here; Revit's Set throws for a read-only parameter.
        /// </summary>
        private bool store(StorageType type, object value)
        {
            if (type != StorageType)
                return false;
            m_value = value;
            return true;
        }
    }

    public class Element
    {
        internal readonly List<Parameter> m_parameters = new List<Parameter>();

        /// <summary>Adds the element to the document's model.</summary>
        public Element(Document doc, string name, Category category)
        {
            Name = name;
            Category = category;
            doc.m_elements.Add(this);
            Id = new ElementId(doc.m_elements.Count);
        }

        public ElementId Id { get; }
        /// <summary>
        /// This is a bare GUID; Revit's UniqueId is a GUID followed by a hyphen and the element id
        /// in hex.
        /// </summary>
        public string UniqueId { get; } = Guid.NewGuid().ToString();
        public string Name { get; }
        public Category Category { get; }

        public IList<Parameter> GetOrderedParameters() { return m_parameters.ToList(); }

        public IList<Parameter> GetParameters(string name) { return m_parameters.Where(p => p.Definition.Name == name).ToList(); }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document doc) : base(doc, "Project Information", doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation)) { }
    }

    public class View : Element
    {
        internal View(Document doc, string name) : base(doc, name, null) { }
    }

    public class Family : Element
    {
        internal readonly ISet<ElementId> m_symbolIds = new HashSet<ElementId>();

        public Family(Document doc, string name) : base(doc, name, null) { }

        public ISet<ElementId> GetFamilySymbolIds() { return new HashSet<ElementId>(m_symbolIds); }
    }

    public class FamilySymbol : Element
    {
        public FamilySymbol(Document doc, Family family, string name) : base(doc, name, null)
        {
            Family = family;
            family.m_symbolIds.Add(Id);
        }

        public Family Family { get; }
        public string FamilyName { get { return Family.Name; } }
    }

    public class FamilyInstance : Element
    {
        public FamilyInstance(Document doc, BuiltInCategory category, FamilySymbol symbol)
            : base(doc, symbol.Name, doc.Settings.Categories.get_Item(category))
        {
            Symbol = symbol;
        }

        public FamilySymbol Symbol { get; set; }
    }

    public class WallType : Element
    {
        public WallType(Document doc, string name) : base(doc, name, null) { }
    }

    public class Wall : Element
    {
        public Wall(Document doc, WallType wallType) : base(doc, wallType.Name, doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls))
        {
            WallType = wallType;
        }

        public WallType WallType { get; }
    }

    public class SiteLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string PlaceName { get; set; }
    }

    public class ProjectLocation
    {
        public SiteLocation SiteLocation { get; } = new SiteLocation();
    }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
        bool OnSharedFamilyFound(Family family, bool familyInUse, out FamilySource source, out bool overwriteParameterValues);
    }

    public class Document
    {
        internal readonly List<Element> m_elements = new List<Element>();

        public Document(string title)
        {
            Title = title;
            ParameterBindings = new BindingMap(this);
            ProjectInformation = new ProjectInfo(this);
            ActiveView = new View(this, "Level 1");
        }

        public string Title { get; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; }
        public ProjectLocation ActiveProjectLocation { get; } = new ProjectLocation();

        public Element GetElement(ElementId id) { return m_elements.ElementAtOrDefault(id.IntegerValue - 1); }

        /// <summary>
        /// A family file isn't read: the family gets one type, named after the file.
        /// </summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            // familyLoadOptions is never asked, and each call adds a new family even for a file
            // already loaded; Revit calls the options' OnFamilyFound when the family is already in
            // the document.
            family = null;
            if (!File.Exists(filename))
                return false;
            string name = Path.GetFileNameWithoutExtension(filename);
            family = new Family(this, name);
            new FamilySymbol(this, family, name);
            return true;
        }
    }

    /// <summary>The model has one view, so a collector for a view holds all elements too.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        /// <summary>
        /// Iterating with no filter works here; Revit throws when a collector with no filter
        /// applied is enumerated or counted.
        /// </summary>
        public FilteredElementCollector(Document document) { m_elements = document.m_elements.ToList(); }
        public FilteredElementCollector(Document document, ElementId viewId) : this(document) { }

        public FilteredElementCollector OfClass(Type type)
        {
            m_elements = m_elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public int GetElementCount() { return m_elements.Count(); }

        public IEnumerator<Element> GetEnumerator() { return m_elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Transaction : IDisposable
    {
        public Transaction(Document document) { }
        /// <summary>
        /// Start and Commit check and change nothing; Revit throws when a document is changed
        /// without a started transaction.
        /// </summary>
        public void Start(string name) { }
        private bool m_ended;
        public void Commit() { m_ended = true; }
        public void RollBack() { m_ended = true; }
        public bool HasEnded() { return m_ended; }
        public void Dispose() { }
    }
}
