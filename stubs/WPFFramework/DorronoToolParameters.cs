// Replacement of the vendor's WPFFramework.DorronoToolParameters: typed reads of the tool parameters the plug-in collected.
using System.Collections.Generic;

namespace WPFFramework
{
    public class DorronoToolParameters
    {
        private readonly Dictionary<string, object> _parameters;

        public DorronoToolParameters(Dictionary<string, object> parameters)
        {
            _parameters = parameters;
        }

        public string GetParameterString(string name, string defaultValue)
        {
            object value;
            if ((_parameters != null) && _parameters.TryGetValue(name, out value) && (value is string))
            {
                return (string)value;
            }
            return defaultValue;
        }
    }
}
