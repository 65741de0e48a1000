[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetReceiptRequestType {
    
    private int idField;
    
    private string uIDField;
    
    private string recipientEnumTextField;
    
    public int ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    public string UID {
        get {
            return this.uIDField;
        }
        set {
            this.uIDField = value;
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
