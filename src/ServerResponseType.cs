[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
[System.Xml.Serialization.XmlRootAttribute("ServerResponse", Namespace="http://tempuri.org/ResponseSchema.xsd", IsNullable=false)]
public class ServerResponseType {
    
    private ErrorType errorField;
    
    private ResultsType resultsField;
    
    public ErrorType Error {
        get {
            return this.errorField;
        }
        set {
            this.errorField = value;
        }
    }
    
    public ResultsType Results {
        get {
            return this.resultsField;
        }
        set {
            this.resultsField = value;
        }
    }
}
