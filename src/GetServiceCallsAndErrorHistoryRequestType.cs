[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetServiceCallsAndErrorHistoryRequestType {
    
    private string creditCardServiceCallUidField;
    
    private string userPrmPersonUidField;
    
    private System.DateTime submitDateStartField;
    
    private System.DateTime submitDateEndField;
    
    private string remoteSessionIdField;
    
    private bool includeErrorsField;
    
    private bool includeOnlyErrorsField;
    
    public string CreditCardServiceCallUid {
        get {
            return this.creditCardServiceCallUidField;
        }
        set {
            this.creditCardServiceCallUidField = value;
        }
    }
    
    public string UserPrmPersonUid {
        get {
            return this.userPrmPersonUidField;
        }
        set {
            this.userPrmPersonUidField = value;
        }
    }
    
    public System.DateTime SubmitDateStart {
        get {
            return this.submitDateStartField;
        }
        set {
            this.submitDateStartField = value;
        }
    }
    
    public System.DateTime SubmitDateEnd {
        get {
            return this.submitDateEndField;
        }
        set {
            this.submitDateEndField = value;
        }
    }
    
    public string RemoteSessionId {
        get {
            return this.remoteSessionIdField;
        }
        set {
            this.remoteSessionIdField = value;
        }
    }
    
    public bool IncludeErrors {
        get {
            return this.includeErrorsField;
        }
        set {
            this.includeErrorsField = value;
        }
    }
    
    public bool IncludeOnlyErrors {
        get {
            return this.includeOnlyErrorsField;
        }
        set {
            this.includeOnlyErrorsField = value;
        }
    }
}
