[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class GetConsentExpiringQueryResponseType {
    
    private int numRecordsField;
    
    private ConsentExpiringResponseType[] consentExpiringField;
    
    public int NumRecords {
        get {
            return this.numRecordsField;
        }
        set {
            this.numRecordsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("ConsentExpiring")]
    public ConsentExpiringResponseType[] ConsentExpiring {
        get {
            return this.consentExpiringField;
        }
        set {
            this.consentExpiringField = value;
        }
    }
}

[System.Serializable()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
public class ConsentExpiringResponseType {
    
    private int idField;
    
    private string consentTypeField;
    
    private int acctHolderIDField;
    
    private int merchIDField;
    
    private int custIDField;
    
    private string custRefIDField;
    
    private string rPGUIDField;
    
    private string serviceDescripField;
    
    private string acctHolderLastNameField;
    
    private string acctHolderFirstNameField;
    
    private string respPartyLastNameField;
    
    private string respPartyFirstNameField;
    
    private bool isEnabledField;
    
    private System.DateTime startDateField;
    
    private System.DateTime endDateField;
    
    private System.DateTime createdOnField;
    
    private string createdByField;
    
    private System.DateTime modifiedOnField;
    
    private string modifiedByField;
    
    private string createdByOriginField;
    
    private string acctNoField;
    
    private string cardExpDateMMYYField;
    
    private System.DateTime cardExpDateField;
    
    public int ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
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
    
    public int AcctHolderID {
        get {
            return this.acctHolderIDField;
        }
        set {
            this.acctHolderIDField = value;
        }
    }
    
    public int MerchID {
        get {
            return this.merchIDField;
        }
        set {
            this.merchIDField = value;
        }
    }
    
    public int CustID {
        get {
            return this.custIDField;
        }
        set {
            this.custIDField = value;
        }
    }
    
    public string CustRefID {
        get {
            return this.custRefIDField;
        }
        set {
            this.custRefIDField = value;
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
    
    public string ServiceDescrip {
        get {
            return this.serviceDescripField;
        }
        set {
            this.serviceDescripField = value;
        }
    }
    
    public string AcctHolderLastName {
        get {
            return this.acctHolderLastNameField;
        }
        set {
            this.acctHolderLastNameField = value;
        }
    }
    
    public string AcctHolderFirstName {
        get {
            return this.acctHolderFirstNameField;
        }
        set {
            this.acctHolderFirstNameField = value;
        }
    }
    
    public string RespPartyLastName {
        get {
            return this.respPartyLastNameField;
        }
        set {
            this.respPartyLastNameField = value;
        }
    }
    
    public string RespPartyFirstName {
        get {
            return this.respPartyFirstNameField;
        }
        set {
            this.respPartyFirstNameField = value;
        }
    }
    
    public bool IsEnabled {
        get {
            return this.isEnabledField;
        }
        set {
            this.isEnabledField = value;
        }
    }
    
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
    
    public System.DateTime CreatedOn {
        get {
            return this.createdOnField;
        }
        set {
            this.createdOnField = value;
        }
    }
    
    public string CreatedBy {
        get {
            return this.createdByField;
        }
        set {
            this.createdByField = value;
        }
    }
    
    public System.DateTime ModifiedOn {
        get {
            return this.modifiedOnField;
        }
        set {
            this.modifiedOnField = value;
        }
    }
    
    public string ModifiedBy {
        get {
            return this.modifiedByField;
        }
        set {
            this.modifiedByField = value;
        }
    }
    
    public string CreatedByOrigin {
        get {
            return this.createdByOriginField;
        }
        set {
            this.createdByOriginField = value;
        }
    }
    
    public string AcctNo {
        get {
            return this.acctNoField;
        }
        set {
            this.acctNoField = value;
        }
    }
    
    public string CardExpDateMMYY {
        get {
            return this.cardExpDateMMYYField;
        }
        set {
            this.cardExpDateMMYYField = value;
        }
    }
    
    public System.DateTime CardExpDate {
        get {
            return this.cardExpDateField;
        }
        set {
            this.cardExpDateField = value;
        }
    }
}
