/*
 * Keeps a read-only object context that remembers the results of earlier queries and hands them
 * back instead of fetching again. Each query is recorded as a FetchSpecificationCompareClass key,
 * holding a fetch specification, a stored procedure name and parameters, mapped to its result list
 * in loadedQueries. Every fetch method first scans the keys under a lock on that dictionary, using
 * Compare to find a match. On a miss it calls the base ObjectContext outside the lock and then
 * adds a new key. ClearCache drops keys and can also remove their loaded tables, and Clone copies
 * the key map into a new context over a cloned data store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Neo.Core;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.NeoWrapper {
    /// <summary>
    /// Read-only wrapper: results found in loadedQueries are returned without going back to the
    /// data store.
    /// </summary>
    public class ObjectContextCache : ObjectContext {
        /// <summary>
        /// Key to result list; a null value means the result is rebuilt from the fetch
        /// specification through GetObjectsInternalProcessing on each hit. The key type defines no
        /// Equals or GetHashCode, so entries are found by scanning the keys with Compare rather
        /// than by dictionary lookup. Every access locks this dictionary.
        /// </summary>
        protected Dictionary<FetchSpecificationCompareClass, IEntityObjectList> loadedQueries;

        public ObjectContextCache(IDataStore aDataStore)
            : base(aDataStore) {
            this.loadedQueries = new Dictionary<FetchSpecificationCompareClass, IEntityObjectList>();
            // Set here so any instance, including one made by Clone, starts read-only.
            this.ReadOnly = true;
        }

        #region FetchSpecificationCompareClass Inner Class
        ///<summary>
        /// A caching compare class for comparing the cached queries.
        ///</summary>
        public class FetchSpecificationCompareClass {
            /// <summary>
            /// Key for a plain fetch specification query; storedProcedure and parameters stay null.
            /// </summary>
            public FetchSpecificationCompareClass(IFetchSpecification fs) {
                this.fs = fs;
            }

            public FetchSpecificationCompareClass(IFetchSpecification fs, string storedProcedure, object[] parameters) {
                this.fs = fs;
                this.storedProcedure = storedProcedure;
                this.parameters = parameters;
            }

            /// <summary>
            /// Key for a stored procedure call alone; fs stays null, so EntityMap must not be read
            /// on such a key.
            /// </summary>
            public FetchSpecificationCompareClass(string storedProcedure, object[] parameters) {
                this.storedProcedure = storedProcedure;
                this.parameters = parameters;
            }

            public IEntityMap EntityMap {
                get {
                    return this.fs.EntityMap;
                }
            }

            public IFetchSpecification FetchSpecification {
                get {
                    return this.fs;
                }
            }

            public string StoredProcedure {
                get {
                    return this.storedProcedure;
                }
            }

            /// <summary>
            /// A key matches only if fs presence, entity map, procedure name, fs.Equals and every
            /// parameter agree. For example, a key made from ("proc", [1, "a"]) matches a call with
            /// ("proc", [1, "a"]) because the boxed 1 and the string compare equal with Equals, but
            /// not ("proc", [1]), which fails the length check.
            /// </summary>
            public bool Compare(IFetchSpecification fs, string storedProcedure, object[] parameters) {
                if (fs == null && this.fs != null) {
                    return false;
                }
                if (fs != null && this.fs == null) {
                    return false;
                }
                // Entity maps are compared by reference, not by value.
                if ((fs != null && this.fs != null) && this.fs.EntityMap != fs.EntityMap) {
                    return false;
                }
                // String == compares contents, and two null names also count as equal.
                if (this.storedProcedure != storedProcedure) {
                    return false;
                }
                if ((fs != null && this.fs != null) && !this.fs.Equals(fs)) {
                    return false;
                }
                // A null parameter array matches only another null array; an empty array and null
                // do not match.
                if (this.parameters != null && parameters == null
                    || this.parameters == null && parameters != null) {
                    return false;
                }
                if (this.parameters == null && parameters == null) {
                    return true;
                }
                if (this.parameters.Length != parameters.Length) {
                    return false;
                }
                // Element by element with Equals, so both arrays must list their values in the
                // same order.
                for (int i = 0; i < this.parameters.Length; i++) {
                    if (this.parameters[i] != null && parameters[i] == null
                        || this.parameters[i] == null && parameters[i] != null) {
                        return false;
                    }
                    if (this.parameters[i] != null && parameters[i] != null
                        && !this.parameters[i].Equals(parameters[i])) {
                        return false;
                    }
                }
                return true;
            }

            protected IFetchSpecification fs;
            protected string storedProcedure;
            protected object[] parameters;
        }

        #endregion

        /// <summary>
        /// The new context starts with the same cached queries; the dictionary is copied, but the
        /// cached lists themselves are shared with this context.
        /// </summary>
        public ObjectContextCache Clone() {
            Dictionary<FetchSpecificationCompareClass, IEntityObjectList> queriesCopy;
            lock (this.loadedQueries) {
                // Copied under the lock so a concurrent Add cannot change the dictionary while it
                // is being read.
                queriesCopy = new Dictionary<FetchSpecificationCompareClass, IEntityObjectList>(this.loadedQueries);
            }
            lock (this.objectTable) {
                // The data store must implement ICloneable, or this cast throws
                // InvalidCastException.
                IDataStore dataStoreClone = (IDataStore)((ICloneable)this.dataStore).Clone();
                ObjectContextCache cloneObject = new ObjectContextCache(dataStoreClone);

                // Row data from this context is merged into the clone unless its cloned data store
                // is itself an ObjectContextCache.
                if (!(dataStoreClone is ObjectContextCache)) {
                    cloneObject.MergeData(this.dataSet, false, true);
                }

                // Replaces the empty dictionary created by the constructor.
                cloneObject.loadedQueries = queriesCopy;
                return cloneObject;
            }
        }

        /// <summary>
        /// Routes the base GetObjects overloads through the cache, so a caller holding this as an
        /// ObjectContext still gets cached results.
        /// </summary>
        public override IEntityObjectList<T> GetObjects<T>(IFetchSpecification fetchSpec) {
            return this.FetchEntityList<T>(fetchSpec, false, GetObjectsRules.Both);
        }

        public override IEntityObjectList<T> GetObjects<T>(IFetchSpecification fetchSpec, bool removeRowsNotReturned, GetObjectsRules localAndServer) {
            return this.FetchEntityList<T>(fetchSpec, removeRowsNotReturned, localAndServer);
        }

        public IEntityObjectList<T> FetchEntityList<T>(string storedProcedure, params object[] parameters)
            where T : IEntityObject {
            // Only keys with no fetch specification match here. The cached list is cast to
            // IEntityObjectList<T>, so repeated calls with the same procedure and parameters have
            // to ask for the same T.
            lock (this.loadedQueries) {
                foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                    if (key.Compare(null, storedProcedure, parameters)) {
                        IEntityObjectList<T> list = (IEntityObjectList<T>)this.loadedQueries[key];

                        // A key whose stored list is null does not count as a hit here; the loop
                        // moves on and may end with a new fetch.
                        if (list != null) {
                            return list;
                        }
                    }
                }
            }

            // The fetch runs outside the lock, so other threads can still read the cache during
            // the call.
            IEntityObjectList<T> entities = (IEntityObjectList<T>)base.FetchEntityList(storedProcedure, false, parameters);

            lock (this.loadedQueries) {
                this.loadedQueries.Add(new FetchSpecificationCompareClass(storedProcedure, parameters), entities);
            }

            return entities;
        }

        public T FetchEntityObject<T>(string storedProcedure, params object[] parameters)
            where T : IEntityObject {
            lock (this.loadedQueries) {
                foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                    if (key.Compare(null, storedProcedure, parameters)) {
                        IEntityObjectList<T> list = (IEntityObjectList<T>)this.loadedQueries[key];

                        if (list != null) {
                            // Returns the first entity, or default(T) when the cached list is
                            // empty.
                            return (list.Count >= 1
                                ? list[0]
                                : default(T));
                        }
                    }
                }
            }

            IEntityObjectList<T> entities = (IEntityObjectList<T>)base.FetchEntityList(storedProcedure, false, parameters);

            lock (this.loadedQueries) {
                this.loadedQueries.Add(new FetchSpecificationCompareClass(storedProcedure, parameters), entities);
            }

            return (entities.Count >= 1) ? entities[0] : default(T);
        }

        /// <summary>
        /// A convenience method that copies FetchEntityList(FetchSpecification fs)
        /// </summary>
        public IEntityObjectList<T> FetchEntityList<T>(Type type, string qualifierFormat, params object[] parameters)
            where T : IEntityObject {
            // The qualifier is built from the format string and parameters, and the call then goes
            // through the cached fetch specification overload with default options.
            FetchSpecification fs = new FetchSpecification(type);

            fs.Qualifier = Qualifier.Format(qualifierFormat, parameters);

            return FetchEntityList<T>(fs, false, GetObjectsRules.Both);
        }

        public IEntityObjectList<T> FetchEntityList<T>(IFetchSpecification fetchSpecification, bool removeRowsNotReturned = false, GetObjectsRules localAndServer = GetObjectsRules.Both)
            where T : IEntityObject {
            lock (this.loadedQueries) {
                foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                    // Passing null name and parameters means only keys created without a stored
                    // procedure can match.
                    if (key.Compare(fetchSpecification, null, null)) {
                        IEntityObjectList<T> list = (IEntityObjectList<T>)this.loadedQueries[key];

                        // A null entry is rebuilt from the fetch specification instead of being
                        // returned as null.
                        if (list == null) {
                            return (IEntityObjectList<T>)this.GetObjectsInternalProcessing(fetchSpecification);
                        }

                        return list;
                    }
                }
            }

            // removeRowsNotReturned and localAndServer only take effect on a miss; a cache hit
            // ignores them.
            IEntityObjectList<T> entities = base.GetObjects<T>(fetchSpecification, removeRowsNotReturned, localAndServer);

            lock (this.loadedQueries) {
                this.loadedQueries.Add(new FetchSpecificationCompareClass(fetchSpecification, null, null), entities);
            }

            return entities;
        }

        public async Task<IEntityObjectList<T>> FetchEntityListAsync<T>(IFetchSpecification fetchSpecification, bool removeRowsNotReturned = false, GetObjectsRules localAndServer = GetObjectsRules.Both)
            where T : IEntityObject {
            //First check the cache in memory, do this on a background thread
            IEntityObjectList<T> list = await Task.Run(() => {
                // The lookup runs on a thread-pool thread, so the caller does not block on the
                // lock while other threads hold it.
                lock (this.loadedQueries) {
                    foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                        if (key.Compare(fetchSpecification, null, null)) {
                            IEntityObjectList<T> list2 = (IEntityObjectList<T>)this.loadedQueries[key];

                            if (list2 == null) {
                                return (IEntityObjectList<T>)this.GetObjectsInternalProcessing(fetchSpecification);
                            }

                            return list2;
                        }
                    }
                }
                // null tells the awaiting code that no key matched, and it then fetches from the
                // server.
                return null;
            });

            //If the cache didn't have the query then go get it from the server
            if (list == null) {
                // The fetch is awaited outside any lock.
                list = await ((IObjectContextAsync)this).GetObjectsAsync<T>(fetchSpecification, removeRowsNotReturned, localAndServer, -1);

                //Finally update the cache
                lock (this.loadedQueries) {
                    // Adding happens after the await, under the lock again.
                    this.loadedQueries.Add(new FetchSpecificationCompareClass(fetchSpecification, null, null), list);
                }
            }

            return list;
        }

        /// <summary>
        /// Look for entities in the cache, if found return them, otherwise go to the server and cache the results
        /// </summary>
        public IEntityObject FetchEntityObject(IFetchSpecification fetchSpecification) {
            IEntityObjectList<IEntityObject> entities = this.FetchEntityList<IEntityObject>(fetchSpecification, false, GetObjectsRules.Both);

            // Zero rows gives null, and more than one throws, even when the list comes from the
            // cache.
            if (entities.Count == 0) {
                return null;
            }
            if (entities.Count > 1) {
                throw new ApplicationException("More than one item was returned and only one was expected");
            }

            return entities[0];
        }

        /// <summary>
        /// Look for entities in the cache, if found return them, otherwise go to the server and cache the results
        /// </summary>
        public IEntityObjectList<T> FetchEntityList<T>(IFetchSpecification fetchSpecification, string storedProcedure, params object[] parms)
            where T : IEntityObject {
            // With no procedure name the query skips the cache completely: nothing is looked up
            // and nothing is stored.
            if (string.IsNullOrEmpty(storedProcedure)) {
                return base.GetObjects<T>(fetchSpecification);
            }

            lock (this.loadedQueries) {
                foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                    // All three parts take part in the match, so the same specification with
                    // different parameters is cached as a separate entry.
                    if (key.Compare(fetchSpecification, storedProcedure, parms)) {
                        IEntityObjectList<T> list = (IEntityObjectList<T>)this.loadedQueries[key];

                        // Entries stored without joins hold null, so they reach this branch and
                        // are rebuilt on every hit.
                        if (list == null) {
                            return (IEntityObjectList<T>)this.GetObjectsInternalProcessing(fetchSpecification);
                        }

                        return list;
                    }
                }
            }

            IEntityObjectList<T> entities;

            if (!string.IsNullOrEmpty(storedProcedure)) {
                // The return value of the procedure call is not used; the list handed back comes
                // from GetObjectsInternalProcessing on fetchSpecification.
                base.FetchEntityList(storedProcedure, parms);
                entities = (IEntityObjectList<T>)this.GetObjectsInternalProcessing(fetchSpecification);
            }
            else {
                entities = base.GetObjects<T>(fetchSpecification);
            }

            lock (this.loadedQueries) {
                // fetchSpecification must not be null here, because Joins is read from it.
                if (fetchSpecification.Joins != null && fetchSpecification.Joins.Length > 0) {
                    this.loadedQueries.Add(new FetchSpecificationCompareClass(fetchSpecification, storedProcedure, parms), entities);
                }
                else {
                    // Without joins only the key is kept, with a null list, and later hits rebuild
                    // the result from the fetch specification.
                    this.loadedQueries.Add(new FetchSpecificationCompareClass(fetchSpecification, storedProcedure, parms), null);
                }
            }

            return entities;
        }

        public IEntityObject FetchEntityObject(FetchSpecification fetchSpecification, string storedProcedure, params object[] parms) {
            IEntityObjectList<IEntityObject> entities = this.FetchEntityList<IEntityObject>(fetchSpecification, storedProcedure, parms);

            if (entities.Count == 0) {
                return null;
            }
            if (entities.Count > 1) {
                throw new ApplicationException("More than one item was returned and only one was expected");
            }

            return entities[0];
        }

        /// <summary>
        /// Remove some specific businessObjects from cache, or remove them all
        /// </summary>
        /// <param name="businessObjects">The table name of the business object to remove from all caches. If none then
        /// all cache entries are cleared.</param>
        public void ClearCache(bool removeAllObjects, params string[] businessObjects) {
            // With no table names, every key is dropped, including keys for stored procedures
            // alone.
            if (businessObjects == null || businessObjects.Length == 0) {
                lock (this.loadedQueries) {
                    if (removeAllObjects) {
                        // RemoveTable runs once per key that has a fetch specification, so a table
                        // shared by several keys is removed more than once.
                        foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                            if (key.FetchSpecification != null) {
                                this.RemoveTable(key.FetchSpecification.EntityMap.TableName, false);
                            }
                        }
                    }
                    this.loadedQueries.Clear();
                }
            }
            else {
                foreach (string service in businessObjects) {
                    // Matches are collected first and removed afterwards, because changing the
                    // dictionary while enumerating its Keys throws InvalidOperationException.
                    List<FetchSpecificationCompareClass> removeQueryKeyList = new List<FetchSpecificationCompareClass>();
                    lock (this.loadedQueries) {
                        foreach (FetchSpecificationCompareClass key in this.loadedQueries.Keys) {
                            if (key.FetchSpecification != null && key.EntityMap.TableName == service) {
                                removeQueryKeyList.Add(key);
                            }
                        }

                        // Keys made only from a stored procedure have no fetch specification and
                        // are never removed by name.
                        foreach (FetchSpecificationCompareClass removeQueryKey in removeQueryKeyList) {
                            this.loadedQueries.Remove(removeQueryKey);
                        }
                    }
                    // For example, ClearCache(false, "Orders") forgets the queries on that table
                    // but keeps its loaded rows, while true also removes the table; RemoveTable
                    // runs outside the lock.
                    if (removeAllObjects) {
                        this.RemoveTable(service, false);
                    }
                }
            }
        }

        public override void Dispose() {
            // While the factory's static cache flag is set, base disposal is skipped for every
            // instance of this class, not only for the shared one.
            if (!ObjectContextFactory.StaticObjectContextCache) {
                base.Dispose();
            }
        }

        protected override IEntityObjectList GetObjectsInternalProcessing(IFetchSpecification fetchSpec) {
            // Wraps the base call in a PerformanceTrace labelled with the fetch specification's
            // text; the result is passed through unchanged.
            using (new PerformanceTrace("GetObjectsInternalProcessing: " + fetchSpec)) {
                return base.GetObjectsInternalProcessing(fetchSpec);
            }
        }
    }
}
