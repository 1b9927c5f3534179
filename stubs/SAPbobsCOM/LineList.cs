// Stand-in for SAP Business One's DI API (SAPbobsCOM): the in-memory line list behind every line
// collection (document lines, expenses, packages, serial and batch numbers, bin allocations,
// addresses, contacts ...) and behind the header values of a business object. As in the DI API a
// collection starts with one empty current line, Add() appends a new line and makes it current,
// SetCurrentLine(n) selects line n (0-based) and the collection's properties read and write the
// current line. A line holds its values by property name; child objects (a line's user fields,
// serial numbers ...) sit beside them. Add and Update skip lines on which no value was set, as the
// DI API drops the trailing empty line.
using System;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    internal class LineList
    {
        private readonly List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();
        private int current;

        public LineList()
        {
            lines.Add(NewLine());
        }

        public int Count
        {
            get { return lines.Count; }
        }

        // Every line, in order, the empty ones included.
        internal List<Dictionary<string, object>> Rows
        {
            get { return lines; }
        }

        public void Add()
        {
            lines.Add(NewLine());
            current = lines.Count - 1;
        }

        public void SetCurrentLine(int index)
        {
            if (index < 0 || index >= lines.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Line " + index + " does not exist (the collection has " + lines.Count + " lines).");
            }
            current = index;
        }

        // Removes the current line; the collection always keeps one line.
        public void Delete()
        {
            lines.RemoveAt(current);
            if (lines.Count == 0)
            {
                lines.Add(NewLine());
            }
            if (current >= lines.Count)
            {
                current = lines.Count - 1;
            }
        }

        // Replaces every line with the given ones (one empty line when there are none) and makes
        // the first current.
        internal void Load(List<Dictionary<string, object>> rows)
        {
            lines.Clear();
            lines.AddRange(rows);
            if (lines.Count == 0)
            {
                lines.Add(NewLine());
            }
            current = 0;
        }

        // The current line's value; an unset string reads as "", any other unset value as its default.
        public T Get<T>(string name)
        {
            object value;
            if (lines[current].TryGetValue(name, out value))
            {
                return (T)value;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)string.Empty;
            }
            return default(T);
        }

        public void Set(string name, object value)
        {
            lines[current][name] = value;
        }

        // A child object of the current line (its serial numbers, user fields ...), made on first use.
        public T Child<T>(string name, Func<T> create)
        {
            object value;
            if (!lines[current].TryGetValue(name, out value))
            {
                value = create();
                lines[current][name] = value;
            }
            return (T)value;
        }

        // A plain value (text, number, date or enum), as opposed to a child object.
        internal static bool IsValue(object value)
        {
            return value is string || value is DateTime || value is Enum || (value != null && value.GetType().IsPrimitive);
        }

        // True when no value was set on the line (child objects alone do not count).
        internal static bool IsEmpty(Dictionary<string, object> line)
        {
            foreach (object value in line.Values)
            {
                if (IsValue(value))
                {
                    return false;
                }
            }
            return true;
        }

        private static Dictionary<string, object> NewLine()
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
