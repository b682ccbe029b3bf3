// Stand-in for Windows' WMI (System.Management) where Windows is not the host: see README.md.
// A WMI object's named properties, as the project reads and writes them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Dictionary<string, object> values;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string propertyName]
        {
            // An unknown name throws KeyNotFoundException here, not System.Management's
            // ManagementException.
            get { return values[propertyName]; }
            // An unknown name is added here, where System.Management throws instead.
            set { values[propertyName] = value; }
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(values);
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public IEnumerator GetEnumerator()
        {
            return values.Select(p => new PropertyData(p.Key, p.Value)).ToList().GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class ManagementPath
    {
        internal ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public override string ToString() => Path;
    }
}
