[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetCreditCardServiceCallResponseType {
    
    private int numRecordsField;
    
    private CreditCardServiceCallResponseType[] creditCardServiceCallField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("CreditCardServiceCall")]
    public CreditCardServiceCallResponseType[] CreditCardServiceCall {
        get {
            return this.creditCardServiceCallField;
        }
        set {
            this.creditCardServiceCallField = value;
        }
    }
}
