[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class ErrorType {
    
    private string displayErrorMessageField;
    
    private string moduleNameField;
    
    private string serviceMethodCallField;
    
    private string responseMessageField;
    
    private string errorMessageField;
    
    private int errorCodeField;
    
    private string stackTraceField;
    
    private bool isAuthenticationErrorField;
    
    public string DisplayErrorMessage {
        get {
            return this.displayErrorMessageField;
        }
        set {
            this.displayErrorMessageField = value;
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
    
    public string ServiceMethodCall {
        get {
            return this.serviceMethodCallField;
        }
        set {
            this.serviceMethodCallField = value;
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
    
    public string StackTrace {
        get {
            return this.stackTraceField;
        }
        set {
            this.stackTraceField = value;
        }
    }
    
    public bool IsAuthenticationError {
        get {
            return this.isAuthenticationErrorField;
        }
        set {
            this.isAuthenticationErrorField = value;
        }
    }
}
