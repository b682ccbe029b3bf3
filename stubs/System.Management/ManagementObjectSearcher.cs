// Stand-in for Windows' WMI (System.Management) where Windows is not the host: see README.md.
// Evaluates "SELECT * FROM <class> [WHERE <property> = TRUE|FALSE]" over the stand-in's instances.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only this query form is accepted; any other throws ArgumentException, though WMI
            // takes full WQL.
            Match m = Regex.Match(query.Trim(), @"^SELECT \* FROM (\w+)(?: WHERE (\w+) = (TRUE|FALSE))?$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + query);

            var found = new List<ManagementObject>();
            foreach (string path in Win32Adapters.Paths(m.Groups[1].Value))
            {
                var instance = new ManagementObject(path);
                instance.Get();
                // A WHERE property that the instances lack throws KeyNotFoundException here.
                if (!m.Groups[2].Success || Equals(instance.values[m.Groups[2].Value], bool.Parse(m.Groups[3].Value)))
                    found.Add(instance);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public int Count => instances.Count;

        public IEnumerator GetEnumerator() => instances.GetEnumerator();
    }
}
