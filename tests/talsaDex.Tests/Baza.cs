using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;

namespace talsaDex.Tests
{
    /// <summary>The host's path for a test: the add-on loaded, example/dane.xml opened, actions run by caption.</summary>
    public class Baza
    {
        public readonly Login Login;
        public readonly Session Session;

        public Baza()
        {
            Host.Load(typeof(Tools).Assembly);
            Login = Database.Open("dane.xml");
            Session = Login.CreateSession(false, false);
        }

        public T Row<T>(int id) where T : Row => (T)Login.Database.Find(typeof(T), id);

        public IEnumerable<T> Rows<T>() where T : Row => Login.Database.RowsOf(typeof(T)).Cast<T>();

        /// <summary>The worker of that class registered for the row's type, made with the row (and an extra object) in the Context.</summary>
        public object Worker(Row row, string name, object extra = null)
        {
            var cx = new Context(Session);
            cx.Set(row);
            cx.Set(extra);
            return Host.CreateWorker(Host.WorkersFor(row.GetType()).Single(t => t.Name == name), cx);
        }

        /// <summary>A property of a worker, by name.</summary>
        public static object P(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>The action with that caption on the row (or, for a type, on its list), parameters set in order.</summary>
        public ActionCall Akcja(object row, string caption, params (string, string)[] pars) => Akcja(row, caption, new Row[0], pars);

        /// <summary>The same with more rows in the Context (e.g. the document an e-mail is written from).</summary>
        public ActionCall Akcja(object row, string caption, Row[] kontekst, params (string, string)[] pars)
        {
            var cx = new Context(Session);
            var type = row as Type ?? row.GetType();
            cx.Set(row is Type ? Array.CreateInstance(type, 0) : row);
            foreach (var r in kontekst) cx.Set(r);
            var call = new ActionCall(cx, type, caption);
            foreach (var (name, value) in pars) call.Set(name, value);
            return call;
        }

        public object Uruchom(object row, string caption, params (string, string)[] pars) => Akcja(row, caption, pars).Invoke();
    }
}
