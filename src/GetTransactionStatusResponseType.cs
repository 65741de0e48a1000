[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetTransactionStatusResponseType {
    
    private int txIDField;
    
    private string tXN_CODEField;
    
    private string txTypeField;
    
    private System.DateTime tXN_DATETIMEField;
    
    private int consentIDField;
    
    private string codeMessageField;
    
    private string explainationField;
    
    public int TxID {
        get {
            return this.txIDField;
        }
        set {
            this.txIDField = value;
        }
    }
    
    public string TXN_CODE {
        get {
            return this.tXN_CODEField;
        }
        set {
            this.tXN_CODEField = value;
        }
    }
    
    public string TxType {
        get {
            return this.txTypeField;
        }
        set {
            this.txTypeField = value;
        }
    }
    
    public System.DateTime TXN_DATETIME {
        get {
            return this.tXN_DATETIMEField;
        }
        set {
            this.tXN_DATETIMEField = value;
        }
    }
    
    public int ConsentID {
        get {
            return this.consentIDField;
        }
        set {
            this.consentIDField = value;
        }
    }
    
    public string CodeMessage {
        get {
            return this.codeMessageField;
        }
        set {
            this.codeMessageField = value;
        }
    }
    
    public string Explaination {
        get {
            return this.explainationField;
        }
        set {
            this.explainationField = value;
        }
    }
}
