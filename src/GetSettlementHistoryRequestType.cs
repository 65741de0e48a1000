[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetSettlementHistoryRequestType {
    
    private System.DateTime createdOnBeginField;
    
    private System.DateTime createdOnEndField;
    
    private string batchSettleStatusNameField;
    
    public System.DateTime CreatedOnBegin {
        get {
            return this.createdOnBeginField;
        }
        set {
            this.createdOnBeginField = value;
        }
    }
    
    public System.DateTime CreatedOnEnd {
        get {
            return this.createdOnEndField;
        }
        set {
            this.createdOnEndField = value;
        }
    }
    
    public string BatchSettleStatusName {
        get {
            return this.batchSettleStatusNameField;
        }
        set {
            this.batchSettleStatusNameField = value;
        }
    }
}
