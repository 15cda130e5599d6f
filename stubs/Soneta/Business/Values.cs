// Stand-in for the ERP host: conversions of field and feature values (parsing, empty values, comparison).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Soneta.Types;

namespace Soneta.Business
{
    public static class Values
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static Type TypeByName(string name)
        {
            switch (name)
            {
                case "string": return typeof(string);
                case "int": return typeof(int);
                case "decimal": return typeof(decimal);
                case "double": return typeof(double);
                case "bool": return typeof(bool);
                case "string[]": return typeof(string[]);
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Soneta")
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && t.IsPublic)
                ?? throw new ArgumentException("Nieznany typ " + name);
        }

        public static object Empty(Type type)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(Date)) return Date.Empty;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>Converts a value to the type: numbers between themselves, through the types' own conversions, text by parsing.</summary>
        public static object To(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var from = value.GetType();
            if (type.IsAssignableFrom(from)) return value;
            if (value is string s) return Parse(s, type);
            var op = Operator(from, type);
            if (op != null) return op.Invoke(null, new[] { value });
            if (type == typeof(string[]) && value is IEnumerable e) return e.Cast<object>().Select(x => x?.ToString()).ToArray();
            if (type == typeof(string)) return Format(value);
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type.IsEnum))
                return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, inv);
            // e.g. Currency to Percent: through decimal
            var toDec = Operator(from, typeof(decimal));
            if (toDec != null) return To(toDec.Invoke(null, new[] { value }), type);
            throw new InvalidCastException("Nie można zamienić " + from.Name + " na " + type.Name);
        }

        static MethodInfo Operator(Type from, Type to) =>
            from.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(to.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == from);

        /// <summary>Reads a value as a person writes it: 2026-11-03, 7:30, 50%, 1234.50, true, 1,2,3.</summary>
        public static object Parse(string s, Type type)
        {
            if (type == typeof(string)) return s;
            if (type == typeof(string[])) return s.Length == 0 ? new string[0] : s.Split(',');
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(s, type, inv);
            if (type == typeof(Guid)) return Guid.Parse(s);
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            throw new ArgumentException("Nie można odczytać " + type.Name + " z '" + s + "'");
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case IFormattable f: return f.ToString(null, inv);
                case string[] a: return string.Join(",", a);
                case Row r: return r.ToString();
                default: return value.ToString();
            }
        }

        public static bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a.Equals(b)) return true;
            if (a is Row || b is Row) return false;
            try { return To(b, a.GetType()).Equals(a); }
            catch { return false; }
        }

        /// <summary>A date in a FromTo or a YearMonth.</summary>
        public static bool InRange(object value, object range)
        {
            var d = (Date)To(value, typeof(Date));
            if (range is YearMonth ym) return d.Year == ym.Year && d.Month == ym.Month;
            var ft = (FromTo)range;
            return ft.From <= d && d <= ft.To;
        }
    }
}
