using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Brarenix.Musketeer.Server.ACDAL
{
    /// <summary>
    /// Helper of the HLX table classes: a field of an HLX entity that is an array or a nested part with no table of its
    /// own (zone partitions, PGMs, enrolled devices, phone numbers, custom texts, central station receivers) is kept as
    /// XML text in the column named as the field: an element a public field or array item, numbers (enums too) and
    /// texts as their invariant text, a missing value as an element with the attribute null.
    /// </summary>
    internal static class HlxPack
    {
        /// <summary>A row of (ID, packed column) pairs, read as "SELECT ID, Column AS V".</summary>
        internal sealed class Row
        {
            public int ID;
            public string V;
        }

        internal static string Xml<T>(T value)
        {
            return value == null ? null : Write("v", value).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The value of the column, or the fallback when the column is empty.</summary>
        internal static T FromXml<T>(object column, T fallback)
        {
            var s = column as string;
            return string.IsNullOrEmpty(s) ? fallback : (T)Read(XElement.Parse(s), typeof(T));
        }

        private static bool IsScalar(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string);
        }

        private static XElement Write(string name, object v)
        {
            var e = new XElement(name);
            if (v == null)
            {
                e.SetAttributeValue("null", 1);
            }
            else if (IsScalar(v.GetType()))
            {
                e.Value = Convert.ToString(v is Enum ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : v, CultureInfo.InvariantCulture);
            }
            else if (v is Array)
            {
                foreach (object item in (Array)v) e.Add(Write("i", item));
            }
            else
            {
                foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) e.Add(Write(f.Name, f.GetValue(v)));
            }
            return e;
        }

        private static object Read(XElement e, Type t)
        {
            if (e.Attribute("null") != null) return null;
            if (t.IsEnum) return Enum.ToObject(t, long.Parse(e.Value, CultureInfo.InvariantCulture));
            if (IsScalar(t)) return Convert.ChangeType(e.Value, t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                XElement[] items = e.Elements().ToArray();
                Array a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Read(items[i], t.GetElementType()), i);
                return a;
            }
            object o = Activator.CreateInstance(t);
            foreach (XElement c in e.Elements())
            {
                FieldInfo f = t.GetField(c.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (f != null) f.SetValue(o, Read(c, f.FieldType));
            }
            return o;
        }
    }
}
