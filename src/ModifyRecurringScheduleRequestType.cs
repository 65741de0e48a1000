[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class ModifyRecurringScheduleRequestType {
    
    private int schedIDField;
    
    private decimal paymentAmountField;
    
    private System.DateTime dueDateField;
    
    public int SchedID {
        get {
            return this.schedIDField;
        }
        set {
            this.schedIDField = value;
        }
    }
    
    public decimal PaymentAmount {
        get {
            return this.paymentAmountField;
        }
        set {
            this.paymentAmountField = value;
        }
    }
    
    public System.DateTime DueDate {
        get {
            return this.dueDateField;
        }
        set {
            this.dueDateField = value;
        }
    }
}
