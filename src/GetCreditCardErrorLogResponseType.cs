[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetCreditCardErrorLogResponseType {
    
    private int numRecordsField;
    
    private CreditCardErrorLogResponseType[] creditCardErrorLogField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("CreditCardErrorLog")]
    public CreditCardErrorLogResponseType[] CreditCardErrorLog {
        get {
            return this.creditCardErrorLogField;
        }
        set {
            this.creditCardErrorLogField = value;
        }
    }
}
