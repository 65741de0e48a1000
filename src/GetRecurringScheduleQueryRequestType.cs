[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetRecurringScheduleQueryRequestType {
    
    private int consentIDField;
    
    private string statusField;
    
    private System.DateTime dueDateStartField;
    
    private System.DateTime dueDateEndField;
    
    private string accountHolderLastNameField;
    
    private int acctNoField;
    
    private int schedIDField;
    
    public int ConsentID {
        get {
            return this.consentIDField;
        }
        set {
            this.consentIDField = value;
        }
    }
    
    public string Status {
        get {
            return this.statusField;
        }
        set {
            this.statusField = value;
        }
    }
    
    public System.DateTime DueDateStart {
        get {
            return this.dueDateStartField;
        }
        set {
            this.dueDateStartField = value;
        }
    }
    
    public System.DateTime DueDateEnd {
        get {
            return this.dueDateEndField;
        }
        set {
            this.dueDateEndField = value;
        }
    }
    
    public string AccountHolderLastName {
        get {
            return this.accountHolderLastNameField;
        }
        set {
            this.accountHolderLastNameField = value;
        }
    }
    
    public int AcctNo {
        get {
            return this.acctNoField;
        }
        set {
            this.acctNoField = value;
        }
    }
    
    public int SchedID {
        get {
            return this.schedIDField;
        }
        set {
            this.schedIDField = value;
        }
    }
}
