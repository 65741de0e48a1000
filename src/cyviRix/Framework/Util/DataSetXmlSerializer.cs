/*
 * Turns DataRows and entity objects into XML elements in which each non-null column becomes an
 * attribute. DateTime values are converted to local time and written in the sortable "s" pattern,
 * yyyy-MM-ddTHH:mm:ss, with no offset. The enumeration and table methods create a fresh
 * XmlDocument holding one root element and append one element per row. GetXmlSerializedDataRow
 * recurses through the table's child and parent relations, nesting related rows inside their row's
 * element until serializationDepth runs out.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using Neo.Core;

namespace cyviRix.Framework.Util
{
    public class DataSetXmlSerializer
    {
        public bool OmitNullAttributes = true;

        /// <summary>
        /// Serializes one entity's row without relations; the element is named after the entity's
        /// runtime type and created in doc but not appended to it, so the caller places it.
        /// </summary>
        public static XmlElement SerializeEntityObject(IEntityObject eo, XmlDocument doc)
        {
            DataRow _dr = eo.Row;
            XmlElement _xeDr = doc.CreateElement(eo.GetType().Name);
            foreach (DataColumn _dc in _dr.Table.Columns)
            {
                // Only columns that are non-null in the Current row version become attributes, so
                // a null column leaves no attribute rather than an empty one.
                if (!_dr.IsNull(_dc, DataRowVersion.Current))
                {
                    var _dcValue = "";
                    if (_dr[_dc].GetType() == typeof (DateTime))
                    {
                        DateTime time = (DateTime) _dr[_dc];
                        // ToLocalTime treats values of Unspecified kind as UTC, so such stored
                        // values shift by the machine's offset.
                        time = time.ToLocalTime();
                        _dcValue = time.ToString("s");
                    }
                    else
                    {
                        _dcValue = _dr[_dc].ToString();
                    }
                    _xeDr.SetAttribute(_dc.ColumnName, _dcValue);
                }
            }
            return _xeDr;
        }

        /// <summary>
        /// Passing null for the item name makes each row element take its table's name.
        /// </summary>
        public XmlElement GetXmlSerializedEnumeration(IEnumerable enumeration, string RootNodeName,
                                                      int serializationDepth)
        {
            return GetXmlSerializedEnumeration(enumeration, RootNodeName, null, serializationDepth);
        }

        public XmlElement GetXmlSerializedEnumeration(IEnumerable enumeration, string RootNodeName, string ItemNodeName,
                                                      int serializationDepth)
        {
            var _doc = new XmlDocument();
            // The root name is concatenated into markup, so it must be a valid XML name or LoadXml
            // throws.
            _doc.LoadXml("<" + RootNodeName + "/>");
            foreach (object row in enumeration)
            {
                XmlNode _xeDr = null;
                // Items that are neither DataRow nor IEntityObject leave _xeDr null and are
                // silently dropped, as are deleted rows, for which the row method returns null.
                if (row is DataRow)
                    _xeDr = GetXmlSerializedDataRow((DataRow) row, _doc, serializationDepth,
                                                                             ItemNodeName);
                if (row is IEntityObject)
                    _xeDr = GetXmlSerializedDataRow(((IEntityObject) row).Row, _doc,
                                                                             serializationDepth, ItemNodeName);
                if (_xeDr != null)
                    _doc.DocumentElement.AppendChild(_xeDr);
            }
            return _doc.DocumentElement;

        }

        public XmlElement GetXmlSerializedDataTable(DataTable dt, int serializationDepth)
        {
            var _doc = new XmlDocument();
            // Root is the table name plus "s", for example a table "Order" gives <Orders/>, with
            // one child element per row not in the Deleted state.
            _doc.LoadXml("<" + dt.TableName + "s/>");
            foreach (DataRow dr in dt.Rows)
            {
                XmlNode _xeDr = GetXmlSerializedDataRow(dr, _doc, serializationDepth, null);
                if (_xeDr != null)
                    _doc.DocumentElement.AppendChild(_xeDr);
            }
            return _doc.DocumentElement;
        }

        public XmlNode GetXmlSerializedDataRow(DataRow dr, XmlDocument parentDocument, int serializationDepth,
                                               string ItemNodeName)
        {
            return GetXmlSerializedDataRow(dr, null, parentDocument, serializationDepth, ItemNodeName);
        }

        /// <summary>
        /// Recursive core: parentDr is the row this call was reached from, and it is excluded when
        /// walking relations so one hop does not immediately nest the same row back inside itself.
        /// </summary>
        public XmlNode GetXmlSerializedDataRow(DataRow dr, DataRow parentDr, XmlDocument parentDocument,
                                               int serializationDepth, string ItemNodeName)
        {
            var _drState = dr.RowState;
            // A deleted row's current values cannot be read, so it is returned as null before any
            // column access.
            if (_drState.Equals(DataRowState.Deleted))
                return null;

            if (ItemNodeName == null)
                ItemNodeName = dr.Table.TableName;

            var _xeDr =
                (XmlElement) parentDocument.CreateNode(XmlNodeType.Element, ItemNodeName, null);
            XmlAttribute _xaItem = null;
            foreach (DataColumn _dc in dr.Table.Columns)
            {
                if (!dr.IsNull(_dc))
                {
                    _xaItem = parentDocument.CreateAttribute(_dc.ColumnName);
                    if (dr[_dc].GetType() == typeof (DateTime))
                    {
                        XmlAttribute attribute = _xaItem;
                        DateTime time = (DateTime) dr[_dc];
                        time = time.ToLocalTime();
                        attribute.Value = time.ToString("s");
                    }
                    else
                    {
                        _xaItem.Value = dr[_dc].ToString();
                    }
                    _xeDr.Attributes.Append(_xaItem);
                }
            }
            XmlElement _xeDrChild = null;
            // Depth 0 emits attributes only. For example, depth 2 on an order row nests its line
            // rows at depth 1, and each line nests its product row at depth 0, but not the order
            // again, since that order is the line's parentDr.
            if (serializationDepth > 0)
            {
                foreach (DataRelation _drTable in dr.Table.ChildRelations)
                {
                    // Relations from a table to itself are not followed in either direction.
                    if (_drTable.ChildTable != dr.Table)
                    {

                        foreach (var childRow in dr.GetChildRows(_drTable))
                        {
                            DataRow _drRow = childRow;
                            // Only the immediate caller's row is excluded; longer cycles between
                            // rows are bounded solely by the depth counter.
                            if (_drRow != parentDr)
                            {
                                _xeDrChild =
                                    (XmlElement) GetXmlSerializedDataRow(_drRow, dr, parentDocument,
                                                                         serializationDepth - 1, null);
                                if (_xeDrChild != null)
                                    _xeDr.AppendChild(_xeDrChild);
                            }
                        }
                    }
                }
                // Parent rows are nested as child elements too, so in the output nesting reflects
                // the path of traversal rather than the direction of each relation.
                foreach (DataRelation _drTable in dr.Table.ParentRelations)
                {
                    if (_drTable.ParentTable != dr.Table)
                    {
                        foreach (var parentRow in dr.GetParentRows(_drTable))
                        {
                            DataRow _drRow = parentRow;
                            if (_drRow != parentDr)
                            {
                                _xeDrChild =
                                    (XmlElement) GetXmlSerializedDataRow(_drRow, dr, parentDocument,
                                                                         serializationDepth - 1, null);
                                if (_xeDrChild != null)
                                    _xeDr.AppendChild(_xeDrChild);
                            }
                        }
                    }
                }
            }
            return _xeDr;
        }
    }
}
