/*
 * Reflection helpers. Instances wrap one object and its runtime type in order to set and get
 * properties and to call methods by name. The static members create instances, inspect the call
 * stack, test type relations, load and cache assemblies from disk, and read an object's stored
 * event delegate. Constructors and methods are looked up from the runtime types of the supplied
 * arguments. CallMethod adds two fallbacks for methods ending in an object[] parameter and
 * reshapes the argument array to fit each one.
 */
using Framework.Activation;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace cyviRix.Framework.Util
{
    public class TypeLib
    {
        /// <summary>
        /// Cache of loaded assemblies keyed by file name with a .dll suffix, shared by every call
        /// to GetAssembly.
        /// </summary>
        protected static Hashtable assemblies = new Hashtable();

        protected object obj;

        protected Type type;

        public static MethodBase GetCaller()
        {
            StackTrace stackTrace = new StackTrace();
            // Frame 0 is this method and frame 1 is its caller, so frame 2 is the method that
            // called the caller.
            StackFrame frame = stackTrace.GetFrame(2);
            return frame.GetMethod();
        }

        public static Type GetCallerType()
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame frame = stackTrace.GetFrame(2);
            return frame.GetMethod().DeclaringType;
        }

        public static object CreateInstance(Type type)
        {
            // Binds only a public parameterless constructor.
            return type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
        }

        public static object CreateInstance(Type type, object[] args)
        {
            // The constructor is chosen by the runtime types of args, so every element must be
            // non-null for GetType to succeed.
            return type.GetConstructor(ToTypes(args)).Invoke(args);
        }

        public TypeLib(Type type)
        {
            obj = CreateInstance(type);
            this.type = type;
        }

        public TypeLib(Type type, object[] args)
        {
            obj = CreateInstance(type, args);
            this.type = type;
        }

        public TypeLib(object obj)
        {
            this.obj = obj;
            type = obj.GetType();
        }

        public void Set(string propName, object val)
        {
            PropertyInfo property = type.GetProperty(propName);
            // Read-only properties are skipped without an error.
            if (property.CanWrite)
            {
                property.SetValue(obj, val, null);
            }
        }

        public object Get(string propName)
        {
            PropertyInfo property = type.GetProperty(propName);
            return property.GetValue(obj, null);
        }

        public PropertyInfo[] GetProperties(Type parent)
        {
            ArrayList arrayList = new ArrayList();
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                // IsSubclassOf is strict: a property declared exactly as parent is left out, and
                // only properties whose type is a subclass of parent are returned.
                if (propertyInfo.PropertyType.IsSubclassOf(parent))
                {
                    arrayList.Add(propertyInfo);
                }
            }
            return (PropertyInfo[])arrayList.ToArray(typeof(PropertyInfo));
        }

        public object CallMethod(string method)
        {
            return CallMethod(method, null);
        }

        public object CallMethod(string method, object[] args)
        {
            // First try: a method whose parameters match the runtime types of args as given.
            MethodInfo methodInfo = type.GetMethod(method, ToTypes(args));
            if (methodInfo == null)
            {
                // ToParamsTypesWith rewrites args in place, so a shallow copy is kept and restored
                // before the third try.
                object[] originalArgs = (args != null) ? (object[])args.Clone() : null;
                // Second try: the last argument is wrapped as an object[] for a method whose final
                // parameter is a params array. For example, args ("a", 5) become ("a", new
                // object[] { 5 }) with types (string, object[]).
                methodInfo = type.GetMethod(method, ToParamsTypesWith(ref args));
                if (methodInfo == null)
                {
                    args = originalArgs;
                    // Third try: an empty object[] is appended for a params method called with no
                    // extra arguments. ("a") becomes ("a", new object[0]), and null args become a
                    // single empty array.
                    methodInfo = type.GetMethod(method, ToParamsTypesWithout(ref args));
                    if (methodInfo == null)
                    {
                        throw new InvalidOperationException("No method found for " + method + " with args count " + ((args != null) ? args.Length : 0) + " on object " + obj);
                    }
                }
            }
            return methodInfo.Invoke(obj, args);
        }

        public static bool IsSubtype(Type t1, Type parent)
        {
            return t1.IsSubclassOf(parent);
        }

        public static bool IsConvertible(object obj, Type classType)
        {
            if (classType == null)
            {
                return false;
            }
            // Non-class types such as interfaces and structs throw rather than return false.
            if (!classType.IsClass)
            {
                throw new ApplicationException("IsConvertible takes a class type.");
            }
            if (obj == null)
            {
                // null counts as convertible to any class type.
                return true;
            }
            return obj.GetType() == classType || obj.GetType().IsSubclassOf(classType);
        }

        public static bool IsConvertible(object obj, string classPartialTypeName)
        {
            if (StringLib.IsTrimmedStringEmpty(classPartialTypeName))
            {
                return false;
            }
            return IsConvertible(obj, TypeResolver.GetTypeWithPartialName(classPartialTypeName, true));
        }

        public static Assembly GetAssembly(string assemblyName)
        {
            // Names with and without the suffix share one cache entry: "Foo" and "Foo.dll" both
            // become "Foo.dll".
            assemblyName = (assemblyName.EndsWith(".dll") ? assemblyName : (assemblyName + ".dll"));
            Assembly assembly = (Assembly)assemblies[assemblyName];
            if (assembly == null)
            {
                // Searches the current directory first, then the directory EnvironmentLib reports.
                // The path found is loaded and cached for later calls.
                string text = EnvironmentLib.CheckFileExists(Environment.CurrentDirectory, assemblyName);
                if (text == null)
                {
                    text = EnvironmentLib.CheckFileExists(EnvironmentLib.GetcyviRixDirectory(), assemblyName);
                }
                if (text == null)
                {
                    throw new InvalidOperationException("Failed to find assembly " + assemblyName);
                }
                assembly = Assembly.LoadFrom(text);
                assemblies[assemblyName] = assembly;
            }
            return assembly;
        }

        public static Delegate GetEventHandler(object obj, string eventName)
        {
            Delegate @delegate = null;
            FieldInfo fieldInfo = null;
            // GetField with these flags does not return private static fields declared on base
            // types, so the loop walks up the hierarchy until some type declares the field. For
            // eventName Click it looks for EventClick, ignoring case.
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                fieldInfo = type.GetField("Event" + eventName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (fieldInfo != null)
                {
                    break;
                }
            }
            if (fieldInfo != null)
            {
                object value = fieldInfo.GetValue(obj);
                // Some classes store the delegate directly in the static field.
                if (value is Delegate)
                {
                    @delegate = (Delegate)value;
                }
                else if (value != null)
                {
                    // Otherwise the field's value is used as a key into the object's non-public
                    // Events EventHandlerList, the way System.ComponentModel.Component keeps its
                    // handlers. null is returned when nothing is stored.
                    PropertyInfo property = obj.GetType().GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (property != null)
                    {
                        EventHandlerList eventHandlerList = property.GetValue(obj) as EventHandlerList;
                        if (eventHandlerList != null)
                        {
                            @delegate = eventHandlerList[value];
                        }
                    }
                }
            }
            return @delegate;
        }

        protected static Type[] ToTypes(object[] args)
        {
            Type[] array;
            if (args != null)
            {
                array = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // A null element throws NullReferenceException here.
                    array[i] = args[i].GetType();
                }
            }
            else
            {
                array = new Type[0];
            }
            return array;
        }

        protected static Type[] ToParamsTypesWith(ref object[] args)
        {
            Type[] array = null;
            if (args != null && args.Length > 0)
            {
                array = new Type[args.Length];
                for (int i = 0; i < args.Length - 1; i++)
                {
                    array[i] = args[i].GetType();
                }
                array[args.Length - 1] = typeof(object[]);
                args[args.Length - 1] = new object[1]
                {
                    args[args.Length - 1]
                };
                return array;
            }
            return Type.EmptyTypes;
        }

        protected static Type[] ToParamsTypesWithout(ref object[] args)
        {
            Type[] array;
            if (args != null)
            {
                array = new Type[args.Length + 1];
                for (int i = 0; i < args.Length; i++)
                {
                    array[i] = args[i].GetType();
                }
                array[args.Length] = typeof(object[]);
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = new object[0];
            }
            else
            {
                array = new Type[1]
                {
                    typeof(object[])
                };
                args = new object[1];
                args[args.Length - 1] = new object[0];
            }
            return array;
        }
    }
}
