using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class GetTransactionsResponseType {
        
        private int numRecordsField;
        
        private TransactionLogResponseType[] transactionLogField;
        
        /// <remarks/>
        public int NumRecords {
            get {
                return this.numRecordsField;
            }
            set {
                this.numRecordsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TransactionLog")]
        public TransactionLogResponseType[] TransactionLog {
            get {
                return this.transactionLogField;
            }
            set {
                this.transactionLogField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class TransactionLogResponseType {
        
        private int idField;
        
        private int sEQ_NOField;
        
        private string dEPOSIT_REFERENCE_NUMBERField;
        
        private string dEPOSIT_UIDField;
        
        private bool dEPOSIT_VOIDField;
        
        private bool cCTH_ISVOIDField;
        
        private System.DateTime cCTH_VOID_DATE_TIMEField;
        
        private string cCTH_APP_SUBMITTING_PAYMENTField;
        
        private string rESP_PARTY_LAST_NAMEField;
        
        private string rESP_PARTY_FIRST_NAMEField;
        
        private string aCCT_LAST_NAMEField;
        
        private string aCCT_FIRST_NAMEField;
        
        private string aCCT_NOField;
        
        private string eXP_DATEField;
        
        private decimal aMOUNTField;
        
        private string tXN_DATEField;
        
        private string tXN_TIMEField;
        
        private System.DateTime tXN_DATETIMEField;
        
        private string tXN_CODEField;
        
        private int batchNOField;
        
        private string batchStatusField;
        
        private int batchLogIDField;
        
        private string cARD_TYPEField;
        
        private string cARD_NAMEField;
        
        private bool cardPresentField;
        
        private decimal sALE_TAXField;
        
        private decimal sURCHARGEField;
        
        private decimal cASHBACKField;
        
        private string txSTATUSField;
        
        private string txLOCKField;
        
        private string rEF_IDField;
        
        private string rP_UIDField;
        
        private int refTxIDField;
        
        private int merchIDField;
        
        private string sERVERField;
        
        private decimal tIPField;
        
        private System.DateTime createdOnField;
        
        private System.DateTime lastChangedOnField;
        
        private string lAST_CHANGED_BYField;
        
        private string originField;
        
        private int userIDField;
        
        private bool isLockedField;
        
        private string pAYMENT_TYPEField;
        
        private string txTypeField;
        
        private int consentIDField;
        
        private int preAuthIDField;
        
        private int acctHolderIDField;
        
        private int endCustIDField;
        
        private string flagsField;
        
        private string aVSrField;
        
        private string cVVrField;
        
        private decimal prepaidBalanceField;
        
        private decimal partialAuthApprovedField;
        
        private decimal hAuthorizedAmountField;
        
        private bool isPartialApprovalField;
        
        /// <remarks/>
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int SEQ_NO {
            get {
                return this.sEQ_NOField;
            }
            set {
                this.sEQ_NOField = value;
            }
        }
        
        /// <remarks/>
        public string DEPOSIT_REFERENCE_NUMBER {
            get {
                return this.dEPOSIT_REFERENCE_NUMBERField;
            }
            set {
                this.dEPOSIT_REFERENCE_NUMBERField = value;
            }
        }
        
        /// <remarks/>
        public string DEPOSIT_UID {
            get {
                return this.dEPOSIT_UIDField;
            }
            set {
                this.dEPOSIT_UIDField = value;
            }
        }
        
        /// <remarks/>
        public bool DEPOSIT_VOID {
            get {
                return this.dEPOSIT_VOIDField;
            }
            set {
                this.dEPOSIT_VOIDField = value;
            }
        }
        
        /// <remarks/>
        public bool CCTH_ISVOID {
            get {
                return this.cCTH_ISVOIDField;
            }
            set {
                this.cCTH_ISVOIDField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CCTH_VOID_DATE_TIME {
            get {
                return this.cCTH_VOID_DATE_TIMEField;
            }
            set {
                this.cCTH_VOID_DATE_TIMEField = value;
            }
        }
        
        /// <remarks/>
        public string CCTH_APP_SUBMITTING_PAYMENT {
            get {
                return this.cCTH_APP_SUBMITTING_PAYMENTField;
            }
            set {
                this.cCTH_APP_SUBMITTING_PAYMENTField = value;
            }
        }
        
        /// <remarks/>
        public string RESP_PARTY_LAST_NAME {
            get {
                return this.rESP_PARTY_LAST_NAMEField;
            }
            set {
                this.rESP_PARTY_LAST_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string RESP_PARTY_FIRST_NAME {
            get {
                return this.rESP_PARTY_FIRST_NAMEField;
            }
            set {
                this.rESP_PARTY_FIRST_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string ACCT_LAST_NAME {
            get {
                return this.aCCT_LAST_NAMEField;
            }
            set {
                this.aCCT_LAST_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string ACCT_FIRST_NAME {
            get {
                return this.aCCT_FIRST_NAMEField;
            }
            set {
                this.aCCT_FIRST_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string ACCT_NO {
            get {
                return this.aCCT_NOField;
            }
            set {
                this.aCCT_NOField = value;
            }
        }
        
        /// <remarks/>
        public string EXP_DATE {
            get {
                return this.eXP_DATEField;
            }
            set {
                this.eXP_DATEField = value;
            }
        }
        
        /// <remarks/>
        public decimal AMOUNT {
            get {
                return this.aMOUNTField;
            }
            set {
                this.aMOUNTField = value;
            }
        }
        
        /// <remarks/>
        public string TXN_DATE {
            get {
                return this.tXN_DATEField;
            }
            set {
                this.tXN_DATEField = value;
            }
        }
        
        /// <remarks/>
        public string TXN_TIME {
            get {
                return this.tXN_TIMEField;
            }
            set {
                this.tXN_TIMEField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime TXN_DATETIME {
            get {
                return this.tXN_DATETIMEField;
            }
            set {
                this.tXN_DATETIMEField = value;
            }
        }
        
        /// <remarks/>
        public string TXN_CODE {
            get {
                return this.tXN_CODEField;
            }
            set {
                this.tXN_CODEField = value;
            }
        }
        
        /// <remarks/>
        public int BatchNO {
            get {
                return this.batchNOField;
            }
            set {
                this.batchNOField = value;
            }
        }
        
        /// <remarks/>
        public string BatchStatus {
            get {
                return this.batchStatusField;
            }
            set {
                this.batchStatusField = value;
            }
        }
        
        /// <remarks/>
        public int BatchLogID {
            get {
                return this.batchLogIDField;
            }
            set {
                this.batchLogIDField = value;
            }
        }
        
        /// <remarks/>
        public string CARD_TYPE {
            get {
                return this.cARD_TYPEField;
            }
            set {
                this.cARD_TYPEField = value;
            }
        }
        
        /// <remarks/>
        public string CARD_NAME {
            get {
                return this.cARD_NAMEField;
            }
            set {
                this.cARD_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public bool CardPresent {
            get {
                return this.cardPresentField;
            }
            set {
                this.cardPresentField = value;
            }
        }
        
        /// <remarks/>
        public decimal SALE_TAX {
            get {
                return this.sALE_TAXField;
            }
            set {
                this.sALE_TAXField = value;
            }
        }
        
        /// <remarks/>
        public decimal SURCHARGE {
            get {
                return this.sURCHARGEField;
            }
            set {
                this.sURCHARGEField = value;
            }
        }
        
        /// <remarks/>
        public decimal CASHBACK {
            get {
                return this.cASHBACKField;
            }
            set {
                this.cASHBACKField = value;
            }
        }
        
        /// <remarks/>
        public string TxSTATUS {
            get {
                return this.txSTATUSField;
            }
            set {
                this.txSTATUSField = value;
            }
        }
        
        /// <remarks/>
        public string TxLOCK {
            get {
                return this.txLOCKField;
            }
            set {
                this.txLOCKField = value;
            }
        }
        
        /// <remarks/>
        public string REF_ID {
            get {
                return this.rEF_IDField;
            }
            set {
                this.rEF_IDField = value;
            }
        }
        
        /// <remarks/>
        public string RP_UID {
            get {
                return this.rP_UIDField;
            }
            set {
                this.rP_UIDField = value;
            }
        }
        
        /// <remarks/>
        public int RefTxID {
            get {
                return this.refTxIDField;
            }
            set {
                this.refTxIDField = value;
            }
        }
        
        /// <remarks/>
        public int MerchID {
            get {
                return this.merchIDField;
            }
            set {
                this.merchIDField = value;
            }
        }
        
        /// <remarks/>
        public string SERVER {
            get {
                return this.sERVERField;
            }
            set {
                this.sERVERField = value;
            }
        }
        
        /// <remarks/>
        public decimal TIP {
            get {
                return this.tIPField;
            }
            set {
                this.tIPField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreatedOn {
            get {
                return this.createdOnField;
            }
            set {
                this.createdOnField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastChangedOn {
            get {
                return this.lastChangedOnField;
            }
            set {
                this.lastChangedOnField = value;
            }
        }
        
        /// <remarks/>
        public string LAST_CHANGED_BY {
            get {
                return this.lAST_CHANGED_BYField;
            }
            set {
                this.lAST_CHANGED_BYField = value;
            }
        }
        
        /// <remarks/>
        public string Origin {
            get {
                return this.originField;
            }
            set {
                this.originField = value;
            }
        }
        
        /// <remarks/>
        public int UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        /// <remarks/>
        public bool IsLocked {
            get {
                return this.isLockedField;
            }
            set {
                this.isLockedField = value;
            }
        }
        
        /// <remarks/>
        public string PAYMENT_TYPE {
            get {
                return this.pAYMENT_TYPEField;
            }
            set {
                this.pAYMENT_TYPEField = value;
            }
        }
        
        /// <remarks/>
        public string TxType {
            get {
                return this.txTypeField;
            }
            set {
                this.txTypeField = value;
            }
        }
        
        /// <remarks/>
        public int ConsentID {
            get {
                return this.consentIDField;
            }
            set {
                this.consentIDField = value;
            }
        }
        
        /// <remarks/>
        public int PreAuthID {
            get {
                return this.preAuthIDField;
            }
            set {
                this.preAuthIDField = value;
            }
        }
        
        /// <remarks/>
        public int AcctHolderID {
            get {
                return this.acctHolderIDField;
            }
            set {
                this.acctHolderIDField = value;
            }
        }
        
        /// <remarks/>
        public int EndCustID {
            get {
                return this.endCustIDField;
            }
            set {
                this.endCustIDField = value;
            }
        }
        
        /// <remarks/>
        public string Flags {
            get {
                return this.flagsField;
            }
            set {
                this.flagsField = value;
            }
        }
        
        /// <remarks/>
        public string AVSr {
            get {
                return this.aVSrField;
            }
            set {
                this.aVSrField = value;
            }
        }
        
        /// <remarks/>
        public string CVVr {
            get {
                return this.cVVrField;
            }
            set {
                this.cVVrField = value;
            }
        }
        
        /// <remarks/>
        public decimal PrepaidBalance {
            get {
                return this.prepaidBalanceField;
            }
            set {
                this.prepaidBalanceField = value;
            }
        }
        
        /// <remarks/>
        public decimal PartialAuthApproved {
            get {
                return this.partialAuthApprovedField;
            }
            set {
                this.partialAuthApprovedField = value;
            }
        }
        
        /// <remarks/>
        public decimal HAuthorizedAmount {
            get {
                return this.hAuthorizedAmountField;
            }
            set {
                this.hAuthorizedAmountField = value;
            }
        }
        
        /// <remarks/>
        public bool IsPartialApproval {
            get {
                return this.isPartialApprovalField;
            }
            set {
                this.isPartialApprovalField = value;
            }
        }
    }
}
