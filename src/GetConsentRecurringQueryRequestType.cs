[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetConsentRecurringQueryRequestType {
    
    private System.DateTime startDateField;
    
    private System.DateTime endDateField;
    
    private string accountHolderLastNameField;
    
    private System.DateTime createdOnField;
    
    private string customerReferenceIDField;
    
    private string consentTypeField;
    
    private string rPGUIDField;
    
    private int consentIDField;
    
    public System.DateTime StartDate {
        get {
            return this.startDateField;
        }
        set {
            this.startDateField = value;
        }
    }
    
    public System.DateTime EndDate {
        get {
            return this.endDateField;
        }
        set {
            this.endDateField = value;
        }
    }
    
    public string AccountHolderLastName {
        get {
            return this.accountHolderLastNameField;
        }
        set {
            this.accountHolderLastNameField = value;
        }
    }
    
    public System.DateTime CreatedOn {
        get {
            return this.createdOnField;
        }
        set {
            this.createdOnField = value;
        }
    }
    
    public string CustomerReferenceID {
        get {
            return this.customerReferenceIDField;
        }
        set {
            this.customerReferenceIDField = value;
        }
    }
    
    public string ConsentType {
        get {
            return this.consentTypeField;
        }
        set {
            this.consentTypeField = value;
        }
    }
    
    public string RPGUID {
        get {
            return this.rPGUIDField;
        }
        set {
            this.rPGUIDField = value;
        }
    }
    
    public int ConsentID {
        get {
            return this.consentIDField;
        }
        set {
            this.consentIDField = value;
        }
    }
}
