[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetServiceCallsAndErrorHistoryResponseType {
    
    private int numRecordsField;
    
    private ServiceCallsAndErrorHistoryResponseType[] serviceCallsAndErrorHistoryField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("ServiceCallsAndErrorHistory")]
    public ServiceCallsAndErrorHistoryResponseType[] ServiceCallsAndErrorHistory {
        get {
            return this.serviceCallsAndErrorHistoryField;
        }
        set {
            this.serviceCallsAndErrorHistoryField = value;
        }
    }
}

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class ServiceCallsAndErrorHistoryResponseType {
    
    private string userPrmLoginNameField;
    
    private string userPrmLastNameField;
    
    private string userPrmFirstNameField;
    
    private System.DateTime submitDateField;
    
    private System.DateTime submitDateTimeField;
    
    private System.DateTime responseDateTimeField;
    
    private System.DateTime lastModifiedDateField;
    
    private string displayErrorMessageField;
    
    private string errorMessageField;
    
    private int errorCodeField;
    
    private string dralanoEndPointNameField;
    
    private string serviceEndPointNameField;
    
    private string creditCardServiceCallUidField;
    
    private string remoteSessionIdField;
    
    private string userPrmPersonUidField;
    
    private string errorLogUidField;
    
    private string errorModuleNameField;
    
    private string errorServiceMethodCallField;
    
    public string UserPrmLoginName {
        get {
            return this.userPrmLoginNameField;
        }
        set {
            this.userPrmLoginNameField = value;
        }
    }
    
    public string UserPrmLastName {
        get {
            return this.userPrmLastNameField;
        }
        set {
            this.userPrmLastNameField = value;
        }
    }
    
    public string UserPrmFirstName {
        get {
            return this.userPrmFirstNameField;
        }
        set {
            this.userPrmFirstNameField = value;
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
    
    public string DisplayErrorMessage {
        get {
            return this.displayErrorMessageField;
        }
        set {
            this.displayErrorMessageField = value;
        }
    }
    
    public string ErrorMessage {
        get {
            return this.errorMessageField;
        }
        set {
            this.errorMessageField = value;
        }
    }
    
    public int ErrorCode {
        get {
            return this.errorCodeField;
        }
        set {
            this.errorCodeField = value;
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
    
    public string ServiceEndPointName {
        get {
            return this.serviceEndPointNameField;
        }
        set {
            this.serviceEndPointNameField = value;
        }
    }
    
    public string CreditCardServiceCallUid {
        get {
            return this.creditCardServiceCallUidField;
        }
        set {
            this.creditCardServiceCallUidField = value;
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
    
    public string UserPrmPersonUid {
        get {
            return this.userPrmPersonUidField;
        }
        set {
            this.userPrmPersonUidField = value;
        }
    }
    
    public string ErrorLogUid {
        get {
            return this.errorLogUidField;
        }
        set {
            this.errorLogUidField = value;
        }
    }
    
    public string ErrorModuleName {
        get {
            return this.errorModuleNameField;
        }
        set {
            this.errorModuleNameField = value;
        }
    }
    
    public string ErrorServiceMethodCall {
        get {
            return this.errorServiceMethodCallField;
        }
        set {
            this.errorServiceMethodCallField = value;
        }
    }
}
