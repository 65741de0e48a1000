[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class GetTransactionsRequestType {
    
    private string accountResponsiblePartyUidField;
    
    private int batchLogIDField;
    
    private string txStatusNameField;
    
    private string txTypeNameField;
    
    private System.DateTime createdOnBeginField;
    
    private System.DateTime createdOnEndField;
    
    private string transactionLockField;
    
    private string lastNameField;
    
    private string firstNameField;
    
    private string approvalCodeField;
    
    private bool onlyIncludeTransactionsWithoutMatchingDralanoDepositsField;
    
    private int consentIdField;
    
    public string AccountResponsiblePartyUid {
        get {
            return this.accountResponsiblePartyUidField;
        }
        set {
            this.accountResponsiblePartyUidField = value;
        }
    }
    
    public int BatchLogID {
        get {
            return this.batchLogIDField;
        }
        set {
            this.batchLogIDField = value;
        }
    }
    
    public string TxStatusName {
        get {
            return this.txStatusNameField;
        }
        set {
            this.txStatusNameField = value;
        }
    }
    
    public string TxTypeName {
        get {
            return this.txTypeNameField;
        }
        set {
            this.txTypeNameField = value;
        }
    }
    
    public System.DateTime CreatedOnBegin {
        get {
            return this.createdOnBeginField;
        }
        set {
            this.createdOnBeginField = value;
        }
    }
    
    public System.DateTime CreatedOnEnd {
        get {
            return this.createdOnEndField;
        }
        set {
            this.createdOnEndField = value;
        }
    }
    
    public string TransactionLock {
        get {
            return this.transactionLockField;
        }
        set {
            this.transactionLockField = value;
        }
    }
    
    public string LastName {
        get {
            return this.lastNameField;
        }
        set {
            this.lastNameField = value;
        }
    }
    
    public string FirstName {
        get {
            return this.firstNameField;
        }
        set {
            this.firstNameField = value;
        }
    }
    
    public string ApprovalCode {
        get {
            return this.approvalCodeField;
        }
        set {
            this.approvalCodeField = value;
        }
    }
    
    public bool OnlyIncludeTransactionsWithoutMatchingDralanoDeposits {
        get {
            return this.onlyIncludeTransactionsWithoutMatchingDralanoDepositsField;
        }
        set {
            this.onlyIncludeTransactionsWithoutMatchingDralanoDepositsField = value;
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
}
