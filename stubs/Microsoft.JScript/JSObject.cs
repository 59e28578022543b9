// Stand-in for JSObject from .NET Framework's Microsoft.JScript assembly, which no package registry
// serves: an object whose members are read and written by name. A member never set reads as
// System.Reflection.Missing.Value, JScript's undefined. Members are walked in the order first set.
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.JScript
{
    public class JSObject
    {
        private readonly OrderedDictionary<string, object> members = new OrderedDictionary<string, object>();

        public object this[string name]
        {
            get { return members.TryGetValue(name, out object value) ? value : Missing.Value; }
            set { members[name] = value; }
        }

        public IEnumerable<KeyValuePair<string, object>> Members
        {
            get { return members; }
        }
    }
}
