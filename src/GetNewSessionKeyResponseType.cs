[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetNewSessionKeyResponseType {
    
    private int numRecordsField;
    
    private string personUidField;
    
    private string webWidgetSessionKeyExpiresField;
    
    private string webWidgetSessionKeyField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    public string PersonUid {
        get {
            return this.personUidField;
        }
        set {
            this.personUidField = value;
        }
    }
    
    public string WebWidgetSessionKeyExpires {
        get {
            return this.webWidgetSessionKeyExpiresField;
        }
        set {
            this.webWidgetSessionKeyExpiresField = value;
        }
    }
    
    public string WebWidgetSessionKey {
        get {
            return this.webWidgetSessionKeyField;
        }
        set {
            this.webWidgetSessionKeyField = value;
        }
    }
}
