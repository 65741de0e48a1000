[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class ConsentAnnualProcessPaymentRequestType {
    
    private string accountResponsiblePartyUidField;
    
    private string appointmentUidField;
    
    private string depositMacroUidField;
    
    private string aRBatchUidField;
    
    private string financialCenterUidField;
    
    private string cardTypeNameField;
    
    private string notesField;
    
    private int consentIdField;
    
    private decimal paymentAmountField;
    
    private string paymentTypeUidField;
    
    private int applicationSubmittingPaymentField;
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
        }
    }
    
    public string AppointmentUid {
        get {
            return this.appointmentUidField;
        }
        set {
            this.appointmentUidField = value;
        }
    }
    
    public string DepositMacroUid {
        get {
            return this.depositMacroUidField;
        }
        set {
            this.depositMacroUidField = value;
        }
    }
    
    public string ARBatchUid {
        get {
            return this.aRBatchUidField;
        }
        set {
            this.aRBatchUidField = value;
        }
    }
    
    public string FinancialCenterUid {
        get {
            return this.financialCenterUidField;
        }
        set {
            this.financialCenterUidField = value;
        }
    }
    
    public string CardTypeName {
        get {
            return this.cardTypeNameField;
        }
        set {
            this.cardTypeNameField = value;
        }
    }
    
    public string Notes {
        get {
            return this.notesField;
        }
        set {
            this.notesField = value;
        }
    }
    
    public int ConsentId {
        get {
            return this.consentIdField;
        }
        set {
            this.consentIdField = value;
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
    
    public string PaymentTypeUid {
        get {
            return this.paymentTypeUidField;
        }
        set {
            this.paymentTypeUidField = value;
        }
    }
    
    public int ApplicationSubmittingPayment {
        get {
            return this.applicationSubmittingPaymentField;
        }
        set {
            this.applicationSubmittingPaymentField = value;
        }
    }
}
