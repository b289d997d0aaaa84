// Stand-in for WMI (System.Management), compiled into CoreService when not building on Windows.
// It answers "SELECT * FROM Win32_OperatingSystem" with one object whose Caption and Version come
// from the running OS, and any other query with none.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObject[] Get()
        {
            if (!string.Equals(_queryString, "SELECT * FROM Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                return Array.Empty<ManagementObject>();
            }

            return new[]
            {
                new ManagementObject(new Dictionary<string, object>
                {
                    ["Caption"] = RuntimeInformation.OSDescription,
                    ["Version"] = Environment.OSVersion.Version.ToString()
                })
            };
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }
}
