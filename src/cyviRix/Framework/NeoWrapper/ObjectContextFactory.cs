using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;
using Neo.Core;

namespace cyviRix.Framework.NeoWrapper {
    /// <summary>
    /// Use this class to create an ObjectContext which utilizes a cache.
    /// The caller of CreateChildContextCache should *NEVER* Dispose this object. Instead the caller should only call Save() on it.
    /// Allow the garbage collector to take the object when it is no longer in scope.
    /// </summary>
    public static class ObjectContextFactory {
        #region Events and event handlers

        private static void objectContext_Disposed(object sender, EventArgs e) {
            ObjectContext objContext = sender as ObjectContext;
            resourceTracker.DisposeResource(objContext);
            lock (objectContextCacheLock) {
                if (ReferenceEquals(objContext, objectContextCache)) {
                    objectContextCache = null;
                }
            }
            objContext.Disposed -= new EventHandler(objectContext_Disposed);
        }
        #endregion

        public static T TrackObjectContext<T>(T objectContext, string caller)
            where T : ObjectContext {
            objectContext.Disposed += objectContext_Disposed;

            string name;
            var fn = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("PRMFormName")) as string;
            if (string.IsNullOrEmpty(fn)) {
                name = string.Format("class:{0}", caller);
            }
            else {
                name = string.Format("form:{0} - class:{1}", fn, caller);
            }

            var stackTrace = new StackTrace(true).ToString();

            resourceTracker.AddResource(name, stackTrace, objectContext);

            return objectContext;
        }

        /// <summary>
        /// This allows the caller to create an ObjectContext that is "savable" or "read-only"
        /// Make sure and call Dispose on this object.
        /// </summary>
        /// <param name="parentContext"></param>
        /// <returns></returns>
        public static ObjectContext CreateChildContext(ObjectContext parentContext, string caller) {
            return ObjectContextFactory.TrackObjectContext(new ObjectContext(parentContext, false), caller);
        }

        /// <summary>
        /// Create a copy of the ObjectContext. This may be needed when you need to utilize an ObjectContext on a background thread and don't
        /// want to worry about synchronization issues with the context being modified or disposed within multiple threads.
        /// </summary>
        public static ObjectContext CreateChildContextCopy(ObjectContext parentContext, string caller) {
            return ObjectContextFactory.TrackObjectContext(new ObjectContext(parentContext, true), caller);
        }

        /// <summary>
        /// This allows the caller to create an ObjectContextCache
        /// The caller of this function *MUST NOT* Dispose this object  
        /// Actually the caller can Dispose this object, but it better update
        /// any resources that are using this resource as well.
        /// </summary>
        /// <param name="parentContext"></param>
        /// <returns></returns>
        public static ObjectContextCache CreateChildContextCache(ObjectContext parentContext) {
            //Caches have to be non-savable, so always create them as such.
            return new ObjectContextCache(parentContext);
        }

        /// <summary>
        /// Create a default ObjectContext with caller set to the current executing function.
        /// </summary>
        /// <returns></returns>
        public static ObjectContext CreateDefaultObjectContext(IContext server) {
            var caller = "";

            StackFrame stackFrame = new StackFrame(1);
            caller = stackFrame.GetMethod().Name;
            if (caller == ".ctor")
                caller = stackFrame.GetMethod().DeclaringType.Name;

            return CreateDefaultObjectContext(server, caller);
        }

        /// <summary>
        /// Create a default read-write ObjectContext.
        /// The caller must call Dispose on this ObjectContext    
        /// </summary>
        public static ObjectContext CreateDefaultObjectContext(IContext server, string caller) {
            IClientRuntimeContext runtimeContext = null;
            PRMServerContext prmServerContext = server as PRMServerContext;

            if (prmServerContext == null) {
                runtimeContext = server as IClientRuntimeContext;
                if (runtimeContext == null) {
                    throw new DeveloperException("The context must either be a PRMServerContext or IClientRuntimeContext, it was " + server.GetType().FullName);
                }
                prmServerContext = runtimeContext.Server;
            }

            if (string.IsNullOrEmpty(prmServerContext.PrmDatabase.Database)) {
                return null;
            }

            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("PRMServerContext");
            Thread.SetData(slot, server);
            IRemoteFrontEndDbDataStore dataStore = NeoUtil.CreateClientFrontEndDbDataStore(prmServerContext);

            ObjectContext objContext = new ObjectContext(dataStore);

            dataStore.ObjectContextHashCode = objContext.GetHashCode();
            return ObjectContextFactory.TrackObjectContext(objContext, caller);
        }

        /// <summary>
        /// Create a default read-only ObjectContextCache with the caller set to the current executing function.
        /// </summary>
        /// <returns></returns>
        public static ObjectContextCache CreateDefaultObjectContextCache(IContext context) {
            var caller = "";

            StackFrame stackFrame = new StackFrame(1);
            caller = stackFrame.GetMethod().Name;
            if (caller == ".ctor")
                caller = stackFrame.GetMethod().DeclaringType.Name;

            return CreateDefaultObjectContextCache(context, caller);
        }

        /// <summary>
        /// Create a default read-only ObjectContextCache.
        /// The caller of this function *MUST NOT* Dispose this object  
        /// Actually the caller can Dispose this object, but it better update
        /// any resources that are using this resource as well.
        /// </summary>
        /// This option should NOT be used on pooled ObjectContextCache
        /// but instead should use CreateChildContextCache
        public static ObjectContextCache CreateDefaultObjectContextCache(IContext server, string caller) {
            IClientRuntimeContext runtimeContext = server as IClientRuntimeContext;
            if (runtimeContext == null) {
                throw new DeveloperException("The context must be an IClientRuntimeContext, it was " + server.GetType().FullName);
            }

            if (string.IsNullOrEmpty(runtimeContext.Server.PrmDatabase.Database)) {
                return null;
            }

            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("PRMServerContext");
            Thread.SetData(slot, server);

            lock (objectContextCacheLock) {
                if (StaticObjectContextCache) {
                    if (objectContextCache != null) {
                        return objectContextCache;
                    }
                    else {
                        caller = "StaticObjectContextCache";
                    }
                }

                IRemoteFrontEndDbDataStore dataStore = NeoUtil.CreateClientFrontEndDbDataStore(runtimeContext.Server);

                ObjectContextCache ocCache = new ObjectContextCache(dataStore);

                if (StaticObjectContextCache) {
                    objectContextCache = ocCache;
                }

                return ObjectContextFactory.TrackObjectContext(ocCache, caller);
            }
        }

        public static ObjectContext CreateServerObjectContext(string dbServer, string db, string applicationComponent) {
            return CreateServerObjectContext<ObjectContext>(dbServer, db, applicationComponent);
        }

        /// <summary>
        /// Create a default read-write ObjectContextCache that is only valid in the AppServer process.
        /// The caller must call Dispose on this ObjectContext   
        /// </summary>
        public static T CreateServerObjectContext<T>(string dbServer, string db, string applicationComponent)
            where T : ObjectContext {
            if (ServerRuntimeContext.CurrentRuntimeContext == null) {
                throw new ApplicationException("The CurrentRuntimeContext must be a PRMServerContext in order to create a ServerObjectContext. This can only be called when running in the PRM AppServer process.");
            }

            string CallbackUri = null;

            string uri = SecurityManager.GetConnectedUri();
            if (!string.IsNullOrEmpty(uri)) {
                // This client is running in the AppServer process, set the CallbackUri to be a special value known to be the AppServer
                CallbackUri = "server/" + uri;
            }

            var userUid = DataStoreContext.GetDefaultUserUid();

            var appServerAuditor = CircularDependencyCompositionRootFactory.GetCompositionRoot().GetInstance<IAppServerAuditor>();

            DBContext dbContext = new DBContext(dbServer, db);
            return CreateServerObjectContext<T>(dbContext, applicationComponent, CallbackUri, userUid, appServerAuditor);
        }

        internal static ObjectContext CreateServerObjectContext(IDBContext dbContext, string applicationComponent, string clientMachineName, Guid userUid, IAppServerAuditor appServerAuditor) {
            return CreateServerObjectContext<ObjectContext>(dbContext, applicationComponent, clientMachineName, userUid, appServerAuditor);
        }

        /// <summary>
        /// This function assumes the caller is on the AppServer process.
        /// </summary>
        internal static T CreateServerObjectContext<T>(IDBContext dbContext, string applicationComponent, string clientMachineName, Guid userUid, IAppServerAuditor appServerAuditor)
            where T : ObjectContext {
            if (ServerRuntimeContext.CurrentRuntimeContext == null) {
                throw new ApplicationException(
                    "The CurrentRuntimeContext must be a PRMServerContext in order to create a ServerObjectContext. This can only be called when running in the PRM AppServer process.");
            }

            int dbPort = dbContext.Port;
            string dbServer = dbContext.Server;
            string db = dbContext.Database;

            string callbackUri = clientMachineName ?? "server/" + DataStoreContext.GetDefaultClientMachineName();


            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("PRMServerContext");
            Thread.SetData(slot, new PRMServerContext(string.Empty, dbPort, dbServer, db, false));

            IFrontEndDbDataStore dataStore = NeoUtil.CreateServerFrontEndDbDataStore(appServerAuditor, callbackUri, dbServer, db, userUid);

            T objectContext;
            if (typeof(T) == typeof(ObjectContextCache)) {
                objectContext = new ObjectContextCache(dataStore) as T;
            }
            else {
                objectContext = new ObjectContext(dataStore) as T;
            }

            return ObjectContextFactory.TrackObjectContext(objectContext, applicationComponent);
        }

        private static ResourceTracker<ObjectContext> resourceTracker = new ResourceTracker<ObjectContext>("ObjectContext", true);
        private static ObjectContextCache objectContextCache;    //!! This must never be used if there can be more than one db connection at any one time (e.g. web server host)
        private static readonly object objectContextCacheLock = new object();

        public static ResourceTracker<ObjectContext> ResourceTracker {
            get {
                return ObjectContextFactory.resourceTracker;
            }
        }

        public static bool StaticObjectContextCache {
            get {
                return staticObjectContextCache;
            }
            set {
                staticObjectContextCache = value;
            }
        }
        private static bool staticObjectContextCache;
    }
}
