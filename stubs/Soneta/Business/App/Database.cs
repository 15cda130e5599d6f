// Stand-in for the ERP host: the in-memory database read from an XML file, the login and the operator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Soneta.Business.Db;
using Soneta.Types;

namespace Soneta.Business.App
{
    public class Operator : Row
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public override string ToString() => Name;
    }

    public class Login
    {
        internal Login(Database database, Operator op, Date currentDate)
        {
            Database = database;
            Operator = op;
            CurrentDate = Date.Today = currentDate;
        }
        public Database Database { get; }
        public Operator Operator { get; set; }
        public Date CurrentDate { get; }
        /// <summary>
        /// Both flags are ignored in this stub, so every session can change rows, unlike a
        /// read-only session of the host, which refuses edits.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);
    }

    /// <summary>
    /// One database: its rows by class, shared by every session. The file holds one element per
    /// row, named after the row's class; attributes are fields, features ("Features.X") and
    /// references by ID; the root names the operator, the date and the database.
    /// </summary>
    public class Database
    {
        static readonly List<FeatureDefinition> schema = new List<FeatureDefinition>();
        readonly Dictionary<Type, List<Row>> rows = new Dictionary<Type, List<Row>>();
        int lastId;

        public string Name { get; set; }

        public static FeatureDefinition FindFeature(Type rowType, string name)
        {
            lock (schema)
                for (var t = rowType; t != null; t = t.BaseType)
                {
                    var def = schema.FirstOrDefault(d => d.Name == name && d.TableName == t.Name);
                    if (def != null) return def;
                }
            return null;
        }

        /// <summary>Reads the add-on's schema (Cechy.xml), a file of FeatureDefinition rows.</summary>
        public static void LoadSchema(string path)
        {
            var db = new Database();
            db.Read(XDocument.Load(path).Root);
            lock (schema)
            {
                schema.Clear();
                schema.AddRange(db.RowsOf(typeof(FeatureDefinition)).Cast<FeatureDefinition>());
            }
        }

        public IEnumerable<Row> RowsOf(Type type) =>
            rows.Where(kv => type.IsAssignableFrom(kv.Key)).SelectMany(kv => kv.Value);

        internal IEnumerable<Row> AllRows => rows.Values.SelectMany(r => r).ToList();

        internal void Add(Row row)
        {
            if (row.ID == 0) row.ID = ++lastId; else lastId = Math.Max(lastId, row.ID);
            if (row.Guid == Guid.Empty) row.Guid = Guid.NewGuid();
            if (!rows.TryGetValue(row.GetType(), out var list)) rows[row.GetType()] = list = new List<Row>();
            list.Add(row);
        }

        internal void Remove(Row row)
        {
            if (rows.TryGetValue(row.GetType(), out var list)) list.Remove(row);
        }

        public Row Find(Type type, int id) => RowsOf(type).FirstOrDefault(r => r.ID == id);

        /// <summary>Opens a database file and logs its operator in.</summary>
        public static Login Open(string path)
        {
            var root = XDocument.Load(path).Root;
            var db = new Database { Name = (string)root.Attribute("Nazwa") ?? System.IO.Path.GetFileNameWithoutExtension(path) };
            db.Read(root);
            var op = db.RowsOf(typeof(Operator)).Cast<Operator>().FirstOrDefault(o => o.Name == (string)root.Attribute("Operator"));
            var date = root.Attribute("Data") != null ? Date.Parse((string)root.Attribute("Data")) : new Date(DateTime.Today);
            var login = new Login(db, op, date);
            var session = login.CreateSession(false, false);
            foreach (var r in db.AllRows)
            {
                r.Session = session;
                r.State = RowState.Unchanged;
            }
            return login;
        }

        void Read(XElement root)
        {
            foreach (var el in root.Elements())
            {
                var type = Values.TypeByName(el.Name.LocalName);
                var row = (Row)Activator.CreateInstance(type);
                var id = el.Attribute("ID");
                if (id != null) row.ID = int.Parse(id.Value);
                Add(row);
                foreach (var a in el.Attributes().Where(a => a.Name.LocalName != "ID"))
                    Set(row, a.Name.LocalName, a.Value);
            }
        }

        /// <summary>A value as written in the file; rows by ID, lists of rows as "1,2,3".</summary>
        public object Value(string text, Type type)
        {
            if (typeof(Row).IsAssignableFrom(type) || type.IsInterface) // an interface: a row of any class implementing it
                return text.Length == 0 ? null : Find(type, int.Parse(text)) ?? throw new ArgumentException("Brak wiersza " + type.Name + " " + text);
            if (type.IsArray && type != typeof(string[]))
                return ToArray(type.GetElementType(), text.Split(',').Select(t => Value(t.Trim(), type.GetElementType())));
            return Values.Parse(text, type);
        }

        static Array ToArray(Type element, IEnumerable<object> items)
        {
            var list = items.ToList();
            var a = Array.CreateInstance(element, list.Count);
            for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
            return a;
        }

        /// <summary>A field, reference or "Features.X" of the row set from its text.</summary>
        public void Set(Row row, string name, string text)
        {
            if (name.StartsWith("Features."))
            {
                name = name.Substring(9);
                var def = FindFeature(row.GetType(), name) ?? throw new ArgumentException("Cecha " + name + " nie jest zdefiniowana dla " + row.GetType().Name);
                if (!def.History)
                    row.Features[name] = Value(text, def.Type);
                else
                {
                    var h = (HistoryFeature)row.Features.Get(name);
                    foreach (var item in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var kv = item.Split('=', 2);
                        h[Date.Parse(kv[0])] = Value(kv[1], def.Type);
                    }
                }
                return;
            }
            var prop = row.GetType().GetProperty(name) ?? throw new ArgumentException("Brak pola " + name + " w " + row.GetType().Name);
            prop.SetValue(row, Value(text, prop.PropertyType));
        }
    }
}
