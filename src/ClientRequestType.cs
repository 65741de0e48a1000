[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
[System.Xml.Serialization.XmlRootAttribute("ClientRequest", Namespace="http://tempuri.org/RequestSchema.xsd", IsNullable=false)]
public class ClientRequestType {
    
    private string actionNameField;
    
    private string userPRMUidField;
    
    private string remoteSessionIdField;
    
    private InputArgumentsType inputArgumentsField;
    
    public string ActionName {
        get {
            return this.actionNameField;
        }
        set {
            this.actionNameField = value;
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
    
    public InputArgumentsType InputArguments {
        get {
            return this.inputArgumentsField;
        }
        set {
            this.inputArgumentsField = value;
        }
    }
}
