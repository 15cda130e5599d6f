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
        // This must follow the path rewrite above, because a relative file argument would
        // otherwise resolve against the output folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // The add-on's trace goes to the error stream, as the host's trace window.
        System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
        Host.Load(typeof(talsaDex.Tools).Assembly);
        login = Database.Open(args[0]);
        var command = new List<string>();
        // A "+" is appended so the last command also runs. Two "+" in a row give an empty command,
        // which fails on its first word.
        foreach (var a in args.Skip(1).Append("+"))
        {
            if (a != "+") { command.Add(a); continue; }
            // Commands run in order and each is saved on its own. The first failure stops the rest
            // with exit code 2, and commands that already ran stay saved.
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
        // This snapshot of all rows is taken before the command, so only rows the command added
        // are printed after saving.
        var before = login.Database.RowsOf(typeof(Row)).ToList();
        switch (c[0])
        {
            case "akcja":
                var type = Values.TypeByName(c[1]);
                // "-" gives an empty array of the row class instead of one row.
                cx.Set(c[2] == "-" ? Array.CreateInstance(type, 0) : Find(c[1], c[2]));
                var pars = Parametry(c.Skip(4), cx);
                var call = new ActionCall(cx, type, c[3]);
                // Row-class pairs already went into the Context in Parametry, so only the other
                // pairs are set on the action.
                foreach (var p in pars.Where(p => !IsRowClass(p[0])))
                    call.Set(p[0], p[1]);
                Print(call.Invoke(), "");
                break;
            case "pokaz":
                var row = Find(c[1], c[2]);
                cx.Set(row);
                // The row's form: its workers (action classes that show nothing of their own left out), made once.
                var form = new List<(Type, object)>();
                foreach (var w in Host.WorkersFor(row.GetType()).Where(w => Shown(w).Count > 0))
                {
                    // A worker that fails to build is kept as its exception, unwrapped once, and
                    // printed in place of its values.
                    try { form.Add((w, Host.CreateWorker(w, cx))); }
                    catch (Exception e) { form.Add((w, e.InnerException ?? e)); }
                }
                // Each value goes to the first worker with that writable property, else to the row; saved together.
                using (var t = session.Logout(true))
                {
                    foreach (var p in c.Skip(3).Select(p => p.Split('=', 2)))
                    {
                        // Workers that failed to build are skipped. A name that no worker can
                        // write goes to the row.
                        var w = form.Select(f => f.Item2).Where(o => !(o is Exception)).FirstOrDefault(w => Shown(w.GetType()).Any(wp => wp.Name == p[0] && wp.CanWrite));
                        if (w != null) Host.SetParameter(new[] { w }, p[0], p[1], cx);
                        else login.Database.Set(row, p[0], p[1]);
                    }
                    t.CommitUI();
                }
                Print(row, "");
                foreach (var (w, worker) in form)
                {
                    if (worker is Exception e) { Console.WriteLine("  [" + w.Name + "] (" + e.Message + ")"); continue; }
                    Console.WriteLine("  [" + w.Name + "]");
                    foreach (var p in Shown(w))
                        Console.WriteLine("    " + p.Name + " = " + Show(() => p.GetValue(worker)));
                }
                break;
            case "lista":
                var parType = typeof(talsaDex.Tools).Assembly.GetTypes().FirstOrDefault(t => t.Name == c[1]) ?? throw new ArgumentException("Brak klasy " + c[1]);
                // A view's parameters come from its InitContext; a row class also goes to the object when it has that property.
                var lpars = Parametry(c.Skip(3), cx);
                // This falls back to a new worker when no registered view's InitContext makes an
                // object of that type.
                var obj = Host.ViewParameter(cx, parType) ?? Host.CreateWorker(parType, cx);
                foreach (var p in lpars.Where(p => parType.GetProperty(p[0]) != null || !IsRowClass(p[0])))
                    Host.SetParameter(new[] { obj }, p[0], p[1], cx);
                foreach (var item in (IEnumerable)parType.GetMethod("GetList" + c[2]).Invoke(obj, null))
                    Console.WriteLine(item is Row lr ? Short(lr) : Values.Format(item));
                break;
            case "nowy":
                // "New" on the list: the view's default new row, its row-typed properties taken from the Context the attribute prepared.
                var nview = CreateView(c, cx);
                // The default new row is used, otherwise the first one; a view with no new rows
                // fails here.
                var newRow = nview.NewRows.FirstOrDefault(n => n.Default) ?? nview.NewRows.First();
                newRow.InitContext(cx);
                var added = (Row)Activator.CreateInstance(newRow.RowType);
                // Only publicly settable row properties whose exact type is in the Context are
                // filled; an instance of a subclass does not match.
                foreach (var p in newRow.RowType.GetProperties().Where(p => typeof(Row).IsAssignableFrom(p.PropertyType) && p.SetMethod?.IsPublic == true && cx.Items.Any(i => i.GetType() == p.PropertyType)))
                    p.SetValue(added, cx[p.PropertyType]);
                using (var t = session.Logout(true)) { session.AddRow(added); t.CommitUI(); }
                break;
            case "widok":
                var view = CreateView(c, cx);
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
        // This is not reached when the command throws, so a failed command's session is not saved.
        session.Save();
        foreach (var r in login.Database.RowsOf(typeof(Row)).Except(before)) Print(r, "dodano: ");
    }

    /// <summary>Name=value pairs in order; a row class also puts that row into the Context.</summary>
    static List<string[]> Parametry(IEnumerable<string> args, Context cx)
    {
        var pars = args.Select(p => p.Split('=', 2)).ToList();
        // Only names starting with a capital letter are tried as row classes. An empty name before
        // "=" fails here.
        foreach (var p in pars.Where(p => char.IsUpper(p[0][0]) && IsRowClass(p[0])))
            cx.Set(Find(p[0], p[1]));
        return pars;
    }

    /// <summary>The folder view of "widok"/"nowy" <ResourceName> [Param=value ...].</summary>
    static View CreateView(List<string> c, Context cx) =>
        Host.CreateView(cx, c[1], c.Skip(2).Select(p => p.Split('=', 2)).Select(p => new KeyValuePair<string, string>(p[0], p[1])));

    static List<PropertyInfo> Shown(Type worker) =>
        worker.GetProperties().Where(p => p.GetCustomAttribute<ContextAttribute>() == null && p.GetIndexParameters().Length == 0).ToList();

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
        // An element whose formatted text is only its type name is shown as its properties
        // instead, each one through Show.
        return "[" + string.Join(", ", e2.Cast<object>().Select(x => x is Row xr ? Short(xr) : x != null && Values.Format(x) == x.GetType().ToString()
            ? "{" + string.Join(", ", x.GetType().GetProperties().Select(p => p.Name + "=" + Show(() => p.GetValue(x)))) + "}" : Values.Format(x))) + "]";
    }

    static string Short(Row r)
    {
        string id = r.GetType().Name + " " + r.ID, s = r.ToString();
        // This avoids repeating the ID: an Operator 3 whose Name is "admin" gives "Operator 3
        // admin", not the ID twice.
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
        // A result with a Text property prints that text, and a byte array prints as UTF-8.
        Console.WriteLine(prefix + (text != null ? text.GetValue(o) : o is byte[] b ? System.Text.Encoding.UTF8.GetString(b) : Values.Format(o)));
    }
}
