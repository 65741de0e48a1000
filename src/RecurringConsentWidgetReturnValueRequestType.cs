[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class RecurringConsentWidgetReturnValueRequestType {
    
    private string delimitedPaymentResponseField;
    
    private string delimiterCharacterField;
    
    private string accountResponsiblePartyUidField;
    
    public string DelimitedPaymentResponse {
        get {
            return this.delimitedPaymentResponseField;
        }
        set {
            this.delimitedPaymentResponseField = value;
        }
    }
    
    public string DelimiterCharacter {
        get {
            return this.delimiterCharacterField;
        }
        set {
            this.delimiterCharacterField = value;
        }
    }
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
        }
    }
}
