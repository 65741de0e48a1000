[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class ApplyPaymentToDralanoRequestType {
    
    private string accountResponsiblePartyUidField;
    
    private string aRBatchUidField;
    
    private decimal paymentAmountField;
    
    private int txIDField;
    
    private string appointmentUidField;
    
    private string depositMacroUidField;
    
    private string notesField;
    
    private string cardTypeNameField;
    
    private string paymentTypeUidField;
    
    private bool updateCreditCardTransactionHistoryField;
    
    private int applicationSubmittingPaymentField;
    
    private bool isPartialField;
    
    private decimal partialAuthAmountField;
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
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
    
    public decimal PaymentAmount {
        get {
            return this.paymentAmountField;
        }
        set {
            this.paymentAmountField = value;
        }
    }
    
    public int TxID {
        get {
            return this.txIDField;
        }
        set {
            this.txIDField = value;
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
    
    public string Notes {
        get {
            return this.notesField;
        }
        set {
            this.notesField = value;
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
    
    public string PaymentTypeUid {
        get {
            return this.paymentTypeUidField;
        }
        set {
            this.paymentTypeUidField = value;
        }
    }
    
    public bool UpdateCreditCardTransactionHistory {
        get {
            return this.updateCreditCardTransactionHistoryField;
        }
        set {
            this.updateCreditCardTransactionHistoryField = value;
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
    
    public bool IsPartial {
        get {
            return this.isPartialField;
        }
        set {
            this.isPartialField = value;
        }
    }
    
    public decimal PartialAuthAmount {
        get {
            return this.partialAuthAmountField;
        }
        set {
            this.partialAuthAmountField = value;
        }
    }
}
