[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class CancelConsentRecurringResponseType {
    
    private bool cancelSuccessField;
    
    private int cancelledConsentIDField;
    
    public bool CancelSuccess {
        get {
            return this.cancelSuccessField;
        }
        set {
            this.cancelSuccessField = value;
        }
    }
    
    public int CancelledConsentID {
        get {
            return this.cancelledConsentIDField;
        }
        set {
            this.cancelledConsentIDField = value;
        }
    }
}
