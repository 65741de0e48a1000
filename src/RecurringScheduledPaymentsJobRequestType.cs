[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class RecurringScheduledPaymentsJobRequestType {
    
    private System.DateTime dateField;
    
    private string defaultBatchUserUidField;
    
    public System.DateTime Date {
        get {
            return this.dateField;
        }
        set {
            this.dateField = value;
        }
    }
    
    public string DefaultBatchUserUid {
        get {
            return this.defaultBatchUserUidField;
        }
        set {
            this.defaultBatchUserUidField = value;
        }
    }
}
