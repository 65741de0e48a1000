/*
 * Runs server-side task types by name for remote or in-process callers. The server class resolves
 * a type name and builds a database context from a server/database pair. It then creates the task
 * instance through a factory and either calls its Start method or invokes a named public method by
 * reflection. ObjectContext and DataSet results are turned into PrmDataSetSerializer for
 * transport. Calls that run a named method are recorded with AddTask before the work and removed
 * with RemoveTask in a finally block. The client class sends the same requests through
 * WCFConnectionCache, or runs them in-process when no client runtime context exists, and raises
 * static events that CallToServer fires around a call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Framework.Activation;
using Framework.WCFExtensions;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Interfaces.Server;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Security;
using Neo.Core;
using Neo.Core.Util;
using Neo.Framework;
using Exception = System.Exception;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// This task manages data gathering and other server side services.
    /// </summary>
    [DependencyInjectionWcfService]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class SyncTaskManager : TaskManager, ISyncTaskManager
    {
        /// <summary>
        /// Supplies a new ISyncTaskInstanceCreator for each request, and every use disposes it with
        /// using, so a creator never outlives one call. The service keeps one instance per session
        /// with ConcurrencyMode.Multiple, so calls in a session may reach this field at the same
        /// time; it is only read after construction.
        /// </summary>
        private readonly ISyncTaskInstanceCreatorFactory _syncTaskInstanceCreatorFactory;

        /// <summary>
        /// Only stores the factory; no instance creator is made until a request arrives.
        /// </summary>
        public SyncTaskManager(ISyncTaskInstanceCreatorFactory syncTaskInstanceCreatorFactory)
        {
            _syncTaskInstanceCreatorFactory = syncTaskInstanceCreatorFactory;
        }

        /// <summary>
        /// Logs the start at debug level, then passes the task on as a TaskBase. The cast makes
        /// overload resolution pick the TaskBase version, so this method does not call itself.
        /// </summary>
        protected static void AddTask(SyncTask syncTask)
        {
            // The check avoids building the ToString text when debug logging is off.
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Starting sync task: " + syncTask.ToString());
            }

            AddTask(syncTask as TaskBase);
        }

        /// <summary>
        /// Counterpart of AddTask: logs completion, then removes the task through the TaskBase
        /// overload. Callers invoke it from finally blocks, so it also runs when the task threw.
        /// </summary>
        protected static void RemoveTask(SyncTask syncTask)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Completed sync task: " + syncTask.ToString());
            }

            RemoveTask(syncTask as TaskBase);
        }

        #region StartSyncTask

        /// <summary>
        /// Convenience entry point that supplies this server's own machine name.
        /// </summary>
        public object StartServerSyncTaskWithMethod(string typeName, string[] dbContextIn, string methodName, params object[] parameters)
        {
            // The cast is required because the five-argument version is an explicit interface
            // implementation, reachable only through ISyncTaskManager.
            return (this as ISyncTaskManager).StartServerSyncTaskWithMethod(typeName, dbContextIn, Environment.MachineName, methodName, parameters);
        }

        /// <summary>
        /// Core path for tasks that have a Start method. The creator builds the instance for the
        /// given context and type, the instance is used as an ISyncTask, and whatever Start returns
        /// is passed back unchanged. Authentication is checked only when the instance reports
        /// Secured, whereas the named-method entry points always check it.
        /// </summary>
        public object StartServerSyncTask(Type type, IDBContext dbContext, string machineName, params object[] parameters)
        {
            // The TaskManagerUsing scope is disposed when the call returns or throws, so it covers
            // both instance creation and Start.
            using (new TaskManagerUsing(new TaskBase(type, dbContext, machineName), false))
            {
                using (ISyncTaskInstanceCreator syncTaskInstanceCreator = _syncTaskInstanceCreatorFactory.Create())
                {
                    ISyncTask instance = syncTaskInstanceCreator.Create(dbContext, type) as ISyncTask;

                    // The check comes before Start, so an unauthenticated caller is stopped before
                    // any task work runs.
                    if (instance.Secured)
                        SecurityManager.VerifyAuthenticated();
                    object results = instance.Start(dbContext, parameters);

                    return results;
                }
            }
        }

        /// <summary>
        /// The array is read as [0] = server and [1] = database, the order every client call in
        /// this file builds. An array shorter than two throws IndexOutOfRangeException before any
        /// work.
        /// </summary>
        public object StartServerSyncTask(Type type, string[] dbContextIn, string machineName, params object[] parameters)
        {
            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            return StartServerSyncTask(type, dbContext, machineName, parameters);
        }

        /// <summary>
        /// Resolves the type from its name, then delegates to the Type overload.
        /// </summary>
        public object StartServerSyncTask(string typeName, IDBContext dbContext, string machineName, params object[] parameters)
        {
            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            return StartServerSyncTask(type, dbContext, machineName, parameters);
        }

        /// <summary>
        /// Invokes a named public method whose result is cast to ObjectContext, then packs that
        /// context into a PrmDataSetSerializer for the wire. Authentication is always checked
        /// first, before the type is even resolved.
        /// </summary>
        IPrmDataSetSerializer ISyncTaskManager.GetDataFromServer(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters)
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            using (new TaskManagerUsing(new TaskBase(type, dbContext, machineName), false))
            {
                using (ISyncTaskInstanceCreator syncTaskInstanceCreator = _syncTaskInstanceCreatorFactory.Create())
                {
                    object instance = syncTaskInstanceCreator.Create(dbContext, type);

                    // GetMethod with only a name searches public methods and throws
                    // AmbiguousMatchException when the name is overloaded. A missing method
                    // becomes MissingMethodException naming the type.
                    MethodInfo methodInfo = type.GetMethod(methodName);

                    if (methodInfo == null)
                        throw new MissingMethodException(type.FullName, methodName);

                    // Legacy types take the database context as an extra first argument, followed
                    // by the caller's parameters. For example, parameters [7] become [dbContext,
                    // 7] for a legacy type and [7] otherwise. Null parameters give just
                    // [dbContext] or an empty list.
                    List<object> invokeParameters = new List<object>();
                    if (syncTaskInstanceCreator.IsLegacyType)
                        invokeParameters.Add(dbContext);
                    if (parameters != null)
                        invokeParameters.AddRange(parameters);

                    // Make sure the object context is disposed
                    using (ObjectContext objectContext = (ObjectContext) methodInfo.Invoke(instance, invokeParameters.ToArray()))
                    {
                        // The serializer is built while the context is still open, and the using
                        // disposes the context after the return value exists. A method result that
                        // is not an ObjectContext fails the cast with InvalidCastException.
                        return new PrmDataSetSerializer(objectContext, false);
                    } // using
                }
            }
        }

        /// <summary>
        /// Runs a Start-style task and turns its result into a serializer. Authentication is
        /// checked unconditionally here, on top of any Secured check in the core path.
        /// </summary>
        IPrmDataSetSerializer ISyncTaskManager.StartServerSyncTaskPDSS(string typeName, string[] dbContextIn, string machineName, params object[] parameters)
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            object results = StartServerSyncTask(type, dbContext, machineName, parameters);
            // A PrmDataSetSerializer is returned as is, an ObjectContext is wrapped and then
            // disposed, and a DataSet is wrapped. Any other result, including null, returns null.
            if (results is PrmDataSetSerializer)
                return results as IPrmDataSetSerializer;
            else if (results is ObjectContext)
            {
                // Make sure the object context is disposed
                using (ObjectContext objectContext = results as ObjectContext)
                {
                    // Built before the using disposes the context, the same order
                    // GetDataFromServer uses.
                    return new PrmDataSetSerializer(objectContext, false);
                }
            }
            else if (results is System.Data.DataSet)
                return new PrmDataSetSerializer(results as System.Data.DataSet);
            return null;
        }

        /// <summary>
        /// Interface form of the Start-style call with a server/database array. It adds no
        /// authentication check of its own, so only the Secured check in the core overload applies.
        /// </summary>
        object ISyncTaskManager.StartServerSyncTask(string typeName, string[] dbContextIn, string machineName, params object[] parameters)
        {
            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            object results = StartServerSyncTask(type, dbContext, machineName, parameters);

            return results;
        }

        [STAOperationBehavior()]
        object ISyncTaskManager.StartServerSyncTaskWithMethod(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters)
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            // Unlike the Start-style path, this one records the task itself with AddTask, and the
            // finally block removes it however the call ends.
            SyncTask task = new SyncTask(type, dbContext, machineName);
            AddTask(task);

            try
            {
                using (ISyncTaskInstanceCreator syncTaskInstanceCreator = _syncTaskInstanceCreatorFactory.Create())
                {
                    object instance = syncTaskInstanceCreator.Create(dbContext, type);

                    // Same lookup rule as GetDataFromServer: public methods by name only, and a
                    // missing one throws MissingMethodException.
                    MethodInfo methodInfo = type.GetMethod(methodName);

                    if (methodInfo == null)
                        throw new MissingMethodException(type.FullName, methodName);

                    // Same argument layout as GetDataFromServer: dbContext comes first only for
                    // legacy types.
                    List<object> invokeParameters = new List<object>();
                    if( syncTaskInstanceCreator.IsLegacyType)
                        invokeParameters.Add(dbContext);
                    if (parameters != null)
                        invokeParameters.AddRange(parameters);

                    try
                    {
                        // The raw method result is returned without conversion, so the caller
                        // receives whatever type the method produced.
                        object results = methodInfo.Invoke(instance, invokeParameters.ToArray());

                        return results;
                    }
                    catch (TargetInvocationException ex)
                    {
                        // This was done for Analysis.Cardiology.CardiologyAnalysisTask which calls BSLog::LogException
                        // throwing an ApplicationException in Release mode. When debugging, Debugger.Break() is called 
                        // in BSLog::LogException and it wouldn't let us catch the ApplicationException.
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                        // Capture(...).Throw() rethrows the task's own exception with its original
                        // stack trace, so callers see it instead of the reflection wrapper. Throw
                        // always raises, so this line is not reached.
                        throw ex.InnerException;
                    }
                }
            }
            finally
            {
                // Runs after a return or an exception, so the task is removed once the call ends
                // either way.
                RemoveTask(task);
            }
        }

        [STAOperationBehavior()]
        object ISyncTaskManager.StartServerSyncTaskContext(
            string typeName,
            IPrmServerContext serverContext,
            string machineName,
            string methodName,
            params object[] parameters
            )
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            // The task record and the instance use the context's PrmDatabase, while the whole
            // IPrmServerContext stays available to pass to the method.
            SyncTask task = new SyncTask(type, serverContext.PrmDatabase, machineName); 
            AddTask(task);

            try
            {
                using (ISyncTaskInstanceCreator syncTaskInstanceCreator = _syncTaskInstanceCreatorFactory.Create())
                {
                    object instance = syncTaskInstanceCreator.Create(serverContext.PrmDatabase, type);

                    // Only public instance methods are searched, so a static method with that name
                    // is treated as missing.
                    MethodInfo methodInfo = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);

                    if (methodInfo == null)
                        throw new MissingMethodException(type.FullName, methodName);

                    List<object> invokeParameters = new List<object>();
                    ParameterInfo[] paramInfos = methodInfo.GetParameters();
                    // Arguments are built only when the method declares parameters; a method with
                    // none is called with an empty array even if parameters were sent. For a
                    // legacy type, the first parameter's type picks a leading context:
                    // serverContext for IPrmServerContext, PrmDatabase for IDBContext, otherwise
                    // nothing. Example: legacy Run(IPrmServerContext c, int n) with parameters [3]
                    // receives [serverContext, 3], while a non-legacy type receives [3].
                    if (paramInfos.Length > 0)
                    {
                        if (syncTaskInstanceCreator.IsLegacyType)
                        {
                            // IPrmServerContext is tested first, so a first parameter whose type
                            // accepts both interfaces, such as object, receives the whole server
                            // context.
                            if (typeof(IPrmServerContext).IsAssignableFrom(paramInfos[0].ParameterType))
                            {
                                invokeParameters.Add(serverContext);
                            }
                            else if (typeof(IDBContext).IsAssignableFrom(paramInfos[0].ParameterType))
                            {
                                invokeParameters.Add(serverContext.PrmDatabase);
                            }
                        }
                        if (parameters != null)
                            invokeParameters.AddRange(parameters);
                    }

                    try
                    {
                        object results = methodInfo.Invoke(instance, invokeParameters.ToArray());
                        return results;
                    }
                    catch (TargetInvocationException ex)
                    {
                        // This was done for Analysis.Cardiology.CardiologyAnalysisTask which calls BSLog::LogException
                        // throwing an ApplicationException in Release mode. When debugging, Debugger.Break() is called 
                        // in BSLog::LogException and it wouldn't let us catch the ApplicationException.
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                        // As in the other invoke paths, the inner exception is rethrown with its
                        // stack trace, so this line is not reached.
                        throw ex.InnerException;
                    }
                }
            }
            finally
            {
                // Removes the task even when lookup, creation or the method itself threw.
                RemoveTask(task);
            }
        }

        object ISyncTaskManager.StartServerSyncTaskWithMethodEntityObject(string typeName, string[] dbContextIn, string machineName, string methodName, IEntityObjectSerializer eos, params object[] parameters)
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);

            DBContext dbContext = new DBContext(dbContextIn[0], dbContextIn[1]);

            SyncTask task = new SyncTask(type, dbContext, machineName);
            AddTask(task);

            try
            {
                using (ISyncTaskInstanceCreator syncTaskInstanceCreator = _syncTaskInstanceCreatorFactory.Create())
                {
                    object instance = syncTaskInstanceCreator.Create(dbContext, type);

                    // Public instance methods only, as in StartServerSyncTaskContext.
                    MethodInfo methodInfo = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);

                    if (methodInfo == null)
                        throw new MissingMethodException(type.FullName, methodName);

                    List<object> invokeParameters = new List<object>();
                    ParameterInfo[] methodParameterInfos = methodInfo.GetParameters();
                    // Slot 0 of the argument list always holds the ObjectContext, so entity
                    // matching starts at method parameter 1.
                    int methodParameterCount = 1;
                    // Object context must be disposed
                    using (ObjectContext objectContext = dbContext.GetObjectContext("StartServerSyncTaskWithMethod_" + type.ToString(), true))
                    {
                        // The same context is handed to GetEntityObjects and passed as the
                        // method's first argument.
                        invokeParameters.Add(objectContext);

                        // Entity objects fill the following parameters in order until the
                        // parameters run out or an object does not fit its parameter type; a null
                        // object is accepted in any slot. The counter advances even on a mismatch,
                        // but the loop ends there. Example: for M(ObjectContext c, A a, B b, int
                        // n) with entities [a1, b1] and parameters [5], the call gets [c, a1, b1,
                        // 5]. With entities [b1, a1], the first check fails and the call gets [c,
                        // 5].
                        foreach (IEntityObject entityObject in eos.GetEntityObjects(objectContext))
                        {
                            if (methodParameterCount >= methodParameterInfos.Length)
                                break;
                            if (!methodParameterInfos[methodParameterCount++].ParameterType.IsInstanceOfType(entityObject) && entityObject != null)
                                break;

                            invokeParameters.Add(entityObject);
                        }
                        // Extra parameters follow however many entity objects were accepted, so
                        // their position shifts with the match count.
                        if (parameters != null)
                            invokeParameters.AddRange(parameters);


                        try
                        {
                            // Invoke runs inside the using, so the context stays open for the
                            // whole method call and is disposed after it returns or throws.
                            object results = methodInfo.Invoke(instance, invokeParameters.ToArray());
                            return results;
                        }
                        catch (TargetInvocationException ex)
                        {
                            // This was done for Analysis.Cardiology.CardiologyAnalysisTask which calls BSLog::LogException
                            // throwing an ApplicationException in Release mode. When debugging, Debugger.Break() is called 
                            // in BSLog::LogException and it wouldn't let us catch the ApplicationException.
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                            throw ex.InnerException;
                        }
                    }
                }
            }
            finally
            {
                // Removes the task even when the method or the entity matching threw.
                RemoveTask(task);
            }
        }

        #endregion StartSyncTask

        [STAOperationBehavior()]
        string ISyncTaskManager.LoadSpreadXml(string typeName, string machineName)
        {
            SecurityManager.VerifyAuthenticated();

            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);
            // No database context is involved, so the task is recorded with null.
            SyncTask task = new SyncTask(type, null, machineName);
            AddTask(task);
            try
            {
                // The instance is made with Activator.CreateInstance instead of the factory.
                // Passing false accepts only a public parameterless constructor.
                object instance = Activator.CreateInstance(type, false);
                MethodInfo methodInfo = type.GetMethod("LoadSpreadXml");

                if (methodInfo == null)
                    throw new MissingMethodException(type.FullName, "LoadSpreadXml");

                try
                {

                    // The method is called with no arguments. The result is cast to string, so a
                    // non-string result throws InvalidCastException, while null passes through.
                    object results = methodInfo.Invoke(instance, null);

                    return (string) results;
                }
                catch (TargetInvocationException ex)
                {
                    // This was done for Analysis.Cardiology.CardiologyAnalysisTask which calls BSLog::LogException
                    // throwing an ApplicationException in Release mode. When debugging, Debugger.Break() is called 
                    // in BSLog::LogException and it wouldn't let us catch the ApplicationException.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();

                    throw ex.InnerException;
                }
            }
            finally
            {
                // Removes the task even when construction, lookup or the call threw.
                RemoveTask(task);
            }
        }
    }

    /// <summary>
    /// Client-side gateway. Each method packs the PRMServerContext into a type name, a {Server,
    /// Database} pair and the local machine name, or sends the context whole, and calls the service
    /// at server.GetURI through WCFConnectionCache. Every call also receives
    /// CommunicationExceptionEvent.
    /// </summary>
    public class SyncTaskManagerClient
    {
        /// <summary>
        /// Static events raised with a null sender; CallToServer raises the two of them around a
        /// call.
        /// </summary>
        public static event EventHandler BeginningCallToServer;
        public static event EventHandler CompletedCallToServer;

        public static event EventHandler<RetryEventArgs> CommunicationExceptionEvent;

        /// <summary>
        /// Raises the event only when a handler is attached, since invoking a null delegate would
        /// throw.
        /// </summary>
        internal static void OnBeginningCallToServer()
        {
            if (BeginningCallToServer != null)
                BeginningCallToServer(null, EventArgs.Empty);
        }

        internal static void OnCompletedCallToServer()
        {
            if (CompletedCallToServer != null)
                CompletedCallToServer(null, EventArgs.Empty);
        }

        /// <summary>
        /// When there is no client runtime context, the task runs in-process through
        /// LegacySyncTaskManager; otherwise the remote StartServerSyncTask is called.
        /// </summary>
        public static object StartSyncTask(PRMServerContext server, string typeName, params object[] parameters)
        {
            if (ClientRuntimeContext.CurrentRuntimeContext == null)
            {
                return new LegacySyncTaskManager()
                    .StartServerSyncTask(typeName, server.PrmDatabase, Environment.MachineName, parameters);
            }

            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                        (service) =>
                            service.StartServerSyncTask(typeName,
                                new string[] {server.PrmDatabase.Server, server.PrmDatabase.Database}, Environment.MachineName,
                                parameters),
                    server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Same as the name overload, but the remote request carries type.FullName, which the
        /// server resolves with GetTypeWithPartialName.
        /// </summary>
        public static object StartSyncTask(PRMServerContext server, Type type, params object[] parameters)
        {
            if (ClientRuntimeContext.CurrentRuntimeContext == null)
            {
                return new LegacySyncTaskManager().StartServerSyncTask(type, server.PrmDatabase, Environment.MachineName, parameters);
            }

            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                        (service) =>
                            service.StartServerSyncTask(type.FullName,
                                new string[] {server.PrmDatabase.Server, server.PrmDatabase.Database}, Environment.MachineName,
                                parameters),
                    server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Always goes through WCF, with no in-process branch. The result is cast with as, so a
        /// result of another type comes back as null.
        /// </summary>
        public static PrmDataSetSerializer StartSyncTaskPDSS(PRMServerContext server, Type type, params object[] parameters)
        {
#pragma warning disable 612
            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, cyviRix.Framework.Interfaces.IPrmDataSetSerializer>(
                        (service) =>
                            service.StartServerSyncTaskPDSS(type.FullName,
                                new string[] {server.PrmDatabase.Server, server.PrmDatabase.Database}, Environment.MachineName,
                                parameters),
                    server.GetURI, CommunicationExceptionEvent) as PrmDataSetSerializer;
#pragma warning restore 612
        }

        /// <summary>
        /// Passes the type on as its assembly-qualified name.
        /// </summary>
        public static T StartSyncTaskWithMethod<T>(PRMServerContext server, Type type, string methodName, params object[] parameters)
        {
            return StartSyncTaskWithMethod<T>(server, type.AssemblyQualifiedName, methodName, parameters);
        }
        public static T StartSyncTaskWithMethod<T>(PRMServerContext server, string typeName, string methodName, params object[] parameters)
        {
            // The returned object is cast to T, so a mismatched result throws
            // InvalidCastException, and a null result throws when T is a non-nullable value type.
            return (T)Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                (service) =>
                    service.StartServerSyncTaskWithMethod(typeName,
                        new string[] { server.PrmDatabase.Server, server.PrmDatabase.Database }, Environment.MachineName,
                        methodName, parameters),
                server.GetURI, CommunicationExceptionEvent);
        }

        public static async Task<T> StartSyncTaskWithMethodAsync<T>(PRMServerContext server, Type type, string methodName, params object[] parameters)
        {
            var result = await StartSyncTaskWithMethodAsync<T>(server, type.AssemblyQualifiedName, methodName, parameters);
            return result;
        }

        /// <summary>
        /// Same request as the synchronous version, using the service's async operation; the cast
        /// to T happens after the await.
        /// </summary>
        public static async Task<T> StartSyncTaskWithMethodAsync<T>(PRMServerContext server, string typeName, string methodName, params object[] parameters)
        {
            var returnResult = (T)(await Net.WCFConnectionCache.InvokeAsync<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                (service) => service.StartServerSyncTaskWithMethodAsync(typeName, new string[] { server.PrmDatabase.Server, server.PrmDatabase.Database }, Environment.MachineName, methodName, parameters),
                server.GetURI, CommunicationExceptionEvent));

            return returnResult;
        }

        /// <summary>
        /// Packs the entity objects into an EntityObjectSerializer, which the server expands in its
        /// own ObjectContext and matches against the method's parameters in order.
        /// </summary>
        public static object StartSyncTaskWithMethod(PRMServerContext server, string typeName, string methodName, IEntityObject[] entityObjects, params object[] parameters)
        {
            IEntityObjectSerializer eos = new EntityObjectSerializer();
            eos.AddEntityObjects(entityObjects);
            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                        (service) =>
                            service.StartServerSyncTaskWithMethodEntityObject(typeName,
                                new string[] { server.PrmDatabase.Server, server.PrmDatabase.Database }, Environment.MachineName,
                                methodName, eos, parameters),
                        server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Resolves the type on the client first, so the name must be resolvable here; the request
        /// then carries the assembly-qualified name.
        /// </summary>
        public static Task<object> StartAsync(PRMServerContext server, string typeName, string method, params object[] parameters)
        {
            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);
            return StartAsync(server, type, method, parameters);
        }

        /// <summary>
        /// Sends the whole PRMServerContext instead of a server/database pair, which reaches
        /// StartServerSyncTaskContext on the server.
        /// </summary>
        public static Task<object> StartAsync(PRMServerContext server, Type type, string method, params object[] parameters)
        {
            return
                Net.WCFConnectionCache.InvokeAsync<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                        (service) =>
                            service.StartServerSyncTaskContextAsync(type.AssemblyQualifiedName, server, Environment.MachineName,
                                method, parameters),
                    server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Blocking counterpart of StartAsync with the same argument handling.
        /// </summary>
        public static object StartSync(PRMServerContext server, Type type, string method, params object[] parameters)
        {
            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, object>(
                        (service) =>
                            service.StartServerSyncTaskContext(type.AssemblyQualifiedName, server, Environment.MachineName,
                                method, parameters),
                    server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Fetches a serializer from the server's GetDataFromServer, turns on UseBusinessObjects,
        /// and loads the data into the caller's objectContext. The using then disposes the
        /// serializer.
        /// </summary>
        public static void GetDataFromServer(PRMServerContext server, ObjectContext objectContext, Type type, string methodName, params object[] parms)
        {
            using (
                PrmDataSetSerializer pdss =
                    Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, cyviRix.Framework.Interfaces.IPrmDataSetSerializer>((service) =>
                                                                service.GetDataFromServer(type.FullName,
                                                                                          new string[] {server.PrmDatabase.Server, server.PrmDatabase.Database},
                                                                                          Environment.MachineName,
                                                                                          methodName, parms),
                                                            server.GetURI, CommunicationExceptionEvent)
                    as PrmDataSetSerializer
                )
            {
                pdss.UseBusinessObjects = true;
                pdss.LoadIntoObjectStore(objectContext, true, true);
            }
        }

        /// <summary>
        /// Async form of the loading overload: it awaits the remote call, then sets
        /// UseBusinessObjects and loads into objectContext the same way.
        /// </summary>
        public static async Task GetDataFromServerAsync(PRMServerContext server, ObjectContext objectContext, Type type, string methodName, params object[] parms)
        {
            using(var wrapPdss = await Net.WCFConnectionCache.InvokeAsync<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, IPrmDataSetSerializer>(
                (service) =>
                service.GetDataFromServerAsync(type.FullName,
                    new string[] { server.PrmDatabase.Server, server.PrmDatabase.Database },
                    Environment.MachineName,
                    methodName, parms),
                server.GetURI, CommunicationExceptionEvent) as PrmDataSetSerializer)
            {
                var pdss = wrapPdss as PrmDataSetSerializer;                
                pdss.UseBusinessObjects = true;                
                pdss.LoadIntoObjectStore(objectContext, true, true);                
            }
        }

        /// <summary>
        /// Returns the serializer without loading it, so the caller takes ownership of it and
        /// disposes it.
        /// </summary>
        public static IPrmDataSetSerializer GetDataFromServer(PRMServerContext server, Type type, string methodName, params object[] parms)
        {
            return Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, cyviRix.Framework.Interfaces.IPrmDataSetSerializer>((service) =>
                                                            service.GetDataFromServer(type.FullName,
                                                                                      new string[]
                                                                                          {
                                                                                              server.PrmDatabase.Server,
                                                                                              server.PrmDatabase.Database
                                                                                          },
                                                                                      Environment.MachineName,
                                                                                      methodName, parms),
                                                        server.GetURI, CommunicationExceptionEvent);
        }

        /// <summary>
        /// Fetches the string the server's LoadSpreadXml method produces for the type.
        /// </summary>
        public static string LoadSpreadXml(PRMServerContext server, Type type)
        {
            return
                Net.WCFConnectionCache.Invoke<cyviRix.Framework.Interfaces.Client.ISyncTaskManager, string>(
                    (service) =>
                        service.LoadSpreadXml(type.AssemblyQualifiedName, Environment.MachineName),
                    server.GetURI, CommunicationExceptionEvent);
        }
    }

    /// <summary>
    /// Meant for a using block: construction raises BeginningCallToServer and Dispose raises
    /// CompletedCallToServer, so handlers see a matched pair around the enclosed code.
    /// </summary>
    public class CallToServer : IDisposable
    {
        public CallToServer()
        {
            SyncTaskManagerClient.OnBeginningCallToServer();
        }

        public void Dispose()
        {
            SyncTaskManagerClient.OnCompletedCallToServer();
        }
    }
}
