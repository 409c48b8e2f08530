/*
 * Calls static non-public methods of a given Type by name through reflection, passing null as the
 * target.
 */
using System;
using System.Reflection;

namespace PelteNix.Helpers
{
    public class WrapperType
    {
        private Type type;

        public WrapperType(Type type)
        {
            this.type = type;
        }

        public object Invoke(string method)
        {
            MethodInfo mi = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] {}, null);
            return mi.Invoke(null, null);
        }
        
        public object Invoke(string method, params object[] parameters)
        {
            // Lookup is by name alone, so an overloaded name makes GetMethod throw
            // AmbiguousMatchException.
            MethodInfo mi = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic);
            return mi.Invoke(null, parameters);
        }
    }
}
