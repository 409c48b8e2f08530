/*
 * Reaches an object's members by name through reflection, including non-public ones. Invoke calls
 * non-public instance methods. GetMember and GetProperty walk a dotted path, wrapping each
 * intermediate value in a new WrapperObject and recursing on the rest of the path. SetField and
 * SetProperty convert the value with Helper.ConvertToType before assigning it, and SetProperty
 * resolves every path segment but the last through GetMember.
 */
using System;
using System.Reflection;

namespace PelteNix.Helpers 
{
    public class WrapperObject
    {
        object wrappedObject;

        public WrapperObject(object wrappedObject)
        {
            this.wrappedObject = wrappedObject;
        }

        public object Invoke(string method)
        {
            Type t = wrappedObject.GetType();
            // Only non-public instance methods taking no parameters are matched.
            MethodInfo m = t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);

            return m.Invoke(wrappedObject, null);
        }

        public object Invoke(string method, params object[] parameters)
        {
            Type t = wrappedObject.GetType();
            // Matches a non-public instance method by name alone, without checking parameter
            // types, and passes the arguments as given.
            MethodInfo m = t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);

            return m.Invoke(wrappedObject, parameters);
        }

        public object GetMember(string key)
        {
            string child = null;

            // The path is split at its first period: for "A.B.C" this call handles "A" and hands
            // "B.C" to a new wrapper around A's value.
            int firstPeriod = key.IndexOf('.');
            if (firstPeriod > -1)
            {
                child = key.Substring(firstPeriod + 1);
                key = key.Substring(0, firstPeriod);
            }

            object value = null;

            int firstParen = key.IndexOf('(');
            // A parenthesis at position 0, or none at all, means a plain member name.
            if (firstParen < 1) // not a method call
            {
                PropertyInfo prop = wrappedObject.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (prop != null)
                {
                    value = prop.GetValue(wrappedObject, null);
                }

                // When a property and a field share the name, the field's value replaces the
                // property's.
                FieldInfo field = wrappedObject.GetType().GetField(key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    value = field.GetValue(wrappedObject);
                }
            }
            else
            {
                string methodName = key.Substring(0, firstParen);
                // Unlike the property and field lookups, this one finds public methods only.
                MethodInfo method = wrappedObject.GetType().GetMethod(methodName);
                if (method != null)
                {
                    string args = key.Substring(firstParen + 1);
                    // Drops the last character, taken as the closing parenthesis, so "Get('x')"
                    // leaves the argument text 'x'.
                    args = args.Substring(0, args.Length - 1);
                    string[] realArgs = args.Length > 0 ? args.Split(',') : new string[0];

                    object[] arguments = new object[realArgs.Length];
                    for (int i = 0; i < realArgs.Length; i++)
                    {
                        string arg = realArgs[i].Trim();
                        // A quoted argument loses its first and last characters, so 'Title'
                        // becomes Title; any unquoted argument, such as a number, is passed as
                        // null.
                        if (arg.Length > 0 && (arg[0] == '\'' || arg[0] == '"')) // quotes -> String
                        {
                            arguments[i] = arg.Substring(1, arg.Length - 2);
                        }
                        else // No quotes -> passed as null
                        {
                            arguments[i] = null;
                        }
                        
                    }
                    value = method.Invoke(wrappedObject, arguments);
                }
            }

            // A null value ends the walk and is returned even when path segments remain.
            if (value != null && !string.IsNullOrEmpty(child))
            {
                WrapperObject wrapper = new WrapperObject(value);
                return wrapper.GetMember(child);
            }


            return value;
        }

        public void SetField(string key, object value)
        {
            Type t = wrappedObject.GetType();

            FieldInfo field = t.GetField(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                // A field that is not found is ignored.
                field.SetValue(wrappedObject, Helper.ConvertToType(value, field.FieldType));
            }
        }

        public T GetProperty<T>(string key)
        {
            string child = null;

            int firstPeriod = key.IndexOf('.');
            if (firstPeriod > -1)
            {
                child = key.Substring(firstPeriod + 1);
                key = key.Substring(0, firstPeriod);
            }

            object value = null;
            
            // Only properties are searched here, not fields or methods, and the final value is
            // cast straight to T without conversion.
            PropertyInfo prop = wrappedObject.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (prop != null)
            {
                value = prop.GetValue(wrappedObject, null);
            }

            if (value != null)
            {
                if (string.IsNullOrEmpty(child))
                {
                    return (T)value;
                }
                else
                {
                    WrapperObject wrapper = new WrapperObject(value);
                    return wrapper.GetProperty<T>(child);
                }
            }
            else return default(T);
        }

        public void SetProperty(string key, object value)
        {
            int lastPeriod = key.LastIndexOf('.');
            object obj = this.wrappedObject;

            if (lastPeriod > -1)
            {
                // The owner is resolved through GetMember, so that part of the path may contain
                // method calls such as "GetField('x')"; a missing property at the end is ignored.
                obj = this.GetMember(key.Substring(0, lastPeriod));
                key = key.Substring(lastPeriod + 1);
            }

            Type t = obj.GetType();
            PropertyInfo prop = t.GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (prop != null)
            {
                prop.SetValue(obj, Helper.ConvertToType(value, prop.PropertyType), null);

                // Fix for being unable to update the modified on a SPField object for the given column.
                // The method .Update() fix is required for updating the LookupWebID on a SPFieldLookup object
                if (obj is Microsoft.SharePoint.SPField)
                {
                    Microsoft.SharePoint.SPField field = obj as Microsoft.SharePoint.SPField;
                    field.Update();
                }
            }
        }

        public static T InstantiateObject<T>(string typeName)
        {
            // Type.GetType needs an assembly-qualified name for types outside the calling assembly
            // and mscorlib, and the type needs a public parameterless constructor.
            return (T)Activator.CreateInstance(Type.GetType(typeName));
        }

        public static string GetPropertyAsString(object target, string property)
        {
            WrapperObject wo = new WrapperObject(target);

            object value = wo.GetProperty<object>(property);

            // Null is returned both when the path does not resolve and when the value itself is
            // null.
            if (value == null) return null;

            return value.ToString();
        }
    }
}
