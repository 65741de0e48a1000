using System.Xml.Serialization;
using Dralano.Payments.ClearingHouse;

namespace Dralano.Payments.ClearingHouse
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/ResponseSchema.xsd")]
	public partial class GetSettlementHistoryDetailResponseType
	{

		private int numRecordsField;

		private TransactionLogResponseType[] transactionLogField;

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
		[System.Xml.Serialization.XmlElementAttribute("TransactionLog")]
		public TransactionLogResponseType[] TransactionLog
		{
			get
			{
				return this.transactionLogField;
			}
			set
			{
				this.transactionLogField = value;
			}
		}
	}
}
