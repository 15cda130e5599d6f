// Stand-in for the ERP host: the context of actions and views, parameter objects, attributes and view definitions.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.App;

namespace Soneta.Business
{
    /// <summary>What an action or a view works on: the session, the rows and the parameter objects, one per type.</summary>
    public class Context : ISessionable
    {
        readonly Dictionary<Type, object> items = new Dictionary<Type, object>();
        public Context(Session session) { Session = session; }

        public Session Session { get; }
        public Login Login => Session.Login;

        public void Set(object value) { if (value != null) items[value.GetType()] = value; }
        public IEnumerable<object> Items => items.Values.ToList();

        public object this[Type type]
        {
            get
            {
                if (items.TryGetValue(type, out object v)) return v;
                return items.Values.FirstOrDefault(x => type.IsInstanceOfType(x));
            }
        }

        public bool Contains(Type type) => this[type] != null;

        public bool Get<T>(out T value)
        {
            value = (T)this[typeof(T)];
            return value != null;
        }

        /// <summary>Adds the object made by the factory unless one of its type is there already.</summary>
        public T TryAdd<T>(Func<T> factory)
        {
            if (!Contains(typeof(T))) Set(factory());
            return (T)this[typeof(T)];
        }
    }

    /// <summary>A parameter object of an action or a view, made with its (Context) constructor.</summary>
    public abstract class ContextBase : ISessionable
    {
        protected ContextBase(Context context) { Context = context; }
        public Context Context { get; }
        public Session Session => Context.Session;
        public event EventHandler Changed;
        protected void OnChanged() => OnChanged(EventArgs.Empty);
        protected virtual void OnChanged(EventArgs args) => Changed?.Invoke(this, args);
    }

    public class ContextEventArgs : EventArgs
    {
        public ContextEventArgs(Context context) { Context = context; }
        public Context Context { get; }
    }
    public delegate void ContextEventHandler(object sender, ContextEventArgs args);

    public class CreateViewEventArgs : ContextEventArgs
    {
        public CreateViewEventArgs(Context context) : base(context) { }
        public View View { get; set; }
    }
    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    /// <summary>A folder view: its parameters come from InitContext, its rows from CreateView.</summary>
    public class ViewInfo
    {
        public string ResourceName { get; set; }
        public event ContextEventHandler InitContext;
        public event CreateViewEventHandler CreateView;

        public void OnInitContext(Context context) => InitContext?.Invoke(this, new ContextEventArgs(context));

        public View OnCreateView(Context context)
        {
            var args = new CreateViewEventArgs(context);
            CreateView?.Invoke(this, args);
            return args.View;
        }
    }

    /// <summary>How a list offers a new row: it prepares the context for it.</summary>
    public class NewRowAttribute : Attribute
    {
        public NewRowAttribute(string name, Type rowType) { RowType = rowType; }
        public Type RowType { get; }
        public bool Default { get; set; }
        public virtual void InitContext(Context context) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute { }

    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption) { Caption = caption; }
        public string Caption { get; }
    }

    public class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority) { }
    }

    public class RequiredAttribute : Attribute { }

    public enum ActionIcon { Default, ACCEPT, Accept, Add, AppLink, Clock2, Coins, Configuration, Create, Find, Highlight, Money, Ok, Ok6, Open, REVERSE, Square, Undo, XLS }

    [Flags]
    public enum ActionMode { ReadOnlySession = 1, Menu = 2, Row = 4, Progress = 8, SingleObject = 16, SingleRecord = 32, SingleSession = 64 }

    [Flags]
    public enum ActionTarget { Menu = 1, Row = 2, ToolbarWithSelection = 4, ToolbarWithText = 8 }

    /// <summary>Marks a worker's method as an action with its caption.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string caption) { Caption = caption; }
        public ActionAttribute(string caption, ActionIcon icon) : this(caption) { Icon = icon; }
        public string Caption { get; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public ActionIcon Icon { get; set; }
        public ActionMode Mode { get; set; }
        public ActionTarget Target { get; set; }
    }

    /// <summary>Registers a worker, extender or action class for the row type it works on.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute : Attribute
    {
        public WorkerAttribute(Type workerType, Type dataType) { WorkerType = workerType; DataType = dataType; }
        public Type WorkerType { get; }
        public Type DataType { get; }
    }

    /// <summary>Registers the implementation of a host service interface.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type serviceType, Type implementation) { ServiceType = serviceType; Implementation = implementation; }
        public Type ServiceType { get; }
        public Type Implementation { get; }
    }

    /// <summary>Registers a folder view by its ViewInfo.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class FolderViewAttribute : Attribute
    {
        public FolderViewAttribute(Type viewInfoType) { ViewInfoType = viewInfoType; }
        public Type ViewInfoType { get; }
    }
}
