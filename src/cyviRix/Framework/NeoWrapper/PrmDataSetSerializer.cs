/*
 * Turns a DataSet or an object store's DataSet into a list of per-table serializers, plus its
 * extended properties that can be serialized. It writes them as one custom binary stream through
 * ISerializable and reads them back in the same field order in the deserializing constructor. On
 * the receiving side the tables are loaded into an object store, or into a new DataSet.
 * FillBusinessObjects builds the table list from a data reader instead of a DataSet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;

using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using Neo.Framework.DataStoreKeys;
using Neo.Framework.DataStores;
using Neo.Framework.EntityMap;
using Neo.Framework.PrimengTypes.Common;

using FastSerializer;

using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper {
	[Serializable, DebuggerDisplay("Tables={TableCount}{(changesOnly ? \" ChangesOnly\" : \"\"),nq}{(useBusinessObjects ? \" UseBusinessObjects\" : \"\"),nq}"), DebuggerTypeProxy(typeof(PrmDataSetSerializerDebugView))]
	public class PrmDataSetSerializer : IPrmDataSetSerializer, IDisposable, ISerializable {

		[NonSerialized]
		protected DataSet _ds;
		[NonSerialized]
		protected IObjectStore os;
		[NonSerialized]
		protected List<string> tableNames;
		[NonSerialized]
		protected List<DefaultEntityMapFactory.CacheTableInfo> cachedTableNames;
		[NonSerialized]
		protected long length;

		protected int duration;
		protected bool changesOnly;
		protected bool useBusinessObjects;

		protected PropertyCollection extendedProperties;

		protected List<IPrmDataTableSerializer> tables = new List<IPrmDataTableSerializer>();

		public PrmDataSetSerializer(bool useBusinessObjects = false) {
			this.useBusinessObjects = useBusinessObjects;
		}
		public PrmDataSetSerializer(DataSet ds) {
			this._ds = ds;
			CopyExtendedProperties();
			tableNames = new List<string>();
			cachedTableNames = new List<DefaultEntityMapFactory.CacheTableInfo>();
			GetObjectData();
		}
		public PrmDataSetSerializer(DataSet ds, bool changesOnly) {
			this._ds = ds;
			CopyExtendedProperties();
			tableNames = new List<string>();
			cachedTableNames = new List<DefaultEntityMapFactory.CacheTableInfo>();
			this.changesOnly = changesOnly;
			GetObjectData();
		}
		public PrmDataSetSerializer(IObjectStore os, bool changesOnly = false) {
			this.os = os;
			this._ds = os.DataSet;
			CopyExtendedProperties();
			tableNames = new List<string>();
			cachedTableNames = new List<DefaultEntityMapFactory.CacheTableInfo>();
			this.changesOnly = changesOnly;
			GetObjectData();
		}

		public void AddDataTable(IPrmDataTableSerializer pdts) {
			tables.Add(pdts);
		}
		public IEntityObjectList LoadIntoObjectStore(IObjectStore os, bool removeRowsNotReturned = false, bool markAsLoaded = false) {
			List<String> columnMismatches;
			return LoadIntoObjectStore(os, removeRowsNotReturned, markAsLoaded, out columnMismatches);
		}
		/// <summary>
		/// Existing extended properties on the target set win; only missing keys are added. The
		/// rows are then fed through a PrmSerializerDataReader over this instance, and LoadDataSet
		/// reports the rows it removed and any column mismatches.
		/// </summary>
		public IEntityObjectList LoadIntoObjectStore(IObjectStore os, bool removeRowsNotReturned, bool markAsLoaded, out List<String> columnMismatches) {
			IEntityObjectList removedRowsNotReturned;
			if (extendedProperties != null) {	// reassign any extended properties
				foreach (object key in extendedProperties.Keys) {
					if (!os.DataSet.ExtendedProperties.ContainsKey(key))
						os.DataSet.ExtendedProperties.Add(key, extendedProperties[key]);
				}
			}
			DataRowUtilities.LoadDataSet(os, os.DataSet, new PrmSerializerDataReader(this), removeRowsNotReturned, markAsLoaded, out removedRowsNotReturned, out columnMismatches);
			return removedRowsNotReturned;
		}

		public DataSet LoadIntoNewDataSet() {
			DataSet ds = new DataSet();
			if (extendedProperties != null) {	// reassign any extended properties
				foreach (object key in extendedProperties.Keys) {
					if (!ds.ExtendedProperties.ContainsKey(key))
						ds.ExtendedProperties.Add(key, extendedProperties[key]);
				}
			}
			// Every entry must be a PrmDataTableSerializer, or the cast fails.
			foreach (PrmDataTableSerializer pdts in tables) {
				DataTable dt = pdts.LoadIntoDataTable();
				ds.Tables.Add(dt);
			}
			return ds;
		}

		/// <summary>
		/// Expects pairs of result sets: one with a single row whose first column is the table
		/// name, followed by that table's data rows. A second name row throws.
		/// DbDataStore.GetTableName may split an instruction off the name, and
		/// "DoNotMarkEntityAsLoaded" clears MarkAsLoaded. The loop ends when no result set follows
		/// a table's rows.
		/// </summary>
		public void FillBusinessObjects(IDataReader reader) {
			string tableName;
			string instructions = null;
			while (reader.Read()) {
				tableName = reader.GetString(0);
				if (reader.Read())
					throw new NeoException("There should only be one row in the TableName row for " + tableName);
				reader.NextResult();
				DbDataStore.GetTableName(tableName, ref tableName, ref instructions);
				PrmDataTableSerializer pdts = new PrmDataTableSerializer(tableName, reader);
				pdts.MarkAsLoaded = (instructions != "DoNotMarkEntityAsLoaded");
				while (reader.Read()) {
					object[] rowData = new object[reader.FieldCount];
					reader.GetValues(rowData);
					pdts.AddRow(rowData);
				}
				AddDataTable(pdts);
				if (!reader.NextResult())
					break;
			}
		}

		public bool ChangesOnly { get { return changesOnly; } set { changesOnly = value; } }
		public bool UseBusinessObjects { get { return useBusinessObjects; } set { useBusinessObjects = value; } }
		public int Duration { get { return duration; } set { duration = value; } }

		public List<string> TableNames { get { return tableNames; } }
		public List<DefaultEntityMapFactory.CacheTableInfo> CachedTableNames { get { return cachedTableNames; } }
		public List<IPrmDataTableSerializer> DataTables { get { return tables; } }
		public long Length { get { return length; } }

		/// <summary>
		/// With changesOnly, a table is skipped if it has no rows, or if its serializer holds no
		/// changed rows. A PreCached map is always added to cachedTableNames. Other maps are added
		/// only when they cache objects and the table has cached changes. A table is marked loaded
		/// when the source object store has already loaded its entity.
		/// </summary>
		protected void GetObjectData() {
			int count = 0;
			foreach (DataTable dt in _ds.Tables) {
				if (!changesOnly || dt.Rows.Count > 0) {
					PrmDataTableSerializer pdts = new PrmDataTableSerializer(dt, changesOnly);
					if (!changesOnly || pdts.RowCount > 0) {
						string tableName = dt.TableName;
						tableNames.Add(tableName);
						IEntityMap ma = DefaultEntityMapFactory.SharedInstance.GetMap(tableName, false);
						if (ma != null) {
							if (ma.IsCached == CacheType.PreCached)
								cachedTableNames.Add(new DefaultEntityMapFactory.CacheTableInfo(tableName, pdts.HasCachedDeletedRows));
							else if (ma.HasCachedObjects && pdts.HasCachedChanges)
								cachedTableNames.Add(new DefaultEntityMapFactory.CacheTableInfo(tableName, pdts.HasCachedDeletedRows));
							if (os != null && os.LoadedEntities.Contains(ma))
								pdts.MarkAsLoaded = true;
						}
						tables.Add(pdts);
						count++;
					}
				}
			}
		}

		/// <summary>
		/// Keeps only entries whose value is not an IEntityObjectList, whose key type is
		/// serializable, and whose value is null or of a serializable type, so later writes see
		/// only such entries.
		/// </summary>
		protected void CopyExtendedProperties() {
			extendedProperties = new PropertyCollection();
			foreach (object key in _ds.ExtendedProperties.Keys) {
				object obj = _ds.ExtendedProperties[key];
				if (!(obj is IEntityObjectList)) {
					if (key.GetType().IsSerializable) {
						if (obj == null || obj.GetType().IsSerializable) {
							extendedProperties.Add(key, obj);
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposes the source DataSet as well, so a caller must not keep using a set handed to the
		/// constructor.
		/// </summary>
		public void Dispose() {
			if (_ds != null) {
				_ds.Dispose();
				_ds = null;
			}
			foreach (PrmDataTableSerializer pdts in tables) {
				pdts.Dispose();
			}
		}

		/// <summary>
		/// Reads fields in exactly the order GetObjectData writes them: changesOnly,
		/// useBusinessObjects, duration, property count and pairs, table count and tables. If the
		/// sender stored an exception under "EX:", it is rethrown here. A missing entry is
		/// swallowed by the empty catch and deserialization continues.
		/// </summary>
		public PrmDataSetSerializer(SerializationInfo info, StreamingContext context) {
			Exception serializeException = null;
			try {
				serializeException = info.GetValue("EX:", typeof(Exception)) as Exception;
			}
			catch (Exception) {
			}
			if (serializeException != null)
				throw serializeException;
			using (SerializationReader reader = SerializationReader.GetReader(info)) {
				length = reader.BaseStream.Length;
				changesOnly = reader.ReadBoolean();
				useBusinessObjects = reader.ReadBoolean();
				duration = reader.ReadInt32();
				int count = reader.ReadInt32();
				if (count > 0) {
					extendedProperties = new PropertyCollection();
					for (int x = 0; x < count; x++) {
						object key = reader.ReadObject();
						object value = reader.ReadObject();
						extendedProperties.Add(key, value);
					}
				}
				count = reader.ReadInt32();
				tables = new List<IPrmDataTableSerializer>(count);
				for (int x = 0; x < count; x++) {
					tables.Add(new PrmDataTableSerializer(reader));
				}
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			using (SerializationWriter writer = SerializationWriter.GetWriter()) {
				StringBuilder sb = new StringBuilder("PrmDataSetSerializer:: ").AppendLine();
				Exception serializeException = null;
				((BinaryWriter)writer).Write(changesOnly);
				((BinaryWriter)writer).Write(useBusinessObjects);
				((BinaryWriter)writer).Write(duration);
				if (extendedProperties == null) {
					((BinaryWriter)writer).Write(0);
				}
				else {
					((BinaryWriter)writer).Write(extendedProperties.Count);
					foreach (object key in extendedProperties.Keys) {
						writer.WriteObject(key);
						writer.WriteObject(extendedProperties[key]);
					}
				}
				// Only the table section is guarded. A failure logs each table written so far with
				// its row count, plus the process memory figures. The exception is then stored
				// under "EX:" so the deserializing constructor rethrows it; on success that entry
				// is null.
				try {
					((BinaryWriter)writer).Write(tables.Count);
					foreach (PrmDataTableSerializer pdts in tables) {
						sb.AppendFormat("Table:{0} Rows:{1}{2}", pdts.TableName, pdts.RowCount.ToString(), Environment.NewLine);
						pdts.WriteToStream(writer);
					}
					writer.AddToInfo(info);
				}
				catch (Exception ex) {
					serializeException = ex;
					using (Process process = Process.GetCurrentProcess()) {
						sb.AppendFormat("Virtual:{0} WorkingSet:{1} PeakWorkingSet:{2}{3}", process.VirtualMemorySize64, process.WorkingSet64, process.PeakWorkingSet64, Environment.NewLine);
					}
					Logging.LogException(sb.ToString(), ex);
				}
				info.AddValue("EX:", serializeException);
				// Length reports the stream size for both directions, e.g. for logging transfer
				// size.
				length = writer.BaseStream.Length;
			}
		}

		#region Debugging

		internal int TableCount { get { return tables.Count; } }

		internal class PrmDataSetSerializerDebugView {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			protected PrmDataSetSerializer pdss;

			public PrmDataSetSerializerDebugView(PrmDataSetSerializer pdss) {
				this.pdss = pdss;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public string[] Tables {
				get {
					string[] list = new string[pdss.tables.Count];
					int x = 0;
					foreach (IPrmDataTableSerializer pdts in pdss.tables) {
						list[x++] = pdts.TableName;
					}
					return list;
				}
			}
			public bool UseBusinessObjects { get { return pdss.useBusinessObjects; } }
			public bool ChangesOnly { get { return pdss.changesOnly; } }

			/// <summary>
			/// Cast fails if any entry is not a PrmDataTableSerializer.
			/// </summary>
			public PrmDataTableSerializer[] TableData {
				get {
					PrmDataTableSerializer[] list = new PrmDataTableSerializer[pdss.tables.Count];
					int x = 0;
					foreach (PrmDataTableSerializer pdts in pdss.tables) {
						list[x++] = pdts;
					}
					return list;
				}
			}

			public PropertyCollection ExtendedProperties { get { return pdss.extendedProperties; } }

			/// <summary>
			/// Null when the instance was deserialized.
			/// </summary>
			public string[] CacheTableNames {
				get {
					if (pdss.cachedTableNames == null)
						return null;
					string[] list = new string[pdss.cachedTableNames.Count];
					int x = 0;
					foreach (DefaultEntityMapFactory.CacheTableInfo cti in pdss.cachedTableNames) {
						list[x++] = cti.TableName;
					}
					return list;
				}
			}
		}
		#endregion
	}
}
