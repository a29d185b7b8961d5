// Stand-in for WMI's System.Management, which Mono does not implement: only the query
// SELECT * FROM MSSerial_PortName in root\WMI, answered with the simulated USB-serial dongles that
// the environment variable UST_DONGLES lists as InstanceName=PortName pairs separated by ';'
// (for example USB\VID_10C4&PID_EA60\0001=COM5). Other classes are not supported.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public enum ManagementStatus
    {
        NotSupported = -2147217396
    }

    public class ManagementException : SystemException
    {
        public ManagementException(ManagementStatus errorCode) : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; private set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            if (!scope.Equals("root\\WMI", StringComparison.OrdinalIgnoreCase) ||
                !query.Trim().Equals("SELECT * FROM MSSerial_PortName", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException(ManagementStatus.NotSupported);
            }
            string setting = Environment.GetEnvironmentVariable("UST_DONGLES") ?? "";
            return new ManagementObjectCollection(setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('='))
                .Where(pair => pair.Length == 2)
                .Select(pair => new ManagementObject(new Dictionary<string, object> { { "InstanceName", pair[0].Trim() }, { "PortName", pair[1].Trim() } }))
                .ToList());
        }

        public void Dispose()
        {
        }
    }
}
