// Stand-in for the ERP host: rows, tables, keys, sub-tables and views over in-memory data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Business
{
    public interface ISessionable { Session Session { get; } }

    public enum RowState { Detached, Added, Modified, Unchanged, Deleted }

    [Flags]
    public enum RowStatus { Normal = 0, Added = 1, Deleted = 2 }

    public abstract class Row : ISessionable
    {
        Features features;
        public int ID { get; internal set; }
        public Guid Guid { get; internal set; }
        public Session Session { get; internal set; }
        public RowState State { get; internal set; } = RowState.Detached;
        public RowStatus Status => State == RowState.Added ? RowStatus.Added : State == RowState.Deleted ? RowStatus.Deleted : RowStatus.Normal;
        public Features Features => features ??= new Features(this);

        /// <summary>Deletes the row through its session, which calls the registered services first.</summary>
        public virtual void Delete() => Session.DeleteRow(this);

        /// <summary>Business rules of the row's type when it is added or deleted.</summary>
        protected internal virtual void OnAdded() { }
        protected internal virtual void OnDeleting() { }
        protected internal virtual void OnDeleted() { }

        public override string ToString() => GetType().Name + " " + ID;
    }

    public abstract class Table : ISessionable, IEnumerable
    {
        public Session Session { get; internal set; }
        public abstract Type RowType { get; }
        internal IEnumerable<Row> Rows => Session.Login.Database.RowsOf(RowType);

        public Row this[int id] => Session.Loaded(Rows.Where(r => r.ID == id)).FirstOrDefault();
        public Row this[Guid guid] => Session.Loaded(Rows.Where(r => r.Guid == guid)).FirstOrDefault();
        public void AddRow(Row row) => Session.AddRow(row);
        public View CreateView() => new View(this, RowCondition.Empty);
        public Row GetNext() => Rows.FirstOrDefault();
        public IEnumerator GetEnumerator() => Session.Loaded(Rows.ToList()).GetEnumerator();
    }

    public class Table<T> : Table where T : Row
    {
        public override Type RowType => typeof(T);
        public new T this[int id] => (T)base[id];
    }

    /// <summary>A non-unique key: its values give the sub-table of the rows that have them.</summary>
    public class Key<T> where T : Row
    {
        readonly Table table;
        readonly string[] fields;
        public Key(Table table, params string[] fields) { this.table = table; this.fields = fields; }

        protected RowCondition For(object[] values)
        {
            RowCondition c = RowCondition.Empty;
            for (int i = 0; i < values.Length && i < fields.Length; i++)
                c &= new FieldCondition.Equal(fields[i], values[i]);
            return c;
        }
        public SubTable this[params object[] values] => new SubTable(table, For(values));
        public SubTable this[RowCondition condition] => new SubTable(table, condition);
    }

    /// <summary>A unique key: its value gives the row, or null.</summary>
    public class UniqueKey<T> : Key<T> where T : Row
    {
        public UniqueKey(Table table, string field) : base(table, field) { }
        public T this[string value] => (T)base[new object[] { value }].GetFirst();
    }

    public class SubTable : IEnumerable
    {
        readonly Table table;
        readonly RowCondition condition;
        public SubTable(Table table, RowCondition condition) { this.table = table; this.condition = condition; }

        public SubTable this[RowCondition c] => new SubTable(table, condition & c);
        public View CreateView() => new View(table, condition);
        public bool IsEmpty => GetFirst() == null;
        public int Count => CreateView().Count;
        public Row GetFirst() => CreateView().GetFirst();
        public Row GetNext() => GetFirst();
        public IEnumerator GetEnumerator() => CreateView().GetEnumerator();
    }

    /// <summary>A sub-table whose rows enumerate as T.</summary>
    public class SubTable<T> : SubTable, IEnumerable<T> where T : Row
    {
        public SubTable(Table table, RowCondition condition) : base(table, condition) { }
        public new T GetFirst() => (T)base.GetFirst();
        public new T GetNext() => GetFirst();
        public new IEnumerator<T> GetEnumerator() => CreateView().Rows.Cast<T>().GetEnumerator();
    }

    /// <summary>A view whose rows enumerate as T.</summary>
    public class View<T> : View, IEnumerable<T> where T : Row
    {
        public View(Table table, RowCondition condition) : base(table, condition) { }
        public new IEnumerator<T> GetEnumerator() => Rows.Cast<T>().GetEnumerator();
    }

    public class View : IEnumerable
    {
        readonly Table table;
        public View(Table table, RowCondition condition) { this.table = table; Condition = condition; }

        public RowCondition Condition { get; set; }
        public bool AllowNew { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowUpdate { get; set; }
        public NewRowAttribute[] NewRows { get; set; }
        public int LoadingRowsCount { get; set; }
        public Session Session => table.Session;

        public List<Row> Rows
        {
            get
            {
                var rows = table.Rows.Where(r => Condition.Match(r)).ToList();
                return Session.Loaded(LoadingRowsCount > 0 ? rows.Take(LoadingRowsCount).ToList() : rows).ToList();
            }
        }
        public Row GetFirst() => Rows.FirstOrDefault();
        public int Count => Rows.Count;
        public IEnumerator GetEnumerator() => Rows.GetEnumerator();
    }
}
