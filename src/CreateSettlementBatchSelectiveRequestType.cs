[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class CreateSettlementBatchSelectiveRequestType {
    
    private int numRecordsField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
}
