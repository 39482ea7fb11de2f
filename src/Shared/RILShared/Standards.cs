using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>
    /// Writes an object for the log on one line: <c>Type { field=value, property=value }</c> with its public instance fields
    /// and properties; collections as <c>[a, b]</c> (at most 32 items), byte arrays in hex.
    /// </summary>
    public static class Standards
    {
        private const int MAX_ITEMS = 32;

        /// <summary>The object's members, and the members of the objects it holds (one level down).</summary>
        public static string ToString(object obj)
        {
            return ToString(obj, 1);
        }

        /// <summary>
        /// The object's members; <paramref name="depth"/> is how many levels of held objects are expanded too
        /// (0: the object's own members only, held objects by their ToString(), held collections by their items' ToString()).
        /// </summary>
        public static string ToString(object obj, int depth)
        {
            var sb = new StringBuilder();
            Append(sb, obj, Math.Max(depth, 0));
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, object obj, int depth)
        {
            Type t = obj?.GetType();
            var arr = obj as byte[];
            if (arr != null)
            {
                sb.Append(BitConverter.ToString(arr, 0, Math.Min(arr.Length, MAX_ITEMS)).Replace('-', ' ')).Append(arr.Length > MAX_ITEMS ? " ...(" + arr.Length + ")" : "");
            }
            else if (obj == null || obj is string || t.IsPrimitive || t.IsEnum || obj is decimal || obj is DateTime || obj is TimeSpan || obj is Guid)
            {
                sb.Append(obj ?? "null");
            }
            else if (obj is IEnumerable && depth >= -1)
            {
                sb.Append('[');
                try
                {
                    int i = 0;
                    foreach (object item in (IEnumerable)obj)
                    {
                        sb.Append(i > 0 ? ", " : "");
                        if (i++ == MAX_ITEMS)
                        {
                            sb.Append("...");
                            break;
                        }
                        Append(sb, item, depth - 1);
                    }
                }
                catch (Exception ex) { sb.Append("<" + ex.Message + ">"); }
                sb.Append(']');
            }
            else if (depth < 0)
            {
                sb.Append(obj);
            }
            else
            {
                sb.Append(t.Name).Append(" {");
                foreach (MemberInfo mi in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().Concat(t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetGetMethod() != null && p.GetIndexParameters().Length == 0)))
                {
                    sb.Append(' ').Append(mi.Name).Append('=');
                    try { Append(sb, mi is FieldInfo ? ((FieldInfo)mi).GetValue(obj) : ((PropertyInfo)mi).GetValue(obj, null), depth - 1); }
                    catch (Exception ex) { sb.Append("<" + (ex.InnerException ?? ex).Message + ">"); }
                    sb.Append(',');
                }
                sb.Length -= sb[sb.Length - 1] == ',' ? 1 : 0;
                sb.Append(" }");
            }
        }
    }
}
