[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetSettlementHistoryDetailRequestType {
    
    private int batchLogIDField;
    
    private string txStatusNameField;
    
    private string txTypeNameField;
    
    public int BatchLogID {
        get {
            return this.batchLogIDField;
        }
        set {
            this.batchLogIDField = value;
        }
    }
    
    public string TxStatusName {
        get {
            return this.txStatusNameField;
        }
        set {
            this.txStatusNameField = value;
        }
    }
    
    public string TxTypeName {
        get {
            return this.txTypeNameField;
        }
        set {
            this.txTypeNameField = value;
        }
    }
}
