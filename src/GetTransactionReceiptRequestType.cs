[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetTransactionReceiptRequestType {
    
    private int txIDField;
    
    private string recipientEnumTextField;
    
    public int TxID {
        get {
            return this.txIDField;
        }
        set {
            this.txIDField = value;
        }
    }
    
    public string RecipientEnumText {
        get {
            return this.recipientEnumTextField;
        }
        set {
            this.recipientEnumTextField = value;
        }
    }
}
