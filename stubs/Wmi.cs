// Stand-in for Windows Management Instrumentation, which these machines lack. The objects come
// from the text file that the environment variable WMI_OBJECTS names: one object a line, first
// the query that it answers, then its name=value pairs, all separated by '|'. With no variable
// or no file, every query answers no objects.
using System;
using System.Collections.Generic;
using System.IO;

namespace Management.Wmi
{
    internal sealed class WmiSearcher
    {
        private readonly string query;

        public WmiSearcher(string query)
        {
            this.query = query;
        }

        public QueryItems Get()
        {
            QueryItems items = new QueryItems();
            string path = Environment.GetEnvironmentVariable("WMI_OBJECTS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return items;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('|');
                if (parts[0] == this.query)
                {
                    items.Add(new WmiObject(parts));
                }
            }
            return items;
        }
    }

    internal sealed class QueryItems : List<WmiObject>
    {
    }

    internal sealed class WmiObject
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal WmiObject(string[] parts)
        {
            for (int i = 1; i < parts.Length; i++)
            {
                int equals = parts[i].IndexOf('=');
                if (equals > 0)
                {
                    this.values[parts[i].Substring(0, equals)] = parts[i].Substring(equals + 1);
                }
            }
        }

        public object this[string name]
        {
            get
            {
                string value;
                return this.values.TryGetValue(name, out value) ? value : null;
            }
        }

        public WmiProperties GetProperties()
        {
            return new WmiProperties(this);
        }
    }

    internal sealed class WmiProperties
    {
        private readonly WmiObject owner;

        internal WmiProperties(WmiObject owner)
        {
            this.owner = owner;
        }

        public WmiProperty this[string name]
        {
            get
            {
                object value = this.owner[name];
                return value == null ? null : new WmiProperty(value);
            }
        }
    }

    internal sealed class WmiProperty
    {
        private readonly object value;

        internal WmiProperty(object value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return this.value;
        }
    }
}
