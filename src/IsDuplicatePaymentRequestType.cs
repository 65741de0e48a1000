[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class IsDuplicatePaymentRequestType {
    
    private int txIDField;
    
    public int TxID {
        get {
            return this.txIDField;
        }
        set {
            this.txIDField = value;
        }
    }
}
