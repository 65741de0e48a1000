[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class ConsentAnnualQueryCustomRequestType {
    
    private int merchIdField;
    
    private int consentIdField;
    
    private string accountResponsiblePartyUidField;
    
    private System.DateTime startDateField;
    
    private System.DateTime endDateField;
    
    private string acctHolderLastNameField;
    
    private string acctHolderFirstNameField;
    
    private System.DateTime createdOnField;
    
    private string custRefIdField;
    
    private bool isEnabledField;
    
    public int MerchId {
        get {
            return this.merchIdField;
        }
        set {
            this.merchIdField = value;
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
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime StartDate {
        get {
            return this.startDateField;
        }
        set {
            this.startDateField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime EndDate {
        get {
            return this.endDateField;
        }
        set {
            this.endDateField = value;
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
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
    public System.DateTime CreatedOn {
        get {
            return this.createdOnField;
        }
        set {
            this.createdOnField = value;
        }
    }
    
    public string CustRefId {
        get {
            return this.custRefIdField;
        }
        set {
            this.custRefIdField = value;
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
}
