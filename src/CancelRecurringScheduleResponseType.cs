[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class CancelRecurringScheduleResponseType {
    
    private int numRecordsField;
    
    private RecurringSchedLineResponseType[] recurringSchedLineField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("RecurringSchedLine")]
    public RecurringSchedLineResponseType[] RecurringSchedLine {
        get {
            return this.recurringSchedLineField;
        }
        set {
            this.recurringSchedLineField = value;
        }
    }
}
