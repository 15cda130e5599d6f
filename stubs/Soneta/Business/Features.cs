// Stand-in for the ERP host: additional fields (features) of rows, typed by the add-on's schema.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Types;

namespace Soneta.Business
{
    public class Features
    {
        readonly Row row;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal Features(Row row) { this.row = row; }

        Db.FeatureDefinition Definition(string name)
        {
            var def = App.Database.FindFeature(row.GetType(), name);
            if (def == null) throw new ArgumentException("Cecha '" + name + "' nie jest zdefiniowana dla tabeli " + row.GetType().Name);
            return def;
        }

        /// <summary>The value; for a history feature its <see cref="HistoryFeature"/>.</summary>
        public object Get(string name)
        {
            var def = Definition(name);
            if (!values.TryGetValue(name, out object v))
            {
                if (!def.History) return Values.Empty(def.Type);
                values[name] = v = new HistoryFeature(def.Type);
            }
            return v;
        }

        public dynamic this[string name]
        {
            get => Get(name);
            set
            {
                var def = Definition(name);
                if (def.History) throw new InvalidOperationException("Cecha historyczna " + name + " ustawiana jest na datę");
                values[name] = Values.To(value, def.Type);
                if (row.State == RowState.Unchanged) row.State = RowState.Modified;
            }
        }

        /// <summary>The value of a history feature in force on the date.</summary>
        public dynamic this[string name, Date date] => ((HistoryFeature)Get(name))[date];

        public IEnumerable<string> Names => values.Keys;
    }

    public class HistoryFeature
    {
        readonly Type type;
        readonly SortedDictionary<Date, object> items = new SortedDictionary<Date, object>();
        internal HistoryFeature(Type type) { this.type = type; }

        public object this[Date date]
        {
            get
            {
                object v = Values.Empty(type);
                foreach (var kv in items)
                    if (kv.Key <= date) v = kv.Value;
                return v;
            }
            set => items[date] = Values.To(value, type);
        }

        public Date[] Dates => items.Keys.ToArray();

        public override string ToString() => string.Join(";", items.Select(kv => kv.Key + "=" + Values.Format(kv.Value)));
    }
}

namespace Soneta.Business.Db
{
    /// <summary>One additional field of the schema (src/Cechy.xml).</summary>
    public class FeatureDefinition : Row
    {
        public string TableName { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public bool History { get; set; }
        public Type Type => Values.TypeByName(TypeName);
    }
}
