[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetNewSessionKeyRequestType {
    
    private string personUidField;
    
    public string PersonUid {
        get {
            return this.personUidField;
        }
        set {
            this.personUidField = value;
        }
    }
}
