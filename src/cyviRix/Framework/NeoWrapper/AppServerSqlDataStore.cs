using System;
using System.Data;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>The data store of an ObjectContext created in the AppServer process: it calls the data service in process
	/// (AppServerSqlDataService) instead of over WCF.</summary>
	internal class AppServerSqlDataStore : FrontEndSqlDatastore
	{
		static readonly PrmTracing traceAppServerDataStore = new PrmTracing("AppServerDataStore");

		public AppServerSqlDataStore(string clientMachineName, string dbServer, string db,
		                             IFrontEndSqlDataService sqlDataService, Guid userUid)
			: base(clientMachineName, dbServer, db, traceAppServerDataStore, sqlDataService, userUid)
		{
		}

		public override object Clone()
		{
			var clone = new AppServerSqlDataStore(this.clientMachineName, this.DatabaseServer, this.Database,
			                                      this.sqlDataService, this.userUid);

			if (this.extendedProperties != null)
			{
				clone.extendedProperties = new PropertyCollection();
				foreach (var key in extendedProperties.Keys)
				{
					clone.extendedProperties[key] = extendedProperties[key];
				}
			}

			return clone;
		}
	}
}
