using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class CreateSettlementBatchSelectiveResponseType {
        
        private string batchOpenField;
        
        private string batchCloseField;
        
        private int batchTransCountField;
        
        private decimal batchNetAmountField;
        
        private string codeField;
        
        private string resultTextField;
        
        private int batchNumField;
        
        private string txLockField;
        
        private int batchLogIDField;
        
        private int remainingUnsettledField;
        
        /// <remarks/>
        public string BatchOpen {
            get {
                return this.batchOpenField;
            }
            set {
                this.batchOpenField = value;
            }
        }
        
        /// <remarks/>
        public string BatchClose {
            get {
                return this.batchCloseField;
            }
            set {
                this.batchCloseField = value;
            }
        }
        
        /// <remarks/>
        public int BatchTransCount {
            get {
                return this.batchTransCountField;
            }
            set {
                this.batchTransCountField = value;
            }
        }
        
        /// <remarks/>
        public decimal BatchNetAmount {
            get {
                return this.batchNetAmountField;
            }
            set {
                this.batchNetAmountField = value;
            }
        }
        
        /// <remarks/>
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        public string ResultText {
            get {
                return this.resultTextField;
            }
            set {
                this.resultTextField = value;
            }
        }
        
        /// <remarks/>
        public int BatchNum {
            get {
                return this.batchNumField;
            }
            set {
                this.batchNumField = value;
            }
        }
        
        /// <remarks/>
        public string TxLock {
            get {
                return this.txLockField;
            }
            set {
                this.txLockField = value;
            }
        }
        
        /// <remarks/>
        public int BatchLogID {
            get {
                return this.batchLogIDField;
            }
            set {
                this.batchLogIDField = value;
            }
        }
        
        /// <remarks/>
        public int RemainingUnsettled {
            get {
                return this.remainingUnsettledField;
            }
            set {
                this.remainingUnsettledField = value;
            }
        }
    }
}
