using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class BatchSettleLogResponseType {
        
        private int idField;
        
        private int batchNOField;
        
        private decimal batchAmtField;
        
        private int batchRecsField;
        
        private string txLOCKField;
        
        private System.DateTime createdOnField;
        
        private System.DateTime finishedOnField;
        
        private string createdByField;
        
        private int merchIDField;
        
        private string settleRespField;
        
        private string codeField;
        
        private string batchOpenField;
        
        private string batchCloseField;
        
        private int releasedField;
        
        /// <remarks/>
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int BatchNO {
            get {
                return this.batchNOField;
            }
            set {
                this.batchNOField = value;
            }
        }
        
        /// <remarks/>
        public decimal BatchAmt {
            get {
                return this.batchAmtField;
            }
            set {
                this.batchAmtField = value;
            }
        }
        
        /// <remarks/>
        public int BatchRecs {
            get {
                return this.batchRecsField;
            }
            set {
                this.batchRecsField = value;
            }
        }
        
        /// <remarks/>
        public string TxLOCK {
            get {
                return this.txLOCKField;
            }
            set {
                this.txLOCKField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreatedOn {
            get {
                return this.createdOnField;
            }
            set {
                this.createdOnField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime FinishedOn {
            get {
                return this.finishedOnField;
            }
            set {
                this.finishedOnField = value;
            }
        }
        
        /// <remarks/>
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
            }
        }
        
        /// <remarks/>
        public int MerchID {
            get {
                return this.merchIDField;
            }
            set {
                this.merchIDField = value;
            }
        }
        
        /// <remarks/>
        public string SettleResp {
            get {
                return this.settleRespField;
            }
            set {
                this.settleRespField = value;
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
        public int Released {
            get {
                return this.releasedField;
            }
            set {
                this.releasedField = value;
            }
        }
    }
}
