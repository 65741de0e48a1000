/*
 * Holds a master server and an optional cache server and decides which one is used. The
 * master-only constructor leaves CacheServer null and IsCached false. SiteMasterServer and
 * IsSiteToSite are plain settable values with no effect on that choice.
 */
using System;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
	[Serializable]
	public class PRMServerPairContext : IPRMServerPairContext
	{
		public PRMServerPairContext(PRMServerContext cacheServer, PRMServerContext masterServer, bool isCached)
		{
			CacheServer = cacheServer;
			MasterServer = masterServer;
			IsCached = isCached;
		}
		public PRMServerPairContext(PRMServerContext cacheServer, PRMServerContext masterServer, bool isCached, bool replicationVersionCheck)
			: this(cacheServer, masterServer, isCached)
		{
			// Only this constructor sets ReplicationVersionCheck; the others leave it false.
			this.ReplicationVersionCheck = replicationVersionCheck;
		}
		public PRMServerPairContext(PRMServerContext masterServer)
		{
			MasterServer = masterServer;
		}

		#region IPRMServerPairContext Members
		public PRMServerContext CacheServer
		{
			get;
			private set;
		}

		public PRMServerContext MasterServer
		{
			get;
			set;
		}

		public PRMServerContext SiteMasterServer
		{
			get;
			set;
		}

		public PRMServerContext Server
		{
			get
			{
				// Example: IsCached true with CacheServer null falls back to MasterServer.
				if (IsCached == true && CacheServer != null)
				{
					return CacheServer;
				}
				else
				{
					return MasterServer;
				}
			}
		}
		public bool ReplicationVersionCheck
		{
			get;
			private set;
		}

		public bool IsCached
		{
			get;
			private set;
		}

		public bool IsSiteToSite
		{
			get;
			set;
		}
		#endregion
	}
}
