[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetOneTimePaymentUrlRequestType {
    
    private string accountResponsiblePartyUidField;
    
    private decimal paymentAmountField;
    
    private string redirectURLField;
    
    private string creditCardNoteField;
    
    private int merchantIdField;
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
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
    
    public string RedirectURL {
        get {
            return this.redirectURLField;
        }
        set {
            this.redirectURLField = value;
        }
    }
    
    public string CreditCardNote {
        get {
            return this.creditCardNoteField;
        }
        set {
            this.creditCardNoteField = value;
        }
    }
    
    public int MerchantId {
        get {
            return this.merchantIdField;
        }
        set {
            this.merchantIdField = value;
        }
    }
}
