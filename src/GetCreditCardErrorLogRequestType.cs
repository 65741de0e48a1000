[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetCreditCardErrorLogRequestType {
    
    private string errorLogUidField;
    
    public string ErrorLogUid {
        get {
            return this.errorLogUidField;
        }
        set {
            this.errorLogUidField = value;
        }
    }
}
