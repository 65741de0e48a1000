using System;
using System.Data;
using System.IO;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>A DataSet in serializable form (its schema and a diffgram, so that row states and original
	/// values travel too), as SqlDataServiceCommon.SaveChangesInDataSet receives it.</summary>
	[Serializable]
	public class DataSetSurrogate
	{
		private readonly string schema;
		private readonly string diffGram;

		public DataSetSurrogate(DataSet ds)
		{
			using (var writer = new StringWriter())
			{
				ds.WriteXmlSchema(writer);
				schema = writer.ToString();
			}
			using (var writer = new StringWriter())
			{
				ds.WriteXml(writer, XmlWriteMode.DiffGram);
				diffGram = writer.ToString();
			}
		}

		public DataSet ConvertToDataSet()
		{
			var ds = new DataSet();
			using (var reader = new StringReader(schema))
			{
				ds.ReadXmlSchema(reader);
			}
			using (var reader = new StringReader(diffGram))
			{
				ds.ReadXml(reader, XmlReadMode.DiffGram);
			}
			return ds;
		}
	}
}
