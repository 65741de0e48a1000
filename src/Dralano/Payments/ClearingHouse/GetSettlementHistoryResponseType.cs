using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/ResponseSchema.xsd")]
	public partial class GetSettlementHistoryResponseType
	{

		private int numRecordsField;

		private BatchSettleLogResponseType[] batchSettleLogField;

		/// <remarks/>
		public int NumRecords
		{
			get
			{
				return this.numRecordsField;
			}
			set
			{
				this.numRecordsField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("BatchSettleLog")]
		public BatchSettleLogResponseType[] BatchSettleLog
		{
			get
			{
				return this.batchSettleLogField;
			}
			set
			{
				this.batchSettleLogField = value;
			}
		}
	}
}
