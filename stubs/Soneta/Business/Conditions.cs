// Stand-in for the ERP host: row conditions evaluated on property paths of in-memory rows.
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace Soneta.Business
{
    public abstract class RowCondition
    {
        public static readonly RowCondition Empty = new EmptyCondition();
        public abstract bool Match(Row row);

        public static RowCondition operator &(RowCondition a, RowCondition b)
        {
            if (a == null || a is EmptyCondition) return b ?? Empty;
            if (b == null || b is EmptyCondition) return a;
            return new And(a, b);
        }

        class EmptyCondition : RowCondition { public override bool Match(Row row) => true; }

        class And : RowCondition
        {
            readonly RowCondition a, b;
            public And(RowCondition a, RowCondition b) { this.a = a; this.b = b; }
            public override bool Match(Row row) => a.Match(row) && b.Match(row);
        }

        public class Or : RowCondition
        {
            readonly RowCondition[] items;
            public Or(params RowCondition[] items) { this.items = items; }
            public override bool Match(Row row) => items.Any(c => c.Match(row));
        }

        /// <summary>Reads a path such as "Definicja.Symbol" or "Features.DokProjekt.ID" from an object.</summary>
        public static object GetPath(object obj, string path)
        {
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length && obj != null; i++)
            {
                if (obj is Row row && parts[i] == "Features" && i + 1 < parts.Length)
                    obj = row.Features.Get(parts[++i]);
                else
                {
                    var prop = obj.GetType().GetProperty(parts[i]);
                    if (prop == null) throw new ArgumentException("Brak pola " + parts[i] + " w " + obj.GetType().Name);
                    obj = prop.GetValue(obj);
                }
            }
            return obj;
        }
    }

    public abstract class FieldCondition : RowCondition
    {
        protected readonly string path;
        protected FieldCondition(string path) { this.path = path; }
        protected abstract bool Test(object value);
        public override bool Match(Row row) => Test(GetPath(row, path));

        public class Equal : FieldCondition
        {
            readonly object value;
            public Equal(string path, object value) : base(path) { this.value = value; }
            protected override bool Test(object v) => Values.AreEqual(v, value);
        }

        public class In : FieldCondition
        {
            readonly object[] values;
            public In(string path, IEnumerable values) : base(path) { this.values = values.Cast<object>().ToArray(); }
            protected override bool Test(object v) => values.Any(x => Values.AreEqual(v, x));
        }

        /// <summary>SQL-like pattern: % stands for any text, compared without case.</summary>
        public class Like : FieldCondition
        {
            readonly Regex regex;
            public Like(string path, string pattern) : base(path)
            {
                regex = new Regex("^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            protected override bool Test(object v) => v != null && regex.IsMatch(v.ToString());
        }

        /// <summary>The value (a date) lies in the range (a FromTo or a YearMonth).</summary>
        public class Contain : FieldCondition
        {
            readonly object range;
            public Contain(string path, object range) : base(path) { this.range = range; }
            protected override bool Test(object v) => v != null && Values.InRange(v, range);
        }
    }
}
