[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class CreditCardErrorLogResponseType {
    
    private string errorLogUidField;
    
    private string moduleNameField;
    
    private string moduleInArgsField;
    
    private string serviceMethodCallField;
    
    private string displayErrorMessageField;
    
    private string responseMessageField;
    
    private string errorMessageField;
    
    private int errorCodeField;
    
    private string exceptionMessageField;
    
    private string stackTraceField;
    
    private string lastServiceEndPointNameField;
    
    private string lastServiceCallUidField;
    
    private string userPRMUidField;
    
    private string remoteSessionIdField;
    
    private System.DateTime submitDateField;
    
    private System.DateTime submitDateTimeField;
    
    private System.DateTime lastModifiedDateField;
    
    private string lastModifiedByUidField;
    
    public string ErrorLogUid {
        get {
            return this.errorLogUidField;
        }
        set {
            this.errorLogUidField = value;
        }
    }
    
    public string ModuleName {
        get {
            return this.moduleNameField;
        }
        set {
            this.moduleNameField = value;
        }
    }
    
    public string ModuleInArgs {
        get {
            return this.moduleInArgsField;
        }
        set {
            this.moduleInArgsField = value;
        }
    }
    
    public string ServiceMethodCall {
        get {
            return this.serviceMethodCallField;
        }
        set {
            this.serviceMethodCallField = value;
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
    
    public string ResponseMessage {
        get {
            return this.responseMessageField;
        }
        set {
            this.responseMessageField = value;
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
    
    public string ExceptionMessage {
        get {
            return this.exceptionMessageField;
        }
        set {
            this.exceptionMessageField = value;
        }
    }
    
    public string StackTrace {
        get {
            return this.stackTraceField;
        }
        set {
            this.stackTraceField = value;
        }
    }
    
    public string LastServiceEndPointName {
        get {
            return this.lastServiceEndPointNameField;
        }
        set {
            this.lastServiceEndPointNameField = value;
        }
    }
    
    public string LastServiceCallUid {
        get {
            return this.lastServiceCallUidField;
        }
        set {
            this.lastServiceCallUidField = value;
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
