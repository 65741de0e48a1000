using System;
using System.Reflection;
using Framework.Activation;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// It is not realy a virtual method call I suppose.  It is just a
    /// class that uses reflection against a given object type.  It is here
    /// to avoid copy and pasting the type traversal code to all things which
    /// call a virtual or static method or property.
    /// When calling a typed method it is more performant:
    /// It turns out that Reflection results are very fast after the 
    /// first Reflection result, which matches the result of a direct
    /// call.  =========== On a side note ==========
    /// When a method is a Static Virtual you can
    /// use C# to call methods that are virtual by using this class, as C#
    /// wont allow a type cast to a virtual method.  The type cast allows
    /// for strongly type parameters and return values.  Without the cast 
    /// you would be left with loosely types parameters, as in an Object
    /// Array.  C# Methods in General are not loosely typed.
    /// </summary>
    public static class VirtualStaticMethodCall
    {
        public static object Invoke(Type type, string method, params object[] parms)
        {
            MethodInfo result = null;

            while (type != null && type != typeof(object) && type != null)
            {
                result = type.GetMethod(method);
                if (result != null)
                {
                    break;
                }
                type = type.BaseType;
            }

            if (result != null)
            {
                if (result.IsStatic)
                {

                    return result.Invoke(null, parms);

                }
            }
            return null;
        }

        /// <summary>
        /// Calls a static method.  
        /// </summary>
        /// <param name="aqn">The C# type in namespace.class form</param>
        /// <param name="method">The C# static method which is defined by the type</param>
        /// <param name="parms">object array of method parameters, which are required</param>
        /// <returns></returns>
        public static object Invoke(string aqn, string method, params object[] parms)
        {
            var type = TypeResolver.GetTypeWithPartialName(aqn, true);
            MethodInfo info;
            try
            {
                info = type.GetMethod(method);
            }
            catch (AmbiguousMatchException)
            {
                var p = new Type[parms.Length];
                for (var i = 0; i < parms.Length; ++i)
                {
                    if (parms[i] == null)
                    {
                        throw;
                    }
                    p[i] = parms[i].GetType();
                }
                info = type.GetMethod(method, p);
            }
            return info.Invoke(null, parms);
        }

        /// <summary>
        /// A simple overload to the static invoke so your code can employ
        /// a concise one liner invocation of a static method. No need
        /// to partially split the string first.
        /// </summary>
        /// <param name="aqn"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static object Invoke(string aqn, params object[] parms)
        {
            var last_period = aqn.LastIndexOf('.');
            if (last_period == -1)
            {
                throw new ApplicationException("Invalid AQN Namespace.Class.Method");
            }
            var class_name = aqn.Substring(0, last_period);
            var method_name = aqn.Substring(last_period + 1, (aqn.Length - last_period - 1));
            return Invoke(class_name, method_name, parms);
        }

        /// <summary>
        /// Simple Reflection Code for calling into a Static Virtual Property
        /// </summary>
        /// <param name="type">The type that the virtual method will be called against</param>
        /// <param name="name">The name of the static virtual property</param>
        /// <returns>The object in the virtual property</returns>
        public static object GetPropertyValue(Type type, string name)
        {
            PropertyInfo result = null;

            var requestedType = type;
            //Its ok to ask a derived type for an inherited static property
            while (type != null && type != typeof(object) && type != null)
            {
                result = type.GetProperty(name);

                if (result != null)
                {
                    break;
                }

                type = type.BaseType;
            }

            if (result == null)
            {
                throw new DeveloperException("The type of " + requestedType.Name + " does not contain the property " + name);
            }

            return result.GetValue(null, null);
        }
    }
}
