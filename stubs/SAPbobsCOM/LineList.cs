// Stand-in for SAP Business One's DI API (SAPbobsCOM): the in-memory line list behind every line
// collection (document lines, expenses, packages, serial and batch numbers, bin allocations,
// addresses, contacts ...). As in the DI API a collection starts with one empty current line, Add()
// appends a new line and makes it current, SetCurrentLine(n) selects line n (0-based) and the
// collection's properties read and write the current line.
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
            lines.Add(new Dictionary<string, object>());
        }

        public int Count
        {
            get { return lines.Count; }
        }

        public void Add()
        {
            lines.Add(new Dictionary<string, object>());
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
                lines.Add(new Dictionary<string, object>());
            }
            if (current >= lines.Count)
            {
                current = lines.Count - 1;
            }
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
    }
}
