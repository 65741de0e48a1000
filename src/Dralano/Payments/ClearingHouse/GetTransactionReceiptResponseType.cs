using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class GetTransactionReceiptResponseType {
        
        private string receiptHtmlField;
        
        /// <remarks/>
        public string ReceiptHtml {
            get {
                return this.receiptHtmlField;
            }
            set {
                this.receiptHtmlField = value;
            }
        }
    }
}
