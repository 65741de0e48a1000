using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class GetEnumQuerySelectionsResponseType {
        
        private string enumTextField;
        
        private int enumValueField;
        
        /// <remarks/>
        public string EnumText {
            get {
                return this.enumTextField;
            }
            set {
                this.enumTextField = value;
            }
        }
        
        /// <remarks/>
        public int EnumValue {
            get {
                return this.enumValueField;
            }
            set {
                this.enumValueField = value;
            }
        }
    }
}
