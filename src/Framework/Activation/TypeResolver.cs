using System;
using System.Collections;
using System.Reflection;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Util;

namespace Framework.Activation
{
    /// <summary> 
    /// Provides facilities for resolving full names, as well as activating objects.
    /// </summary>
    public static class TypeResolver
    {
        private static ArrayList Assemblies = new ArrayList();

        /// <summary>
        /// Adds an Assembly to the TypeResolvers Global Scope
        /// </summary>
        public static bool addAssemblyToGlobalScope(string partialAssemblyName)
        {
            return false;
        }

        /// <summary>
        /// Gets a <c>Type</c> corresponding to Type.Name defined in values file
        /// </summary>
        /// <param name="typeName">A <c>string</c> containing the type</param>
        /// <returns>A new corresponding Type object</returns>
        public static Type GetTypeUsingMapping(string typeName)
        {
            string mappedTypeName = ResourceLoader.GetProductString(typeName);
            if (string.IsNullOrEmpty(mappedTypeName))
                mappedTypeName = typeName;
            return GetTypeWithPartialName(mappedTypeName, true);
        }

        /// <summary>
        /// Gets a <c>Type</c> object corresponding to a type defined in values file.
        /// </summary>
        /// <param name="type">The "base" Type</param>
        /// <returns>A mapped Type object</returns>
        public static Type GetTypeUsingMapping(Type type)
        {
            string mappedTypeName = ResourceLoader.GetProductString(type.Name);
            if (string.IsNullOrEmpty(mappedTypeName))
                return type;
            return GetTypeWithPartialName(mappedTypeName, true);
        }

        /// <summary>
        /// Creates the instance of the specified Type with provided parameters, where type name is mapped on based on value files.
        /// </summary>
        /// <param name="type">The <c>Type</c> to create.</param>
        /// <param name="args">Arguments of the constructor to execute</param>
        /// <returns>New object instance</returns>
        public static object CreateInstanceWithMapping(Type type, params object[] args)
        {
            string mappedTypeName = ResourceLoader.GetProductString(type.FullName);
            if (!string.IsNullOrEmpty(mappedTypeName))
                type = GetTypeWithPartialName(mappedTypeName, true);
            object result = Activator.CreateInstance(type, args);
            return result;
        }

        /// <summary>
        /// Given a partial type name, gets the Type. Can throw
        /// <c>ActivationException</c> if the type cannot be found with
        /// the given settings.
        /// </summary>
        /// <param name="partialTypeName">The partial name of the type to find.
        ///  That is: Window, Messages.Window, or System.Windows.Forms.Form</param>
        /// <param name="ignoreCase">Whether or not to ignore the case when resolving type names</param>
        /// <returns>Type object</returns>
        public static Type GetTypeWithPartialName(string partialTypeName, bool ignoreCase)
        {
            Type result = null;

            if (StringLib.IsTrimmedStringEmpty(partialTypeName))
            {
                throw new ActivationException(
                    "Failed trying to get Type with a blank type name");
            }

            if (partialTypeName.IndexOf(',') > 0)
            {
                result = Type.GetType(partialTypeName, false, ignoreCase);
            }
            else
            {
                //first, search for the type in the scope of the existing app domain...
                //this search supports just finding scoped type names, and not the fully
                //qualified assembly type names
                string assemblyName;

                bool isFullName =
                    (partialTypeName.IndexOf(".") > 0);

                //search the currently loaded assemblies in the current AppDomain
                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < loadedAssemblies.Length && result == null; i++)
                {
                    assemblyName = loadedAssemblies[i].GetName().Name;

                    //Ignore the scanner and Reflector assemblies
                    if (assemblyName == "VintaSoft.Twain" || assemblyName == "Reflector")
                        continue;

                    if (isFullName)
                        result = loadedAssemblies[i].GetType(partialTypeName, false, ignoreCase);
                    if (result == null)
                        result = loadedAssemblies[i].GetType(assemblyName + "." + partialTypeName, false, ignoreCase);
                }

                //then, search the the list of secondary assemblies that are 
                //scoped directly to the TypeResolver, but not part of the current
                //application domain
                for (int i = 0; i < Assemblies.Count && result == null; i++)
                {
                    assemblyName = ((Assembly)Assemblies[i]).GetName().Name;
                    if (assemblyName == "VintaSoft.Twain")
                        continue;
                    result = ((Assembly)Assemblies[i]).GetType(assemblyName +
                        "." + partialTypeName, false, ignoreCase);
                }
            }

            if (result == null)
            {
                throw new ActivationException(
                    "Failed trying to get Type with a type name of " +
                    partialTypeName + " and ignore case set to " + ignoreCase);
            }

            return result;
        }


        /// <summary>
        /// Creates an instance of the type with the given aqn, using System.Activator either with
        /// the resolved Type or with the assembly name and type name.
        /// </summary>
        /// <param name="aqn">The assembly qualified name of the object to instantiate. Can be a partial
        /// name (that is: Win32.Messages.Window), or a fully qualified name (type name
        /// and an assembly name (that is: Win32.Messages.Window, Win32)</param>
        /// <param name="args">arugments to pass to the constructor of the created object (if any)</param>
        /// <returns>A new object instance</returns>
        public static T CreateInstance<T>(string aqn, params object[] args)
        {
            return (T)CreateInstance(aqn, args);
        }

        /// <summary>
        /// Creates an instance of the type with the given aqn, using System.Activator either with
        /// the resolved Type or with the assembly name and type name.
        /// </summary>
        /// <param name="aqn">The assembly qualified name of the object to instantiate. Can be a partial
        /// name (that is: Win32.Messages.Window), or a fully qualified name (type name
        /// and an assembly name (that is: Win32.Messages.Window, Win32)</param>
        /// <param name="args">arugments to pass to the constructor of the created object (if any)</param>
        /// <returns>A new object instance</returns>
        public static object CreateInstance(string aqn, params object[] args)
        {
            if (StringLib.IsTrimmedStringEmpty(aqn))
            {
                throw new ActivationException(
                    "Failed trying to create an instance of an object with a blank aqn");
            }

            object result;
            int commaIndex = aqn.IndexOf(',');

            //load the object from the resolved type
            if (commaIndex == -1)
            {
                Type type = GetTypeWithPartialName(aqn, true);
                result = Activator.CreateInstance(type, args);
                if (result == null)
                    throw new ActivationException(
                        "Failed to create an instance of an object with a aqn of " + aqn);
                return result;
            }

            //load the object from the named assembly
            string assemblyName = aqn.Substring(commaIndex + 1, aqn.Length - commaIndex - 1).Trim();
            string typeName = aqn.Substring(0, commaIndex).Trim();
            System.Runtime.Remoting.ObjectHandle handle;

            handle = System.Activator.CreateInstance(
                assemblyName,
                typeName, true, BindingFlags.Default, null, args, null, null);

            if (handle == null)
                throw new ActivationException(
                    "Failed to create an instance of an object with a aqn of " + aqn + "(" +
                    assemblyName + "," + typeName + ")");

            result = handle.Unwrap();
            if (result == null)
                throw new ActivationException(
                    "Failed to create an instance of an object with a aqn of " + aqn);

            return result;
        }

        /// <summary>
        /// Add assembly to the current appdomain
        /// </summary>
        public static bool AddAssemblyToAppDomain(string assemblyPath)
        {
            //load assembly and add it to the current appdomain setting
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            return assembly != null;
        }


        /// <summary>
        /// This method can be used for instantiate a type.
        /// </summary>
        public static object getTypeInstance(Type objectType)
        {
            return objectType.GetConstructor(Type.EmptyTypes).Invoke(null);
        }

        /// <summary>
        /// Gets the folder of the executing assembly.
        /// </summary>
        public static string GetAppPath()
        {
            string appPath = Assembly.GetExecutingAssembly().Location;
            int index = appPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            return appPath.Remove(index, appPath.Length - index);
        }

        /// <summary>
        /// Get the absolute file path. If not obtain the absolute file path, use the AppPath.
        /// </summary>
        public static string GetAbsolutePath(string filePath)
        {
            if (!IsAbsolutePath(filePath))
            {
                filePath = GetAppPath() + "\\" + filePath;
            }
            return filePath;
        }

        /// <summary>
        /// Check whether the file path is absolute path.
        /// </summary>
        public static bool IsAbsolutePath(string filePath)
        {
            return !(filePath.LastIndexOf(":", 1, 2) == -1);
        }
    }
}
