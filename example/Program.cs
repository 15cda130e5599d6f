// The host's part: opens a database file, loads the add-on and runs its commands (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Handel;

static class Program
{
    static Login login;

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("dotnet run --project example -- example/dane.xml <polecenie> [+ <polecenie> ...]");
            return 1;
        }
        // Paths are taken from where the host was started; EPPlus reads appsettings.json from the working directory.
        args = args.Select(a => File.Exists(a) ? Path.GetFullPath(a) : a.Contains('=') && File.Exists(a.Split('=', 2)[1]) ? a.Split('=', 2)[0] + "=" + Path.GetFullPath(a.Split('=', 2)[1]) : a).ToArray();
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // The add-on's trace goes to the error stream, as the host's trace window.
        System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
        Host.Load(typeof(talsaDex.Tools).Assembly);
        login = Database.Open(args[0]);
        var command = new List<string>();
        foreach (var a in args.Skip(1).Append("+"))
        {
            if (a != "+") { command.Add(a); continue; }
            try { Run(command); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine("Błąd: " + e.Message);
                return 2;
            }
            command.Clear();
        }
        return 0;
    }

    static Row Find(string rowClass, string id) =>
        login.Database.Find(Values.TypeByName(rowClass), int.Parse(id)) ?? throw new ArgumentException("Brak " + rowClass + " " + id);

    static void Run(List<string> c)
    {
        var session = login.CreateSession(false, false);
        var cx = new Context(session);
        var before = login.Database.RowsOf(typeof(Row)).ToList();
        switch (c[0])
        {
            case "akcja":
                var type = Values.TypeByName(c[1]);
                cx.Set(c[2] == "-" ? Array.CreateInstance(type, 0) : Find(c[1], c[2]));
                var pars = c.Skip(4).Select(p => p.Split('=', 2)).ToList();
                foreach (var p in pars.Where(p => char.IsUpper(p[0][0]) && IsRowClass(p[0])))
                    cx.Set(Find(p[0], p[1]));
                var call = new ActionCall(cx, type, c[3]);
                foreach (var p in pars.Where(p => !IsRowClass(p[0])))
                    call.Set(p[0], p[1]);
                Print(call.Invoke(), "");
                break;
            case "pokaz":
                var row = Find(c[1], c[2]);
                Print(row, "");
                cx.Set(row);
                foreach (var w in Host.WorkersFor(row.GetType()))
                {
                    // Action classes that show nothing of their own are left out.
                    var shown = w.GetProperties().Where(p => p.GetCustomAttribute<ContextAttribute>() == null && p.GetIndexParameters().Length == 0).ToList();
                    if (shown.Count == 0) continue;
                    object worker;
                    try { worker = Host.CreateWorker(w, cx); }
                    catch (Exception e) { Console.WriteLine("  [" + w.Name + "] (" + (e.InnerException ?? e).Message + ")"); continue; }
                    Console.WriteLine("  [" + w.Name + "]");
                    foreach (var p in shown)
                        Console.WriteLine("    " + p.Name + " = " + Show(() => p.GetValue(worker)));
                }
                break;
            case "widok":
                var view = Host.CreateView(cx, c[1], c.Skip(2).Select(p => p.Split('=', 2)).Select(p => new KeyValuePair<string, string>(p[0], p[1])));
                foreach (Row r in (IEnumerable)view ?? new Row[0]) Console.WriteLine(Short(r));
                break;
            case "zatwierdz":
                ((DokumentHandlowy)Find("DokumentHandlowy", c[1])).Zatwierdz();
                break;
            case "usun":
                using (var t = session.Logout(true)) { Find(c[1], c[2]).Delete(); t.CommitUI(); }
                break;
            default:
                throw new ArgumentException("Nieznane polecenie " + c[0]);
        }
        session.Save();
        foreach (var r in login.Database.RowsOf(typeof(Row)).Except(before)) Print(r, "dodano: ");
    }

    static bool IsRowClass(string name)
    {
        try { return typeof(Row).IsAssignableFrom(Values.TypeByName(name)); }
        catch (ArgumentException) { return false; }
    }

    static string Show(Func<object> get)
    {
        object v;
        try { v = get(); }
        catch (Exception e) { return "(" + (e.InnerException ?? e).Message + ")"; }
        if (v is Row r) return Short(r);
        if (v is string || v == null || !(v is IEnumerable e2)) return Values.Format(v);
        return "[" + string.Join(", ", e2.Cast<object>().Select(x => x is Row xr ? Short(xr) : x != null && Values.Format(x) == x.GetType().ToString()
            ? "{" + string.Join(", ", x.GetType().GetProperties().Select(p => p.Name + "=" + Show(() => p.GetValue(x)))) + "}" : Values.Format(x))) + "]";
    }

    static string Short(Row r)
    {
        string id = r.GetType().Name + " " + r.ID, s = r.ToString();
        return s == id ? id : id + " " + s;
    }

    /// <summary>A row with its fields, features and child rows; a message by its text; anything else as it prints.</summary>
    static void Print(object o, string prefix)
    {
        if (o is Row row)
        {
            Console.WriteLine(prefix + row.GetType().Name + " " + row.ID);
            foreach (var p in row.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Row) && p.Name != "Module"))
                Console.WriteLine("  " + p.Name + " = " + Show(() => p.GetValue(row)));
            foreach (var f in row.Features.Names)
                Console.WriteLine("  Features." + f + " = " + Show(() => row.Features.Get(f)));
            return;
        }
        var text = o?.GetType().GetProperty("Text");
        Console.WriteLine(prefix + (text != null ? text.GetValue(o) : o is byte[] b ? System.Text.Encoding.UTF8.GetString(b) : Values.Format(o)));
    }
}
