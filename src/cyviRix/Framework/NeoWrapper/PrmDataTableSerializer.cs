/*
 * Captures table rows into a compact form that can travel through a FastSerializer stream and be
 * rebuilt later as a DataTable or as entity objects in an object store. Each row keeps its
 * DataRowState and, for modified and deleted rows, its original values. Column layout comes from
 * the entity map when the table is mapped. Otherwise it is kept in a schema string, which is
 * either a standard DataTable XML schema or a "<tableschema" document built from a data reader's
 * schema rows. GetObjectData and the serialization constructor wrap WriteToStream and
 * ReadFromStream, which must keep the same field order.
 */
using Ionic.Zip;

using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;

using Neo.Core;
using Neo.Core.Util;
using Neo.Framework.EntityMap;
using Neo.Framework.Util;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace cyviRix.Framework.NeoWrapper {
	[Serializable]
	[DebuggerDisplay("{TableName,nq} Rows={RowCount}{markAsLoaded ? \" \" + \"Mark as Loaded\" : \"\",nq}{(hasCachedChanges ? \" Cache Changes\" : \"\"),nq}")]
	[DebuggerTypeProxy(typeof(PrmDataTableSerializerDebugView))]
	public class PrmDataTableSerializer : IPrmDataTableSerializer, IDisposable, ISerializable {
		[DebuggerDisplay("{rowState} Count={ItemCount,nq}")]
		[DebuggerTypeProxy(typeof(PrmDataRowSerializerDebugView))]
		internal class PrmDataRowSerializer {
			private DataRowState rowState;
			private object[] itemArray;
			private object[] originalItemArray;

			/// <summary>
			/// A deleted row's current values cannot be read, so for it only the primary key
			/// columns are filled, from the Original version, and every other slot stays null. For
			/// example, a deleted row with three columns and its key at ordinal 0 gives itemArray
			/// {key, null, null}, while originalItemArray holds all three original values.
			/// </summary>
			public PrmDataRowSerializer(DataRow row) {
				this.rowState = row.RowState;
				if (row.RowState != DataRowState.Deleted) {
					this.itemArray = row.ItemArray;
				} else {
					this.itemArray = new object[row.Table.Columns.Count];
					for (int ct = 0; ct < row.Table.PrimaryKey.Length; ct++) {
						itemArray[row.Table.PrimaryKey[ct].Ordinal] = row[row.Table.PrimaryKey[ct], DataRowVersion.Original];
					}
				}
				if (rowState == DataRowState.Deleted || rowState == DataRowState.Modified) {
					int numCols = row.Table.Columns.Count;
					this.originalItemArray = new object[numCols];
					for (int colct = 0; colct < numCols; colct++) {
						this.originalItemArray[colct] = row[colct, DataRowVersion.Original];
					}
				}
			}

			/// <summary>
			/// Used by ReadFromStream to rebuild a row exactly as it was written.
			/// </summary>
			public PrmDataRowSerializer(DataRowState rowState, object[] itemArray, object[] originalItemArray) {
				this.rowState = rowState;
				this.itemArray = itemArray;
				this.originalItemArray = originalItemArray;
			}

			internal DataRowState RowState { get { return rowState; } }
			internal object[] ItemArray { get { return itemArray; } }
			internal object[] OriginalItemArray { get { return originalItemArray; } }

			/// <summary>
			/// Used by AddRow; a row built from raw values is always treated as Unchanged and has
			/// no original values.
			/// </summary>
			internal PrmDataRowSerializer(object[] itemArray) {
				rowState = DataRowState.Unchanged;
				this.itemArray = itemArray;
			}

			/// <summary>
			/// Returns -1 when there is no item array; the debugger display uses this as the count.
			/// </summary>
			internal int ItemCount {
				get {
					if (itemArray != null) {
						return itemArray.Length;
					}
					return -1;
				}
			}

			internal class PrmDataRowSerializerDebugView {
				[DebuggerBrowsable(DebuggerBrowsableState.Never)]
				protected PrmDataRowSerializer pdrs;
				public PrmDataRowSerializerDebugView(PrmDataRowSerializer pdrs) {
					this.pdrs = pdrs;
				}
				private object[] Data { get { return pdrs.itemArray; } }
				private object[] Original { get { return pdrs.originalItemArray; } }
				private DataRowState RowState { get { return pdrs.rowState; } }
			}

			/// <summary>
			/// When original values exist, the row is loaded with them and accepted so they become
			/// its Original version, and the current values are then assigned over them. The if
			/// chain then forces the row state to match the captured one, whatever state the load
			/// left it in. Modified and Added are swapped through AcceptChanges plus SetModified or
			/// SetAdded. Deleted is accepted and then deleted. Unchanged is simply accepted.
			/// </summary>
			internal DataRow GetRow(DataTable table) {
				DataRow row;
				if (originalItemArray != null) {
					row = DataRowUtilities.LoadDataRow(table, originalItemArray);
					row.AcceptChanges();
					row.ItemArray = itemArray;
				} else {
					row = DataRowUtilities.LoadDataRow(table, itemArray);
				}
				// Example: a row captured as Modified that comes back from the load as Added is
				// accepted and marked Modified, so a later update treats it as a change to an
				// existing record.
				if (rowState == DataRowState.Modified && row.RowState == DataRowState.Added) {
					row.AcceptChanges();
					row.SetModified();
				} else if (rowState == DataRowState.Added && row.RowState == DataRowState.Modified) {
					row.AcceptChanges();
					row.SetAdded();
				} else if (rowState == DataRowState.Deleted) {
					row.AcceptChanges();
					row.Delete();
				} else if (rowState == DataRowState.Unchanged) {
					// An InvalidOperationException from AcceptChanges is logged and retried once
					// after yielding the thread; a second failure, or any other exception, is
					// wrapped in a NeoException naming the table.
					try {
						row.AcceptChanges();
					} catch (System.InvalidOperationException ex) {
						Logging.LogMessage(Logging.MyAppLogger, "Received Invalid Operation Exception " + ex.Message + " for table " + table.TableName + ". Retrying");
						System.Threading.Thread.Sleep(0);
						try {
							row.AcceptChanges();
						} catch (Exception ex2) {
							throw new NeoException("Failed to AcceptChanges " + (table == null ? "(unknown)" : table.TableName), ex2);
						}
					} catch (Exception ex) {
						throw new NeoException("Failed to AcceptChanges " + (table == null ? "(unknown)" : table.TableName), ex);
					}
				}
				return row;
			}
		}

		/// <summary>
		/// Rows in capture order; that order is kept through the stream and when rows are replayed.
		/// </summary>
		internal List<PrmDataRowSerializer> rowData;
		/// <summary>
		/// Copied from the source table, and null when it had none; when loading, keys already
		/// present on the target table are kept and not overwritten.
		/// </summary>
		protected System.Data.PropertyCollection extendedProperties;
		private string tableName;
		/// <summary>
		/// Null for tables found in the entity map; otherwise either DataTable XML schema or a
		/// document whose root is "tableschema".
		/// </summary>
		private string schema;
		protected bool hasCachedChanges = false;
		protected bool hasCachedDeletedRows = false;
		protected bool markAsLoaded = false;
		protected bool changesOnly = false;
		protected Int32 duration = 0;
		protected string[] ignoreLargeProperties = null;
		/// <summary>
		/// Built lazily by DataColumns and not serialized, so it is rebuilt from the schema or map
		/// after deserialization.
		/// </summary>
		[NonSerialized]
		protected DataColumn[] dataColumns = null;
		/// <summary>
		/// Byte length of the stream last written by GetObjectData or read by the serialization
		/// constructor; it stays zero otherwise.
		/// </summary>
		[NonSerialized]
		protected long length = 0;

		/// <summary>
		/// No schema is stored, so the table must be in the entity map; DataColumns and
		/// GetDataTable later take the layout from the map.
		/// </summary>
		public PrmDataTableSerializer(String tableName) {
			this.tableName = tableName;
			var eMap = DefaultEntityMapFactory.SharedInstance.GetMap(tableName, false);
			if (eMap == null) {
				throw new DeveloperException("The tableName is not defined in the EntityMap, so you must pass the schema as well");
			}
			rowData = new List<PrmDataRowSerializer>();
		}

		/// <summary>
		/// When the reader's field count differs from the map's column count, the reader's own
		/// schema is stored, and columns then come from it instead of the map. For example,
		/// LargeProperties {"Notes"} and a reader column named "Notes.LargeProperty" give
		/// ignoreLargeProperties {"Notes"}.
		/// </summary>
		public PrmDataTableSerializer(String tableName, IDataReader reader) {
			this.tableName = tableName;
			var eMap = DefaultEntityMapFactory.SharedInstance.GetMap(tableName, false);
			if (eMap == null) {
				throw new DeveloperException("The tableName " + tableName + " is not defined in the EntityMap, so you must pass the schema as well");
			}
			if (reader.FieldCount != eMap.Columns.Length) {
				StoreSchemaTable(reader);
			}
			if (eMap.LargeProperties != null && eMap.LargeProperties.Length > 0) {
				DataTable dt = reader.GetSchemaTable();
				ignoreLargeProperties = dt.Rows
					.Cast<DataRow>()
					.SelectMany(row => eMap.LargeProperties, (row, largeProperty) => new { row, largeProperty })
					.Where(a => (string)a.row["ColumnName"] == a.largeProperty + ".LargeProperty")
					.Select(a => a.largeProperty)
					.ToArray();
			}
			rowData = new List<PrmDataRowSerializer>();
		}

		/// <summary>
		/// For result sets without a mapped name: index 2 gives the table name "Table2", and the
		/// schema always comes from the reader.
		/// </summary>
		public PrmDataTableSerializer(IDataReader reader, int index) {
			this.tableName = "Table" + index.ToString();
			StoreSchemaTable(reader);
			rowData = new List<PrmDataRowSerializer>();
		}

		/// <summary>
		/// Detached rows are always skipped. With changesOnly, Unchanged rows are skipped as well.
		/// The two cache flags are only set for mapped tables, and each is no longer checked once
		/// it is true.
		/// </summary>
		public PrmDataTableSerializer(DataTable dt, bool changesOnly = false) {
			rowData = new List<PrmDataRowSerializer>();
			this.changesOnly = changesOnly;
			this.tableName = dt.TableName;
			var eMap = DefaultEntityMapFactory.SharedInstance.GetMap(dt.TableName, false);
			if (eMap == null) {
				using (StringWriter sw = new StringWriter()) {
					dt.WriteXmlSchema(sw);
					schema = sw.GetStringBuilder().ToString();
				}
			}

			if (dt.ExtendedProperties.Count > 0) {
				extendedProperties = new System.Data.PropertyCollection();
				foreach (object o in dt.ExtendedProperties.Keys) {
					extendedProperties.Add(o, dt.ExtendedProperties[o]);
				}
			}
			foreach (DataRow row in dt.Rows) {
				if (changesOnly && row.RowState == DataRowState.Unchanged) {
					continue;
				}
				//sometimes calculated rows and columns bind to the datatable and add themselves, therefore we should ignore
				//these rows or else we'll get a constraint exception
				if (row.RowState == DataRowState.Detached) {
					continue;
				}
				rowData.Add(new PrmDataRowSerializer(row));
				// Set when the map caches primitives and at least one captured row is deleted.
				if (eMap != null && !hasCachedDeletedRows && eMap.IsCached == CacheType.Primitives && row.RowState == DataRowState.Deleted) {
					hasCachedDeletedRows = true;
				}
				// Set when any captured row's primary key identifies an object held in the map's
				// object cache.
				if (eMap != null && eMap.HasCachedObjects && !hasCachedChanges) {
					object[] pkValues = (object[])DataRowUtilities.GetPrimaryKeyValues(row);
					if (eMap.IsObjectCached(new ObjectId(eMap.TableName, (object)pkValues))) {
						hasCachedChanges = true;
					}
				}
			}
		}

		/// <summary>
		/// The values are stored as given and are not checked against the column count.
		/// </summary>
		public void AddRow(object[] row) {
			PrmDataRowSerializer prm = new PrmDataRowSerializer(row);
			rowData.Add(prm);
		}

		/// <summary>
		/// For a mapped table the store's own DataTable receives the rows. The markAsLoaded
		/// parameter, not the MarkAsLoaded property, decides whether the store marks the map as
		/// loaded. Each replayed row is turned into an entity through GetObjectForRow, and the
		/// entity is collected only when returnResults is true; otherwise the method returns null.
		/// </summary>
		public IEntityObjectList LoadIntoObjectStore(IObjectStore os, bool returnResults = false, bool markAsLoaded = false) {
			DataTable dt = GetDataTable(os);
			IEntityMap eMap = DefaultEntityMapFactory.SharedInstance.GetMap(dt.TableName, false);

			if (extendedProperties != null) {
				foreach (object o in extendedProperties.Keys) {
					if (!dt.ExtendedProperties.ContainsKey(o)) {
						dt.ExtendedProperties.Add(o, extendedProperties[o]);
					}
				}
			}

			if (markAsLoaded) {
				os.MarkAsLoaded(eMap);
			}
			IEntityObjectList eol = returnResults ? eMap.CreateEntityList(null) : null;
			// Returning the results will clone the underlying objects - and if the object already
			// exists in the object store it still could take a trip to the database - so when we're not looking
			// for the entity objects there is no reason to get them
			if (rowData != null) {
				foreach (PrmDataRowSerializer prm in rowData) {
					DataRow dr = prm.GetRow(dt);
					IEntityObject eo = os.GetObjectForRow(dr);
					if (eol != null) {
						eol.Add(eo);
					}
				}
			}
			return eol;
		}

		/// <summary>
		/// Builds a fresh table each call; GetRow adds each row to the table itself, so its return
		/// value is not needed here.
		/// </summary>
		public System.Data.DataTable LoadIntoDataTable() {
			DataTable dt = GetDataTable(null);
			if (extendedProperties != null) {
				foreach (object o in extendedProperties.Keys) {
					if (!dt.ExtendedProperties.ContainsKey(o)) {
						dt.ExtendedProperties.Add(o, extendedProperties[o]);
					}
				}
			}

			foreach (PrmDataRowSerializer prm in rowData) {
				DataRow dr = prm.GetRow(dt);
			}
			return dt;
		}

		/// <summary>
		/// Returns the current values only; an index outside 0..RowCount-1 throws from the list.
		/// </summary>
		public object[] GetRowData(int index) {
			return rowData[index].ItemArray;
		}

		public string GetName(int i) {
			return DataColumns[i].ColumnName;
		}

		/// <summary>
		/// Exact, case-sensitive comparison of names; returns -1 when no column has that name.
		/// </summary>
		public int GetOrdinal(string name) {
			DataColumn[] columns = DataColumns;
			for (int ct = 0; ct < columns.Length; ct++) {
				if (columns[ct].ColumnName == name) {
					return ct;
				}
			}
			return -1;
		}

		public Type GetFieldType(int i) {
			return DataColumns[i].DataType;
		}

		public int FieldCount {
			get {
				return DataColumns.Length;
			}
		}

		/// <summary>
		/// Builds the columns of a provider-style schema table. When a "tableschema" document is
		/// stored, every attribute of each column element fills the schema column of the same name,
		/// so each attribute name must match one of these columns. Otherwise only name, type,
		/// ordinal, nullability and read-only are filled from DataColumns.
		/// </summary>
		public DataTable GetSchemaTable() {
			DataTable dt = new DataTable();
			dt.TableName = "SchemaTable";
			DataColumn dc = new DataColumn("ColumnName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("ColumnOrdinal", typeof(Int32));
			dt.Columns.Add(dc);
			dc = new DataColumn("ColumnSize", typeof(Int32));
			dt.Columns.Add(dc);
			dc = new DataColumn("NumericPrecision", typeof(Int16));
			dt.Columns.Add(dc);
			dc = new DataColumn("NumericScale", typeof(Int16));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsUnique", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsKey", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("BaseServerName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("BaseCatalogName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("BaseColumnName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("BaseSchemaName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("BaseTableName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("DataType", typeof(Type));
			dt.Columns.Add(dc);
			dc = new DataColumn("AllowDBNull", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("ProviderType", typeof(Int32));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsAliased", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsExpression", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsIdentity", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsAutoIncrement", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsRowVersion", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsHidden", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsLong", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsReadOnly", typeof(Boolean));
			dt.Columns.Add(dc);
			dc = new DataColumn("ProviderSpecificDataType", typeof(Type));
			dt.Columns.Add(dc);
			dc = new DataColumn("DataTypeName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("XmlSchemaCollectionDatabase", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("XmlSchemaCollectionOwningSchema", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("XmlSchemaCollectionName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("UdtAssemblyQualifiedName", typeof(String));
			dt.Columns.Add(dc);
			dc = new DataColumn("NonVersionedProviderType", typeof(Int32));
			dt.Columns.Add(dc);
			dc = new DataColumn("IsColumnSet", typeof(Boolean));
			dt.Columns.Add(dc);

			if (!String.IsNullOrEmpty(schema) && schema.StartsWith("<tableschema")) {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(schema);

				List<DataColumn> columns = new List<DataColumn>();
				foreach (XmlElement columnNode in doc.SelectNodes("./tableschema/column")) {
					DataRow row = dt.NewRow();
					foreach (XmlAttribute attribute in columnNode.Attributes) {
						string v = columnNode.GetAttribute(attribute.Name);
						// Attribute text is converted to the target schema column's type, for
						// example the text of ColumnSize to Int32.
						object ov = ObjectHelper.ConvertType(v, dt.Columns[attribute.Name].DataType);
						row[attribute.Name] = ov;
					}
					dt.Rows.Add(row);
				}
			} else {
				// Ordinals follow the position in DataColumns, starting at 0.
				int index = 0;
				foreach (DataColumn column in DataColumns) {
					DataRow row = dt.NewRow();
					row["ColumnName"] = column.ColumnName;
					row["DataType"] = column.DataType;
					row["ColumnOrdinal"] = index++;
					row["AllowDBNull"] = column.AllowDBNull;
					row["IsReadOnly"] = column.ReadOnly;
					dt.Rows.Add(row);
				}
			}

			return dt;
		}

		public bool ChangesOnly {
			get {
				return changesOnly;
			}
		}

		public int RowCount {
			get {
				return rowData.Count;
			}
		}

		public string TableName {
			get {
				return tableName;
			}
		}

		public bool HasCachedChanges {
			get {
				return hasCachedChanges;
			}
		}

		public bool HasCachedDeletedRows {
			get {
				return hasCachedDeletedRows;
			}
		}

		public string Schema {
			get {
				return schema;
			}
		}

		public bool MarkAsLoaded {
			get {
				return markAsLoaded;
			}
			set {
				markAsLoaded = value;
			}
		}

		public Int32 Duration {
			get {
				return duration;
			}
			set {
				duration = value;
			}
		}

		/// <summary>
		/// Columns come from the first source available: a stored "tableschema" document, then a
		/// stored DataTable XML schema, then the entity map. The result is null if none of these
		/// applies, and it is cached until the object is deserialized again.
		/// </summary>
		public DataColumn[] DataColumns {
			get {
				if (dataColumns == null) {
					if (!String.IsNullOrEmpty(schema)) {
						if (schema.StartsWith("<tableschema")) {
							//this is a schema table we loaded from the reader
							XmlDocument doc = new XmlDocument();
							doc.LoadXml(schema);
							XmlNodeList nodes = doc.SelectNodes("./tableschema/column");

							dataColumns = new DataColumn[nodes.Count];
							int pos = 0;
							foreach (XmlElement node in nodes) {
								DataColumn dc = new DataColumn();
								var columnNameAttribute = node.GetAttribute("ColumnName");
								dc.ColumnName = columnNameAttribute;
								dc.DataType = XmlUtil.GetAttributeValue<Type>(node, "DataType");
								// A missing AllowDBNull attribute defaults to false; MaxLength is
								// set only for string columns, from ColumnSize.
								dc.AllowDBNull = XmlUtil.GetAttributeValue<bool>(node, "AllowDBNull", false);
								if (dc.DataType == typeof(String)) {
									dc.MaxLength = XmlUtil.GetAttributeValue<int>(node, "ColumnSize");
								}
								dataColumns[pos++] = dc;
							}
						} else {
							using (StringReader sr = new StringReader(schema)) {
								DataTable dtSchema = new DataTable();
								dtSchema.ReadXmlSchema(sr);
								dataColumns = new DataColumn[dtSchema.Columns.Count];
								dtSchema.Columns.CopyTo(dataColumns, 0);
								dtSchema.Constraints.Clear();	// free the columns, so that a reader can add them to its table
								dtSchema.Columns.Clear();
							}
						}
					} else if (!String.IsNullOrEmpty(tableName)) {
						// AllowDBNull is the inverse of the map's IsRequired, and string columns
						// take their maximum length from the map.
						IEntityMap eMap = DefaultEntityMapFactory.SharedInstance.GetMap(tableName, false);
						if (eMap != null) {
							dataColumns = new DataColumn[eMap.Columns.Length];
							for (int ct = 0; ct < dataColumns.Length; ct++) {
								string columnName = eMap.Columns[ct];
								DataColumn dc = new DataColumn(columnName);
								dc.DataType = eMap.GetPropertyType(columnName);
								if (dc.DataType == typeof(String)) {
									dc.MaxLength = eMap.GetPropertyMaxSize(columnName);
								}
								dc.AllowDBNull = !eMap.IsRequired(columnName);
								dataColumns[ct] = dc;
							}
						}
					}
				}
				return dataColumns;
			}
		}

		public long Length {
			get {
				return length;
			}
		}

		public string[] IgnoreLargeProperties {
			get {
				return ignoreLargeProperties;
			}
		}

		/// <summary>
		/// Mapped tables use the store's table when a store is given, and otherwise a new table
		/// whose schema the map fills in. Unmapped tables always get a new table, which is attached
		/// to the store's DataSet when there is one. Its columns are built from the schema string,
		/// which must be set in that case.
		/// </summary>
		protected DataTable GetDataTable(IObjectStore os) {
			DataTable dt;
			var eMap = NeoUtil.GetMap(this.TableName, false);
			if (eMap != null) {
				if (os == null) {
					dt = new DataTable();
					dt.TableName = TableName;
					eMap.UpdateSchema(dt, SchemaUpdate.Persist);
				} else {
					dt = os.GetDataTable(TableName);
				}
			} else {
				dt = new DataTable();
				dt.TableName = TableName;
				if (os != null) {
					os.DataSet.Tables.Add(dt);
				}

				if (schema.StartsWith("<tableschema")) {
					//this is a schema table we loaded from the reader
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(schema);

					List<DataColumn> primaryKeyColumns = new List<DataColumn>();
					foreach (XmlElement node in doc.SelectNodes("./tableschema/column")) {
						DataColumn dc = dt.Columns.Add();
						dc.ColumnName = node.GetAttribute("ColumnName");
						dc.DataType = XmlUtil.GetAttributeValue<Type>(node, "DataType");
						dc.AllowDBNull = XmlUtil.GetAttributeValue<bool>(node, "AllowDBNull", false);
						if (dc.DataType == typeof(String)) {
							dc.MaxLength = XmlUtil.GetAttributeValue<int>(node, "ColumnSize");
						}
						// Columns whose IsKey attribute is true form the primary key in document
						// order; if none are true the key is empty.
						var isKey = XmlUtil.GetAttributeValue<bool>(node, "IsKey", false);
						if (isKey) {
							primaryKeyColumns.Add(dc);
						}
					}
					dt.PrimaryKey = primaryKeyColumns.ToArray();
				} else {
					using (StringReader sr = new StringReader(schema)) {
						dt.ReadXmlSchema(sr);
					}
				}

			}
			return dt;
		}

		/// <summary>
		/// Each row of the reader's schema table becomes one "column" element under a "tableschema"
		/// root. DataColumns, GetDataTable and GetSchemaTable later parse this string.
		/// </summary>
		protected void StoreSchemaTable(IDataReader reader) {
			DataTable dt = reader.GetSchemaTable();

			XmlDocument doc = new XmlDocument();
			XmlElement rootNode = doc.CreateElement("tableschema");
			doc.AppendChild(rootNode);
			foreach (DataRow dr in dt.Rows) {
				XmlElement node = doc.CreateElement("column");
				DataRowUtilities.RowToXmlElement(node, dr, false);
				rootNode.AppendChild(node);
			}
			schema = doc.OuterXml;
		}

		/// <summary>
		/// No resources are held, so there is nothing to release.
		/// </summary>
		public void Dispose() {

		}

		public PrmDataTableSerializer(FastSerializer.SerializationReader sr) {
			ReadFromStream(sr);
		}

		/// <summary>
		/// If the writer stored an exception under "EX:", it is rethrown here and nothing is read.
		/// A failed lookup of that value is ignored, and reading then goes on from the stored
		/// payload.
		/// </summary>
		public PrmDataTableSerializer(System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context) {

			Exception exception = null;
			try {
				exception = info.GetValue("EX:", typeof(Exception)) as Exception;
			} catch (Exception) {
			}
			if (exception != null) {
				throw exception;
			}
			FastSerializer.SerializationReader reader = FastSerializer.SerializationReader.GetReader(info);
			length = reader.BaseStream.Length;
			ReadFromStream(reader);
		}

		/// <summary>
		/// A failure while writing is not thrown. It is stored under "EX:", null on success, so the
		/// deserializing side rethrows it.
		/// </summary>
		public void GetObjectData(SerializationInfo info,
		   StreamingContext context) {
			using (FastSerializer.SerializationWriter writer = FastSerializer.SerializationWriter.GetWriter()) {
				Exception ex = null;
				try {
					WriteToStream(writer);
					writer.AddToInfo(info);
				} catch (Exception e) {
					ex = e;
				}
				info.AddValue("EX:", ex);
				length = writer.BaseStream.Length;
			}
		}

		/// <summary>
		/// Layout: table name, schema, duration and row count. Each row then writes its state as
		/// Int16, the original-data flag and the item count, followed by values interleaved per
		/// column. Extended properties follow as a count and key/value pairs, then ignored large
		/// properties as a count and names, then four flags. For example, a modified row with two
		/// columns writes state, true, 2, cur0, orig0, cur1, orig1. ReadFromStream must read in the
		/// same order.
		/// </summary>
		public void WriteToStream(FastSerializer.SerializationWriter sw) {
			try {
				sw.Write(this.TableName);
				sw.Write(this.schema);
				sw.Write(this.duration);
				sw.Write(this.rowData.Count);
				foreach (PrmDataRowSerializer prm in this.rowData) {
					sw.Write((Int16)prm.RowState);
					bool hasOriginalData = (prm.OriginalItemArray != null);
					sw.Write(hasOriginalData);
					// ItemArray must be non-null, and OriginalItemArray, when present, must have
					// at least as many entries.
					sw.Write(prm.ItemArray.Length);
					for (int ct = 0; ct < prm.ItemArray.Length; ct++) {
						sw.WriteObject(prm.ItemArray[ct]);
						if (hasOriginalData) {
							sw.WriteObject(prm.OriginalItemArray[ct]);
						}
					}
				}
				if (this.extendedProperties == null) {
					sw.Write(0);
				} else {
					sw.Write(this.extendedProperties.Count);
					foreach (object o in this.extendedProperties.Keys) {
						sw.WriteObject(o);
						sw.WriteObject(this.extendedProperties[o]);
					}
				}
				if (ignoreLargeProperties == null) {
					sw.Write(0);
				} else {
					sw.Write(this.ignoreLargeProperties.Length);
					foreach (string name in this.ignoreLargeProperties) {
						sw.WriteObject(name);
					}
				}
				sw.Write(this.markAsLoaded);
				sw.Write(this.changesOnly);
				sw.Write(this.hasCachedChanges);
				sw.Write(this.hasCachedDeletedRows);
			} catch (Exception ex) {
				// The message records the table, row count and process virtual memory size; it is
				// logged and then thrown wrapping the original exception.
				string msg = String.Format("PrmDataTableSerializer.WriteToStream - Table:{0} Rows:{1} Memory:{2}", TableName, rowData.Count.ToString(), Process.GetCurrentProcess().VirtualMemorySize64);
				Logging.LogException(msg, ex);
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// Reads fields in exactly the order WriteToStream writes them. A count of zero leaves
		/// extendedProperties or ignoreLargeProperties null, matching what was written for null.
		/// </summary>
		protected void ReadFromStream(FastSerializer.SerializationReader sr) {
			this.tableName = sr.ReadString();
			this.schema = sr.ReadString();
			this.duration = sr.ReadInt32();
			int rowCount = sr.ReadInt32();
			this.rowData = new List<PrmDataRowSerializer>(rowCount);
			for (int ct = 0; ct < rowCount; ct++) {
				DataRowState rowState = (DataRowState)sr.ReadInt16();
				bool hasOriginalData = sr.ReadBoolean();
				int icount = sr.ReadInt32();
				object[] itemArray = new object[icount];
				object[] originalItemArray = (hasOriginalData ? new object[icount] : null);
				for (int jct = 0; jct < icount; jct++) {
					itemArray[jct] = sr.ReadObject();
					if (hasOriginalData) {
						originalItemArray[jct] = sr.ReadObject();
					}
				}

				this.rowData.Add(new PrmDataRowSerializer(rowState, itemArray, originalItemArray));
			}
			int count = sr.ReadInt32();
			if (count > 0) {
				extendedProperties = new System.Data.PropertyCollection();
				for (int ct = 0; ct < count; ct++) {
					extendedProperties.Add(sr.ReadObject(), sr.ReadObject());
				}
			}
			count = sr.ReadInt32();
			if (count > 0) {
				ignoreLargeProperties = new string[count];
				for (int ct = 0; ct < count; ct++) {
					ignoreLargeProperties[ct] = sr.ReadString();
				}
			}
			markAsLoaded = sr.ReadBoolean();
			changesOnly = sr.ReadBoolean();
			hasCachedChanges = sr.ReadBoolean();
			hasCachedDeletedRows = sr.ReadBoolean();
		}

		/// <summary>
		/// Shown in the debugger instead of the serializer's raw fields.
		/// </summary>
		internal class PrmDataTableSerializerDebugView {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			protected PrmDataTableSerializer pdts;
			public PrmDataTableSerializerDebugView(PrmDataTableSerializer pdts) {
				this.pdts = pdts;
			}
			public bool MarkAsLoaded { get { return pdts.markAsLoaded; } }
			public bool ChangesOnly { get { return pdts.changesOnly; } }
			public string[] IngnoredLargeProperties { get { return pdts.ignoreLargeProperties; } }
			/// <summary>
			/// Copies the row list into an array so the debugger can expand each row through its
			/// own debug view.
			/// </summary>
			public object[] Rows { get { PrmDataRowSerializer[] result = new PrmDataRowSerializer[pdts.rowData.Count]; int ct = 0; foreach (PrmDataRowSerializer prm in pdts.rowData) { result[ct++] = prm; } return result; } }
			public System.Data.PropertyCollection ExtendedProperties { get { return pdts.extendedProperties; } }
		}
	}
}
