// Stand-in for the ERP host: loads an add-on (its registrations and schema) and runs its parts the way the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Soneta.Business.App
{
    public static class Host
    {
        static readonly List<WorkerAttribute> workers = new List<WorkerAttribute>();
        static readonly List<ServiceAttribute> services = new List<ServiceAttribute>();
        static readonly List<Type> views = new List<Type>();
        static readonly HashSet<Assembly> loaded = new HashSet<Assembly>();

        static Host() => Load(typeof(Host).Assembly);

        /// <summary>Loads an add-on: its assembly attributes and the Cechy.xml beside it.</summary>
        public static void Load(Assembly addOn)
        {
            lock (loaded)
            {
                if (!loaded.Add(addOn)) return;
                workers.AddRange(addOn.GetCustomAttributes<WorkerAttribute>());
                services.AddRange(addOn.GetCustomAttributes<ServiceAttribute>());
                views.AddRange(addOn.GetCustomAttributes<FolderViewAttribute>().Select(v => v.ViewInfoType));
                var schema = Path.Combine(Path.GetDirectoryName(addOn.Location), "Cechy.xml");
                if (addOn != typeof(Host).Assembly && File.Exists(schema)) Database.LoadSchema(schema);
            }
        }

        /// <summary>A new instance of every implementation registered for the service type.</summary>
        public static IEnumerable<T> Services<T>() => services.Where(s => s.ServiceType == typeof(T)).Select(s => (T)Activator.CreateInstance(s.Implementation, true)).ToList();

        public static object Service(Type type)
        {
            var s = services.LastOrDefault(x => x.ServiceType == type);
            return s == null ? null : Activator.CreateInstance(s.Implementation, true);
        }

        public static IEnumerable<Type> WorkersFor(Type rowType) =>
            workers.Where(w => w.DataType.IsAssignableFrom(rowType)).Select(w => w.WorkerType).Distinct().ToList();

        /// <summary>What a [Context] property or an IsVisible parameter of this type gets from the Context.</summary>
        public static object FromContext(Context cx, Type type)
        {
            if (type == typeof(Context)) return cx;
            var v = cx[type];
            if (v != null) return v;
            if (typeof(ContextBase).IsAssignableFrom(type))
            {
                v = Activator.CreateInstance(type, cx);
                cx.Set(v);
                return v;
            }
            if (type.IsArray)
            {
                var one = cx[type.GetElementType()];
                var a = Array.CreateInstance(type.GetElementType(), one == null ? 0 : 1);
                if (one != null) a.SetValue(one, 0);
                return a;
            }
            return null;
        }

        /// <summary>A worker (made with its (Context) constructor if it has one) with its [Context] properties filled.</summary>
        public static object CreateWorker(Type type, Context cx, bool parameters = true)
        {
            var worker = type.GetConstructor(new[] { typeof(Context) }) != null ? Activator.CreateInstance(type, cx) : Activator.CreateInstance(type, true);
            FillContext(worker, cx, parameters);
            return worker;
        }

        /// <summary>Fills the worker's [Context] properties: the rows and Context, and with parameters its parameter objects.</summary>
        public static void FillContext(object worker, Context cx, bool parameters)
        {
            foreach (var p in worker.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (p.GetCustomAttribute<ContextAttribute>() != null && p.CanWrite && (parameters || !typeof(ContextBase).IsAssignableFrom(p.PropertyType)))
                {
                    var v = FromContext(cx, p.PropertyType);
                    if (v != null) p.SetValue(worker, v);
                }
        }

        public static void SetParameter(IEnumerable<object> targets, string name, string text, Context cx)
        {
            foreach (var t in targets)
            {
                var p = t.GetType().GetProperty(name);
                if (p == null || !p.CanWrite) continue;
                p.SetValue(t, cx.Login.Database.Value(text, p.PropertyType));
                return;
            }
            throw new ArgumentException("Brak parametru " + name);
        }

        /// <summary>A view's parameter object of that type, as the first registered view whose InitContext makes one gives it.</summary>
        public static object ViewParameter(Context cx, Type type)
        {
            foreach (var t in views)
            {
                var vcx = new Context(cx.Session);
                foreach (var item in cx.Items) vcx.Set(item);
                ((ViewInfo)Activator.CreateInstance(t, true)).OnInitContext(vcx);
                if (vcx[type] != null) return vcx[type];
            }
            return null;
        }

        /// <summary>The folder view registered under the resource name, its parameters set between InitContext and CreateView.</summary>
        public static View CreateView(Context cx, string resourceName, IEnumerable<KeyValuePair<string, string>> parameters = null)
        {
            var vi = views.Select(t => (ViewInfo)Activator.CreateInstance(t, true)).FirstOrDefault(v => v.ResourceName == resourceName)
                ?? throw new ArgumentException("Brak widoku " + resourceName);
            vi.OnInitContext(cx);
            foreach (var kv in parameters ?? Enumerable.Empty<KeyValuePair<string, string>>())
                SetParameter(cx.Items.OfType<ContextBase>(), kv.Key, kv.Value, cx);
            return vi.OnCreateView(cx);
        }
    }
}

namespace Soneta.Business.App
{
    /// <summary>
    /// An action found by its caption among the workers registered for the row type (or a form's
    /// command button: a public method without [Action], by its name), with its worker made and its
    /// [Context] properties filled from the Context; its parameter objects only when it is available.
    /// </summary>
    public class ActionCall
    {
        readonly Context context;
        readonly bool available;
        public object Worker { get; }
        public MethodInfo Method { get; }

        public ActionCall(Context context, Type rowType, string caption)
        {
            this.context = context;
            var methods = Host.WorkersFor(rowType).SelectMany(t => t.GetMethods()).ToList();
            Method = methods.FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Caption == caption)
                ?? methods.FirstOrDefault(m => m.Name == caption && m.GetCustomAttribute<ActionAttribute>() == null && !m.IsSpecialName && !m.IsStatic && m.GetParameters().Length == 0)
                ?? throw new InvalidOperationException("Brak akcji \"" + caption + "\" dla " + rowType.Name);
            Worker = Host.CreateWorker(Method.ReflectedType, context, false);
            // The host makes no parameters for an action it does not show.
            available = Check("IsVisible") && Check("IsEnabled");
            if (available) Host.FillContext(Worker, context, true);
        }

        string Caption => Method.GetCustomAttribute<ActionAttribute>()?.Caption ?? Method.Name;

        /// <summary>The parameter objects (ContextBase) the worker was given.</summary>
        public IEnumerable<object> Parameters => Worker.GetType().GetProperties()
            .Where(p => p.GetCustomAttribute<ContextAttribute>() != null && typeof(ContextBase).IsAssignableFrom(p.PropertyType))
            .Select(p => p.GetValue(Worker)).Where(v => v != null).ToList();

        /// <summary>Sets a parameter the way the user types it, on the first parameter object that has it.</summary>
        public void Set(string name, string text)
        {
            if (available) Host.SetParameter(Parameters.Append(Worker), name, text, context);
        }

        public bool Check(string prefix)
        {
            var m = Worker.GetType().GetMethod(prefix + Method.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            return m == null || (bool)m.Invoke(m.IsStatic ? null : Worker, m.GetParameters().Select(p => Host.FromContext(context, p.ParameterType)).ToArray());
        }

        /// <summary>
        /// Runs the action unless it is unavailable or a [Required] parameter is empty; a form's
        /// command button runs in a committed transaction; a report is rendered and handed to its output.
        /// </summary>
        public object Invoke()
        {
            if (!available)
                throw new InvalidOperationException("Akcja \"" + Caption + "\" jest niedostępna");
            foreach (var par in Parameters)
                foreach (var p in par.GetType().GetProperties().Where(p => p.GetCustomAttribute<RequiredAttribute>() != null))
                {
                    var v = p.GetValue(par);
                    if (v == null || v.Equals(Values.Empty(p.PropertyType)) || v is Array a && a.Length == 0)
                        throw new InvalidOperationException("Pole \"" + (p.GetCustomAttribute<CaptionAttribute>()?.Caption ?? p.Name) + "\" jest wymagane");
                }
            object result;
            if (Method.GetCustomAttribute<ActionAttribute>() != null) result = Method.Invoke(Worker, null);
            else
                using (var t = context.Session.Logout(true))
                {
                    result = Method.Invoke(Worker, null);
                    t.CommitUI();
                }
            var render = result?.GetType().GetMethod("Render", Type.EmptyTypes);
            return render != null ? render.Invoke(result, null) : result;
        }
    }
}
