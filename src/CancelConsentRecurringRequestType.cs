[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class CancelConsentRecurringRequestType {
    
    private int consentIDField;
    
    public int ConsentID {
        get {
            return this.consentIDField;
        }
        set {
            this.consentIDField = value;
        }
    }
}
