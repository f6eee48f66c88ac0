// Stand-in for the Tabular Object Model (namespace Microsoft.AnalysisServices.Tabular of the
// Analysis Services client library). It is not the real library: Server.Connect reads the TMSL
// database JSON from the local engine stand-in (stubs/desktop.py), every object reads and writes
// its own part of that JSON (so what was read is kept), and Model.SaveChanges sends it back.
// Only the types and members the program calls are here; names follow the real API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AnalysisServices.Core;
using Newtonsoft.Json.Linq;

namespace Microsoft.AnalysisServices.Tabular
{
    public enum ModeType { Import = 0, DirectQuery = 1, Default = 2, Push = 3, Dual = 4 }
    public enum PartitionSourceType { Query = 1, Calculated = 2, None = 3, M = 4, Entity = 5, PolicyRange = 6, CalculationGroup = 7, Inferred = 8 }
    public enum ColumnType { Data = 1, Calculated = 2, RowNumber = 3, CalculatedTableColumn = 4 }
    public enum DataType { Automatic = 1, String = 2, Int64 = 6, Double = 8, DateTime = 9, Decimal = 10, Boolean = 11, Binary = 17, Unknown = 19, Variant = 20 }
    public enum ObjectState { Ready = 1, NoData = 3, CalculationNeeded = 4, SemanticError = 5, EvaluationError = 6, DependencyError = 7, Incomplete = 8, SyntaxError = 9 }
    public enum CrossFilteringBehavior { OneDirection = 1, BothDirections = 2, Automatic = 3 }
    public enum RelationshipEndCardinality { None = 0, One = 1, Many = 2 }
    public enum DateTimeRelationshipBehavior { DateAndTime = 1, DatePartOnly = 2 }
    public enum SecurityFilteringBehavior { OneDirection = 1, BothDirections = 2, None = 3 }
    public enum RelationshipType { SingleColumn = 1 }

    /// <summary>
    /// A connection to an engine and its databases.
    /// </summary>
    public class Server
    {
        private EngineClient client;
        private DatabaseCollection databases = new DatabaseCollection(new Database[0]);

        public DatabaseCollection Databases
        {
            get { return databases; }
        }

        /// <summary>
        /// Connects with "DataSource=localhost:port" (also "Data Source = ...", and
        /// "Initial Catalog=db", which limits Databases to that database) and reads the
        /// databases. Throws ConnectionException when the engine cannot be reached.
        /// </summary>
        public void Connect(string connectionString)
        {
            EngineClient c = new EngineClient(connectionString);
            JArray found = c.GetDatabases();
            client = c;
            databases = new DatabaseCollection(found.OfType<JObject>().Select(j => new Database(this, j)));
        }

        public void Disconnect()
        {
            client = null;
            databases = new DatabaseCollection(new Database[0]);
        }

        internal EngineClient Client
        {
            get
            {
                if (client == null)
                    throw new ConnectionException("The server is not connected.");
                return client;
            }
        }
    }

    /// <summary>
    /// Base of the model objects: the object's TMSL JSON and its parent.
    /// </summary>
    public abstract class MetadataObject
    {
        internal readonly JObject Json;

        internal MetadataObject(MetadataObject parent, JObject json)
        {
            Parent = parent;
            Json = json ?? new JObject();
        }

        public MetadataObject Parent { get; private set; }

        /// <summary>
        /// Objects are never removed from their collections here.
        /// </summary>
        public bool IsRemoved
        {
            // The library sets IsRemoved to true once an object is removed from its collection;
            // this stub always returns false.
            get { return false; }
        }

        /// <summary>
        /// A text property; TMSL may hold a long expression as an array of lines.
        /// </summary>
        internal string GetText(string key)
        {
            JToken t = Json[key];
            if (t == null || t.Type == JTokenType.Null)
                return null;
            if (t.Type == JTokenType.Array)
                return string.Join("\n", t.Select(line => (string)line));
            return (string)t;
        }

        internal void SetText(string key, string value)
        {
            if (value == null)
                Json.Remove(key);
            else
                Json[key] = value;
        }

        internal bool GetBool(string key, bool defaultValue)
        {
            JToken t = Json[key];
            return t != null && t.Type == JTokenType.Boolean ? (bool)t : defaultValue;
        }

        /// <summary>
        /// An enumeration property; TMSL writes the member name in camel case ("directQuery").
        /// </summary>
        internal T GetEnum<T>(string key, T defaultValue) where T : struct
        {
            T value;
            string text = (string)Json[key];
            return text != null && Enum.TryParse(text, true, out value) ? value : defaultValue;
        }

        internal static T GetEnum<T>(JToken token, string key, T defaultValue) where T : struct
        {
            T value;
            string text = token == null ? null : (string)token[key];
            return text != null && Enum.TryParse(text, true, out value) ? value : defaultValue;
        }

        /// <summary>
        /// A time property, or the time the engine last changed the database's schema.
        /// </summary>
        internal DateTime GetTime(string key)
        {
            MetadataObject root = this;
            while (root.Parent != null)
                root = root.Parent;
            DateTime time;
            foreach (JToken t in new[] { Json[key], root.Json["lastSchemaUpdate"] })
            {
                if (t != null && t.Type == JTokenType.String && DateTime.TryParse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                    return time;
            }
            // When neither the object's own time nor the database's lastSchemaUpdate parses, the
            // current local time is returned. The library instead reports the time stored for the
            // object, so two reads of such a time can differ here.
            return DateTime.Now;
        }

        internal IEnumerable<JObject> Children(string key)
        {
            JArray array = Json[key] as JArray;
            return array == null ? Enumerable.Empty<JObject>() : array.OfType<JObject>();
        }

        internal JObject Child(string key)
        {
            return Json[key] as JObject;
        }
    }

    public abstract class NamedMetadataObject : MetadataObject
    {
        internal NamedMetadataObject(MetadataObject parent, JObject json) : base(parent, json) { }

        public string Name
        {
            get { return GetText("name"); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Items by position or by name (names compare without regard to case, as DAX names do).
    /// </summary>
    public abstract class NamedMetadataObjectCollection<T> : IEnumerable<T> where T : NamedMetadataObject
    {
        private readonly List<T> items;

        internal NamedMetadataObjectCollection(IEnumerable<T> items)
        {
            // The list is copied once from the JSON when the parent object is built, and the
            // collection has no Add or Remove, unlike the library's collections. New objects
            // therefore appear only after the parent is built again, for example by a new
            // Server.Connect.
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public T this[string name]
        {
            get
            {
                T item = Find(name);
                if (item == null)
                    throw new ArgumentException("The collection has no object named '" + name + "'.", "name");
                return item;
            }
        }

        public virtual T Find(string name)
        {
            return items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DatabaseCollection : NamedMetadataObjectCollection<Database>
    {
        internal DatabaseCollection(IEnumerable<Database> items) : base(items) { }

        /// <summary>
        /// A database by ID or by name.
        /// </summary>
        public override Database Find(string name)
        {
            // Here Find takes an ID and, when no ID matches, a name. In the library,
            // Databases.Find looks up only by ID, and a lookup by name is a separate FindByName
            // call.
            return this.FirstOrDefault(d => d.ID == name) ?? base.Find(name);
        }
    }

    public sealed class TableCollection : NamedMetadataObjectCollection<Table>
    {
        internal TableCollection(IEnumerable<Table> items) : base(items) { }
    }

    public sealed class ColumnCollection : NamedMetadataObjectCollection<Column>
    {
        internal ColumnCollection(IEnumerable<Column> items) : base(items) { }
    }

    public sealed class MeasureCollection : NamedMetadataObjectCollection<Measure>
    {
        internal MeasureCollection(IEnumerable<Measure> items) : base(items) { }
    }

    public sealed class PartitionCollection : NamedMetadataObjectCollection<Partition>
    {
        internal PartitionCollection(IEnumerable<Partition> items) : base(items) { }
    }

    public sealed class RelationshipCollection : NamedMetadataObjectCollection<Relationship>
    {
        internal RelationshipCollection(IEnumerable<Relationship> items) : base(items) { }
    }

    public sealed class ModelRoleCollection : NamedMetadataObjectCollection<ModelRole>
    {
        internal ModelRoleCollection(IEnumerable<ModelRole> items) : base(items) { }
    }

    public sealed class TablePermissionCollection : NamedMetadataObjectCollection<TablePermission>
    {
        internal TablePermissionCollection(IEnumerable<TablePermission> items) : base(items) { }
    }

    public sealed class NamedExpressionCollection : NamedMetadataObjectCollection<NamedExpression>
    {
        internal NamedExpressionCollection(IEnumerable<NamedExpression> items) : base(items) { }
    }

    public sealed class AnnotationCollection : NamedMetadataObjectCollection<Annotation>
    {
        internal AnnotationCollection(IEnumerable<Annotation> items) : base(items) { }
    }

    public sealed class ExtendedPropertyCollection : NamedMetadataObjectCollection<ExtendedProperty>
    {
        internal ExtendedPropertyCollection(IEnumerable<ExtendedProperty> items) : base(items) { }
    }

    /// <summary>
    /// A database of the engine (on Power BI Desktop one, named by a GUID).
    /// </summary>
    public sealed class Database : NamedMetadataObject
    {
        internal Database(Server server, JObject json) : base(null, json)
        {
            Server = server;
            if (Child("model") == null)
                Json["model"] = new JObject();
            Model = new Model(this, Child("model"));
        }

        public Server Server { get; private set; }

        public string ID
        {
            get { return GetText("id") ?? Name; }
        }

        public Model Model { get; private set; }
    }

    public sealed class Model : NamedMetadataObject
    {
        internal Model(Database database, JObject json) : base(database, json)
        {
            if (Json["name"] == null)
                Json["name"] = "Model";
            Tables = new TableCollection(Children("tables").Select(j => new Table(this, j)));
            Relationships = new RelationshipCollection(Children("relationships").Select(j => new SingleColumnRelationship(this, j)));
            Roles = new ModelRoleCollection(Children("roles").Select(j => new ModelRole(this, j)));
            Expressions = new NamedExpressionCollection(Children("expressions").Select(j => new NamedExpression(this, j)));
        }

        public Database Database
        {
            get { return (Database)Parent; }
        }

        public TableCollection Tables { get; private set; }
        public RelationshipCollection Relationships { get; private set; }
        public ModelRoleCollection Roles { get; private set; }
        public NamedExpressionCollection Expressions { get; private set; }

        /// <summary>
        /// Sends the model, with the changes made to its objects, back to the engine.
        /// </summary>
        public void SaveChanges()
        {
            // The whole database JSON is sent back with one PUT and nothing is returned. The
            // library's SaveChanges sends only the pending changes and returns a
            // ModelOperationResult.
            Database.Server.Client.Send("PUT", "/databases/" + Uri.EscapeDataString(Database.ID), Database.Json);
        }
    }

    public sealed class Table : NamedMetadataObject
    {
        internal Table(Model model, JObject json) : base(model, json)
        {
            Columns = new ColumnCollection(Children("columns").Select(j => Column.Create(this, j)));
            Measures = new MeasureCollection(Children("measures").Select(j => new Measure(this, j)));
            Partitions = new PartitionCollection(Children("partitions").Select(j => new Partition(this, j)));
        }

        public Model Model
        {
            get { return (Model)Parent; }
        }

        public string Description
        {
            get { return GetText("description"); }
            set { SetText("description", value); }
        }

        public bool IsHidden
        {
            get { return GetBool("isHidden", false); }
            set { Json["isHidden"] = value; }
        }

        public ColumnCollection Columns { get; private set; }
        public MeasureCollection Measures { get; private set; }
        public PartitionCollection Partitions { get; private set; }
    }

    /// <summary>
    /// A column. Data, row-number and calculated-table columns are of this class; calculated
    /// columns are CalculatedColumn.
    /// </summary>
    public class Column : NamedMetadataObject
    {
        internal Column(Table table, JObject json) : base(table, json) { }

        internal static Column Create(Table table, JObject json)
        {
            // Only a calculated column gets a subclass here. Data, row-number and calculated-table
            // columns are all plain Column objects, whereas the library builds DataColumn,
            // RowNumberColumn and CalculatedTableColumn for them, so type tests against those
            // classes are not possible with this stub.
            return GetEnum(json, "type", ColumnType.Data) == ColumnType.Calculated ? new CalculatedColumn(table, json) : new Column(table, json);
        }

        public Table Table
        {
            get { return (Table)Parent; }
        }

        public ColumnType Type
        {
            get { return GetEnum("type", ColumnType.Data); }
        }

        public DataType DataType
        {
            get { return GetEnum("dataType", DataType.Unknown); }
        }

        public string Description
        {
            get { return GetText("description"); }
            set { SetText("description", value); }
        }

        public bool IsHidden
        {
            get { return GetBool("isHidden", false); }
            set { Json["isHidden"] = value; }
        }
    }

    public sealed class CalculatedColumn : Column
    {
        internal CalculatedColumn(Table table, JObject json) : base(table, json) { }

        public string Expression
        {
            get { return GetText("expression"); }
            set { SetText("expression", value); }
        }
    }

    public sealed class Measure : NamedMetadataObject
    {
        internal Measure(Table table, JObject json) : base(table, json)
        {
            Annotations = new AnnotationCollection(Children("annotations").Select(j => new Annotation(this, j)));
            ExtendedProperties = new ExtendedPropertyCollection(Children("extendedProperties").Select(j => new ExtendedProperty(this, j)));
            if (Child("kpi") != null)
                KPI = new KPI(this, Child("kpi"));
            if (Child("detailRowsDefinition") != null)
                DetailRowsDefinition = new DetailRowsDefinition(this, Child("detailRowsDefinition"));
        }

        public Table Table
        {
            get { return (Table)Parent; }
        }

        public Model Model
        {
            get { return Table.Model; }
        }

        public string Expression
        {
            get { return GetText("expression"); }
            set { SetText("expression", value); }
        }

        public string Description
        {
            get { return GetText("description"); }
            set { SetText("description", value); }
        }

        public ObjectState State
        {
            get { return GetEnum("state", ObjectState.Ready); }
        }

        public string ErrorMessage
        {
            get { return GetText("errorMessage"); }
        }

        public string DataCategory
        {
            get { return GetText("dataCategory"); }
        }

        /// <summary>
        /// The type the engine gives the measure; Variant when the model does not say.
        /// </summary>
        public DataType DataType
        {
            get { return GetEnum("dataType", DataType.Variant); }
        }

        public string DisplayFolder
        {
            get { return GetText("displayFolder"); }
        }

        public string FormatString
        {
            get { return GetText("formatString"); }
        }

        public bool IsHidden
        {
            get { return GetBool("isHidden", false); }
            set { Json["isHidden"] = value; }
        }

        public bool IsSimpleMeasure
        {
            get { return GetBool("isSimpleMeasure", false); }
        }

        public DateTime ModifiedTime
        {
            get { return GetTime("modifiedTime"); }
        }

        public DateTime StructureModifiedTime
        {
            get { return GetTime("structureModifiedTime"); }
        }

        public AnnotationCollection Annotations { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }
        public KPI KPI { get; private set; }
        public DetailRowsDefinition DetailRowsDefinition { get; private set; }
    }

    public sealed class Annotation : NamedMetadataObject
    {
        internal Annotation(MetadataObject parent, JObject json) : base(parent, json) { }

        public string Value
        {
            get { return GetText("value"); }
        }
    }

    public sealed class ExtendedProperty : NamedMetadataObject
    {
        internal ExtendedProperty(MetadataObject parent, JObject json) : base(parent, json) { }
    }

    /// <summary>
    /// A KPI of a measure; its text is its TMSL definition.
    /// </summary>
    public sealed class KPI : MetadataObject
    {
        internal KPI(Measure measure, JObject json) : base(measure, json) { }

        public override string ToString()
        {
            return Json.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    public sealed class DetailRowsDefinition : MetadataObject
    {
        internal DetailRowsDefinition(Measure measure, JObject json) : base(measure, json) { }

        public override string ToString()
        {
            return GetText("expression");
        }
    }

    public sealed class Partition : NamedMetadataObject
    {
        internal Partition(Table table, JObject json) : base(table, json)
        {
            JObject source = Child("source");
            // Only calculated, M and entity sources are wrapped, so Source stays null for query,
            // calculation-group and policy-range partitions. In the library those kinds get their
            // own source classes, such as QueryPartitionSource.
            switch (SourceType)
            {
                case PartitionSourceType.Calculated:
                    Source = new CalculatedPartitionSource(this, source);
                    break;
                case PartitionSourceType.M:
                    Source = new MPartitionSource(this, source);
                    break;
                case PartitionSourceType.Entity:
                    Source = new EntityPartitionSource(this, source);
                    break;
            }
        }

        public Table Table
        {
            get { return (Table)Parent; }
        }

        public ModeType Mode
        {
            get { return GetEnum("mode", ModeType.Default); }
        }

        /// <summary>
        /// The kind of source; TMSL's default is a query.
        /// </summary>
        public PartitionSourceType SourceType
        {
            get { return Child("source") == null ? PartitionSourceType.None : GetEnum(Child("source"), "type", PartitionSourceType.Query); }
        }

        /// <summary>
        /// The source of a calculated, M or entity partition; null for other kinds.
        /// </summary>
        public PartitionSource Source { get; private set; }
    }

    public abstract class PartitionSource : MetadataObject
    {
        internal PartitionSource(Partition partition, JObject json) : base(partition, json) { }
    }

    public sealed class CalculatedPartitionSource : PartitionSource
    {
        internal CalculatedPartitionSource(Partition partition, JObject json) : base(partition, json) { }

        public string Expression
        {
            get { return GetText("expression"); }
            set { SetText("expression", value); }
        }
    }

    public sealed class MPartitionSource : PartitionSource
    {
        internal MPartitionSource(Partition partition, JObject json) : base(partition, json) { }

        public string Expression
        {
            get { return GetText("expression"); }
            set { SetText("expression", value); }
        }
    }

    public sealed class EntityPartitionSource : PartitionSource
    {
        internal EntityPartitionSource(Partition partition, JObject json) : base(partition, json) { }

        public string EntityName
        {
            get { return GetText("entityName"); }
        }

        /// <summary>
        /// The name of the data source the entity comes from.
        /// </summary>
        public string DataSource
        {
            get { return GetText("dataSource"); }
        }
    }

    public abstract class Relationship : NamedMetadataObject
    {
        internal Relationship(Model model, JObject json) : base(model, json) { }

        public Model Model
        {
            get { return (Model)Parent; }
        }

        public RelationshipType Type
        {
            get { return RelationshipType.SingleColumn; }
        }

        public ObjectState State
        {
            get { return GetEnum("state", ObjectState.Ready); }
        }

        public bool IsActive
        {
            get { return GetBool("isActive", true); }
        }

        public CrossFilteringBehavior CrossFilteringBehavior
        {
            get { return GetEnum("crossFilteringBehavior", CrossFilteringBehavior.OneDirection); }
        }

        public DateTimeRelationshipBehavior JoinOnDateBehavior
        {
            get { return GetEnum("joinOnDateBehavior", DateTimeRelationshipBehavior.DateAndTime); }
        }

        public bool RelyOnReferentialIntegrity
        {
            get { return GetBool("relyOnReferentialIntegrity", false); }
        }

        public SecurityFilteringBehavior SecurityFilteringBehavior
        {
            get { return GetEnum("securityFilteringBehavior", SecurityFilteringBehavior.OneDirection); }
        }

        public Table FromTable
        {
            get { return Model.Tables.Find(GetText("fromTable")); }
        }

        public Table ToTable
        {
            get { return Model.Tables.Find(GetText("toTable")); }
        }
    }

    public sealed class SingleColumnRelationship : Relationship
    {
        internal SingleColumnRelationship(Model model, JObject json) : base(model, json) { }

        public Column FromColumn
        {
            get { return FromTable?.Columns.Find(GetText("fromColumn")); }
        }

        public Column ToColumn
        {
            get { return ToTable?.Columns.Find(GetText("toColumn")); }
        }

        public RelationshipEndCardinality FromCardinality
        {
            get { return GetEnum("fromCardinality", RelationshipEndCardinality.Many); }
        }

        public RelationshipEndCardinality ToCardinality
        {
            get { return GetEnum("toCardinality", RelationshipEndCardinality.One); }
        }
    }

    public sealed class ModelRole : NamedMetadataObject
    {
        internal ModelRole(Model model, JObject json) : base(model, json)
        {
            TablePermissions = new TablePermissionCollection(Children("tablePermissions").Select(j => new TablePermission(this, j)));
        }

        public string Description
        {
            get { return GetText("description"); }
        }

        public TablePermissionCollection TablePermissions { get; private set; }
    }

    /// <summary>
    /// A role's filter on a table; its name is the table's name.
    /// </summary>
    public sealed class TablePermission : NamedMetadataObject
    {
        internal TablePermission(ModelRole role, JObject json) : base(role, json) { }

        public string FilterExpression
        {
            get { return GetText("filterExpression"); }
        }
    }

    /// <summary>
    /// A shared expression (an M query or parameter) of the model.
    /// </summary>
    public sealed class NamedExpression : NamedMetadataObject
    {
        internal NamedExpression(Model model, JObject json) : base(model, json) { }

        public string Expression
        {
            get { return GetText("expression"); }
        }
    }
}
