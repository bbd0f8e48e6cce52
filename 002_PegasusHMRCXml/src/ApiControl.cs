/*
 * Keeps named string overrides in memory; the classes below read keys such as "EndpointRoot",
 * "Live", "MaxItems" and "ResponseFile" plus a data type to change where and how requests go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    public class ApiControl : IApiControl
    {
        private readonly Dictionary<string, string> _overrides;

        public ApiControl()
        {
            _overrides = new Dictionary<string, string>();
        }

        /// <summary>
        /// Setting a null or empty value clears the name, so a stale override cannot survive a
        /// reset.
        /// </summary>
        public void SetOverride(string name, string value)
        {
            if (_overrides.ContainsKey(name))
                _overrides.Remove(name);
            if (!String.IsNullOrEmpty(value))
                _overrides.Add(name, value);
        }

        public string GetOverride(string name)
        {
            return _overrides.ContainsKey(name) ? _overrides[name] : null;
        }

        public Dictionary<string, string> GetOverridesWithPrefix(string prefix)
        {
            return _overrides.Where(kvp => kvp.Key.StartsWith(prefix)).ToDictionary(i => i.Key, i => i.Value);
        }
    }
}
