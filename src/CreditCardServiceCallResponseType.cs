[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class CreditCardServiceCallResponseType {
    
    private string creditCardServiceCallUidField;
    
    private string userPRMUidField;
    
    private string remoteSessionIdField;
    
    private string dralanoEndPointNameField;
    
    private string dralanoInArgsField;
    
    private string dralanoOutArgsField;
    
    private string serviceEndPointNameField;
    
    private string serviceCallInArgsField;
    
    private string serviceCallOutArgsField;
    
    private System.DateTime submitDateField;
    
    private System.DateTime submitDateTimeField;
    
    private System.DateTime responseDateTimeField;
    
    private System.DateTime lastModifiedDateField;
    
    private string lastModifiedByUidField;
    
    public string CreditCardServiceCallUid {
        get {
            return this.creditCardServiceCallUidField;
        }
        set {
            this.creditCardServiceCallUidField = value;
        }
    }
    
    public string UserPRMUid {
        get {
            return this.userPRMUidField;
        }
        set {
            this.userPRMUidField = value;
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
    
    public string DralanoEndPointName {
        get {
            return this.dralanoEndPointNameField;
        }
        set {
            this.dralanoEndPointNameField = value;
        }
    }
    
    public string DralanoInArgs {
        get {
            return this.dralanoInArgsField;
        }
        set {
            this.dralanoInArgsField = value;
        }
    }
    
    public string DralanoOutArgs {
        get {
            return this.dralanoOutArgsField;
        }
        set {
            this.dralanoOutArgsField = value;
        }
    }
    
    public string ServiceEndPointName {
        get {
            return this.serviceEndPointNameField;
        }
        set {
            this.serviceEndPointNameField = value;
        }
    }
    
    public string ServiceCallInArgs {
        get {
            return this.serviceCallInArgsField;
        }
        set {
            this.serviceCallInArgsField = value;
        }
    }
    
    public string ServiceCallOutArgs {
        get {
            return this.serviceCallOutArgsField;
        }
        set {
            this.serviceCallOutArgsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime SubmitDate {
        get {
            return this.submitDateField;
        }
        set {
            this.submitDateField = value;
        }
    }
    
    public System.DateTime SubmitDateTime {
        get {
            return this.submitDateTimeField;
        }
        set {
            this.submitDateTimeField = value;
        }
    }
    
    public System.DateTime ResponseDateTime {
        get {
            return this.responseDateTimeField;
        }
        set {
            this.responseDateTimeField = value;
        }
    }
    
    public System.DateTime LastModifiedDate {
        get {
            return this.lastModifiedDateField;
        }
        set {
            this.lastModifiedDateField = value;
        }
    }
    
    public string LastModifiedByUid {
        get {
            return this.lastModifiedByUidField;
        }
        set {
            this.lastModifiedByUidField = value;
        }
    }
}
