using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class ApplyPaymentToDralanoResponseType {
        
        private bool isSuccessField;
        
        private string depositUidField;
        
        /// <remarks/>
        public bool IsSuccess {
            get {
                return this.isSuccessField;
            }
            set {
                this.isSuccessField = value;
            }
        }
        
        /// <remarks/>
        public string DepositUid {
            get {
                return this.depositUidField;
            }
            set {
                this.depositUidField = value;
            }
        }
    }    
}
