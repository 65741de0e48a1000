using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class DecryptStringResponseType {
        
        private string decryptedValueField;
        
        /// <remarks/>
        public string DecryptedValue {
            get {
                return this.decryptedValueField;
            }
            set {
                this.decryptedValueField = value;
            }
        }
    }
}
