// Stand-in for the ERP host: sessions, transactions and modules over one in-memory database.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.App;

namespace Soneta.Business
{
    public delegate void Method();

    public interface ITransaction : IDisposable
    {
        void CommitUI();
    }

    public interface ISessionListener
    {
        void BusinessCommit(Session session);
        void Created(Session session);
        void OnAdded(Row row);
        void OnDeleted(Row row);
        void OnDeleting(Row row);
        void OnLoaded(Row row);
        void Saved(Session session);
        void Saving(Session session);
        void ServerSaved(Session session);
        void ServerSaving(Session session);
    }

    /// <summary>
    /// A unit of work of one login. Sessions of a login share the same rows; a transaction has no
    /// rollback: what it changed stays even when it is not committed.
    /// </summary>
    public class Session : ISessionable, IDisposable
    {
        readonly Dictionary<Type, Module> modules = new Dictionary<Type, Module>();
        readonly HashSet<Row> loaded = new HashSet<Row>();

        internal Session(Login login)
        {
            Login = login;
            Notify(l => l.Created(this));
        }

        public Login Login { get; }
        Session ISessionable.Session => this;
        public event EventHandler Changed;

        internal void Notify(Action<ISessionListener> call)
        {
            foreach (var l in Host.Services<ISessionListener>()) call(l);
        }

        public T GetModule<T>() where T : Module, new()
        {
            if (!modules.TryGetValue(typeof(T), out Module m))
                modules[typeof(T)] = m = new T { Session = this };
            return (T)m;
        }

        /// <summary>Rows handed out by this session for the first time are announced as loaded.</summary>
        internal IEnumerable<Row> Loaded(IEnumerable<Row> rows)
        {
            foreach (var r in rows)
                if (r != null && loaded.Add(r)) Notify(l => l.OnLoaded(r));
            return rows;
        }

        public void AddRow(Row row)
        {
            Login.Database.Add(row);
            row.Session = this;
            row.State = RowState.Added;
            loaded.Add(row);
            row.OnAdded();
            Notify(l => l.OnAdded(row));
        }

        internal void DeleteRow(Row row)
        {
            Notify(l => l.OnDeleting(row));
            row.OnDeleting();
            Login.Database.Remove(row);
            row.State = RowState.Deleted;
            row.OnDeleted();
            Notify(l => l.OnDeleted(row));
        }

        public ITransaction Logout(bool editMode) => new Transaction(this);

        public void Save()
        {
            Notify(l => l.Saving(this));
            Notify(l => l.ServerSaving(this));
            // Nothing is written to any store here: saving only marks this session's changed rows
            // Unchanged, while the real Soneta Session.Save writes the changes to the database.
            foreach (var r in Login.Database.AllRows.Where(r => r.Session == this && r.State != RowState.Unchanged)) r.State = RowState.Unchanged;
            Notify(l => l.ServerSaved(this));
            Notify(l => l.Saved(this));
        }

        public object GetService(Type type) => Host.Service(type);
        /// <summary>
        /// The method runs with the caller's own rights, whereas the real Soneta session runs it
        /// with raised access rights.
        /// </summary>
        public void ExecuteSpecialAccessSection(Method method) => method();
        public void InvokeChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>Rows this session added and did not save are dropped.</summary>
        public void Dispose()
        {
            // Modified or deleted rows are not restored here, unlike the real Soneta session,
            // where disposing a session without Save discards all its changes.
            foreach (var r in Login.Database.AllRows.Where(r => r.Session == this && r.State == RowState.Added)) Login.Database.Remove(r);
        }

        class Transaction : ITransaction
        {
            readonly Session session;
            public Transaction(Session session) { this.session = session; }
            public void CommitUI() => session.Notify(l => l.BusinessCommit(session));
            public void Dispose() { }
        }
    }

    /// <summary>The tables of one module, per session (XxxModule.GetInstance).</summary>
    public abstract class Module : ISessionable
    {
        readonly Dictionary<string, object> tables = new Dictionary<string, object>();
        public Session Session { get; internal set; }

        protected T Tbl<T>(string name) where T : Table, new()
        {
            if (!tables.TryGetValue(name, out object t))
                tables[name] = t = new T { Session = Session };
            return (T)t;
        }
    }
}
