/*
 * Describes one SQL Server database by server and database name and hands out object contexts for
 * it. It is built either from the two names, with port fixed at the SQL Server default 1433, or
 * from a connection string. The untyped GetObjectContext registers an unaudited server runtime
 * context around context creation when no ServerRuntimeContext is current. ConnectString is built
 * once and then kept. CommonDatabase reads the name of a companion database from the
 * ListProductParameter table through one of these object contexts.
 */
using System;
using System.Linq;
using cyviRix.Framework.DB;
using Neo.Core;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using Neo.Extensions;

namespace cyviRix.Framework.Context
{
	[Serializable]
	public class DBContext : ServerContext, IDBContext
	{
		protected string _connectString;
		public DBContext(string dbServer, string db)
			: base(dbServer, 1433)
		{
			this.Database = db;
		}
		public DBContext(string connectionString)
			: base(string.Empty, 1433) {
			// Only DataSource and InitialCatalog are kept from the string; ConnectString is later
			// rebuilt from these two values through SqlLib.
			var connectionBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
			Server = connectionBuilder.DataSource;
			Database = connectionBuilder.InitialCatalog;
			_connectString = null;
		}

		public virtual T GetObjectContext<T>(string applicationComponent, bool performSecurityChecks = true) where T : ObjectContext 
		{
			return ObjectContextFactory.CreateServerObjectContext<T>(Server, Database, applicationComponent);
		}

		public virtual ObjectContext GetObjectContext(string applicationComponent, bool performSecurityChecks = true) {
			if (ServerRuntimeContext.CurrentRuntimeContext == null) {
				// We are using this to mask the audit when performing certain system ops that
				// do not really need to be audited. This should only be done where NO user input
				// is involved, and the functionality is pretty much READONLY
				ServerRuntimeContext.RuntimeContextDelegate += new ServerRuntimeContextDelegate(CreateUnauditedRuntimeContext);
				var context = ObjectContextFactory.CreateServerObjectContext(this, applicationComponent, Environment.MachineName, Guid.Empty, null).NoAudit();
				// The delegate is removed right after the context is created, so only that
				// creation sees the unaudited context.
				ServerRuntimeContext.RuntimeContextDelegate -= new ServerRuntimeContextDelegate(CreateUnauditedRuntimeContext);
				return context;
			}
			return ObjectContextFactory.CreateServerObjectContext<ObjectContext>(Server, Database, applicationComponent);
		}

		internal static ServerRuntimeContext CreateUnauditedRuntimeContext()
		{
			return new ServerRuntimeContext();
		}

		public string ConnectString
		{
			get
			{
				// Stored after the first build; changing Server or Database afterwards does not
				// refresh it.
				if (_connectString == null)
				{
					_connectString = SqlLib.GetConnectionString(Server, Database, "DBContext");
				}
				return _connectString;
			}
		}
		public string Database
		{
			get;
			set;
		}
		public string DBContextString
		{
			get
			{
				return string.Format("Server={0};Database={1};", Server, Database);
			}
		}
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public string CommonDatabase
		{
			get
			{
				// Returned unchanged when Database is null or empty, and no query is run.
				string commonDatabase = "CommonUnknown";
				if (!string.IsNullOrEmpty(Database))
				{
					using (ObjectContext context = GetObjectContext("DBContext::CommonDatabase", false))
					{
						string commonDb = (string)context.ExecuteScalar(new Neo.Database.DataStoreCommand("select StringValue from ListProductParameter where ParameterName = 'CommonDatabase' "));
						// Fallback example: Database "Clinic" with no parameter value gives
						// "Clinic_Drug".
						if (string.IsNullOrEmpty(commonDb))
						{
							commonDatabase = Database + "_Drug";
							return commonDatabase;
						}
						commonDatabase = commonDb;
					}
				}
				return commonDatabase;
			}
		}
	}
}
