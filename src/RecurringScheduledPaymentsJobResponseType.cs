[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class RecurringScheduledPaymentsJobResponseType {
    
    private int numPaymentsField;
    
    private int numPaymentsAppliedToPrmField;
    
    private int numPaymentsAlreadyAppliedToPrmField;
    
    private bool hasErrorsField;
    
    private string auditWorkflowLogUidField;
    
    public int NumPayments {
        get {
            return this.numPaymentsField;
        }
        set {
            this.numPaymentsField = value;
        }
    }
    
    public int NumPaymentsAppliedToPrm {
        get {
            return this.numPaymentsAppliedToPrmField;
        }
        set {
            this.numPaymentsAppliedToPrmField = value;
        }
    }
    
    public int NumPaymentsAlreadyAppliedToPrm {
        get {
            return this.numPaymentsAlreadyAppliedToPrmField;
        }
        set {
            this.numPaymentsAlreadyAppliedToPrmField = value;
        }
    }
    
    public bool HasErrors {
        get {
            return this.hasErrorsField;
        }
        set {
            this.hasErrorsField = value;
        }
    }
    
    public string AuditWorkflowLogUid {
        get {
            return this.auditWorkflowLogUidField;
        }
        set {
            this.auditWorkflowLogUidField = value;
        }
    }
}
