using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class TransactionVoidResponseType {
        
        private string depositUidField;
        
        private int txIDField;
        
        /// <remarks/>
        public string DepositUid {
            get {
                return this.depositUidField;
            }
            set {
                this.depositUidField = value;
            }
        }
        
        /// <remarks/>
        public int TxID {
            get {
                return this.txIDField;
            }
            set {
                this.txIDField = value;
            }
        }
    }
}
