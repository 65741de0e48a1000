/*
 * Holds one recurring consent for XML responses: links to account holder, merchant and customer,
 * names, audit fields, and the schedule totals and per-payment amounts whose names start with R.
 * Properties are independent get/set pairs over private fields, serialized as elements named after
 * each property in declaration order. GetConsentRecurringQueryResponseType carries an array of
 * these, and GetConsentRecurringFullDetailResponseType carries one with its holder and customer
 * records. Individual schedule lines come separately as RecurringSchedLineResponseType.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class ConsentRecurringResponseType {
        
        /// <summary>
        /// ID reads as 0 when absent.
        /// </summary>
        private int idField;
        
        /// <summary>
        /// MerchID is declared before CustID here, the reverse of the annual and general consent
        /// types. This only changes the order in which the elements are written.
        /// </summary>
        private int acctHolderIDField;
        
        private int merchIDField;
        
        private int custIDField;
        
        /// <summary>
        /// The name fields are null when absent and are left out on write when null.
        /// </summary>
        private string acctHolderLastNameField;
        
        private string acctHolderFirstNameField;
        
        private string respPartyLastNameField;
        
        private string respPartyFirstNameField;
        
        /// <summary>
        /// AcctNo is stored exactly as set.
        /// </summary>
        private string acctNoField;
        
        /// <summary>
        /// This type's element is CustRefID, while the annual and general consent types use
        /// CustomerRefID. Code copying between them must map the two names explicitly.
        /// </summary>
        private string custRefIDField;
        
        /// <summary>
        /// RPGUID is kept as a string, so a malformed value is not rejected.
        /// </summary>
        private string rPGUIDField;
        
        private string serviceDescripField;
        
        /// <summary>
        /// IsEnabled defaults to false when missing.
        /// </summary>
        private bool isEnabledField;
        
        /// <summary>
        /// CreatedOn and ModifiedOn read as DateTime.MinValue when their elements are absent.
        /// </summary>
        private System.DateTime createdOnField;
        
        private string createdByField;
        
        private System.DateTime modifiedOnField;
        
        private string modifiedByField;
        
        /// <summary>
        /// AuthTxID reads as 0 when absent.
        /// </summary>
        private int authTxIDField;
        
        /// <summary>
        /// RTotalAmt and RAmtPaidSoFar are independent decimals. Nothing computes a balance from
        /// them or checks that RAmtPaidSoFar stays at or below RTotalAmt.
        /// </summary>
        private decimal rTotalAmtField;
        
        private decimal rAmtPaidSoFarField;
        
        /// <summary>
        /// RNumPayments is not used to derive any amount. With RTotalAmt 100 and RNumPayments 4,
        /// RPaymentAmt is still whatever the response sent, not 25, and an RNumPayments of 0 causes
        /// no division here.
        /// </summary>
        private int rNumPaymentsField;
        
        /// <summary>
        /// RPeriod is a free string with no parsing or allowed-value check.
        /// </summary>
        private string rPeriodField;
        
        /// <summary>
        /// Here StartDate and EndDate are written after the R fields. Unlike the annual and general
        /// types, this type has no NumDays. A missing date reads as DateTime.MinValue.
        /// </summary>
        private System.DateTime startDateField;
        
        private System.DateTime endDateField;
        
        private decimal rPaymentAmtField;
        
        /// <summary>
        /// RLastPaymentAmt is held apart from RPaymentAmt, and nothing checks whether they differ.
        /// </summary>
        private decimal rLastPaymentAmtField;
        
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
        public int AcctHolderID {
            get {
                return this.acctHolderIDField;
            }
            set {
                this.acctHolderIDField = value;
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
        public int CustID {
            get {
                return this.custIDField;
            }
            set {
                this.custIDField = value;
            }
        }
        
        /// <remarks/>
        public string AcctHolderLastName {
            get {
                return this.acctHolderLastNameField;
            }
            set {
                this.acctHolderLastNameField = value;
            }
        }
        
        /// <remarks/>
        public string AcctHolderFirstName {
            get {
                return this.acctHolderFirstNameField;
            }
            set {
                this.acctHolderFirstNameField = value;
            }
        }
        
        /// <remarks/>
        public string RespPartyLastName {
            get {
                return this.respPartyLastNameField;
            }
            set {
                this.respPartyLastNameField = value;
            }
        }
        
        /// <remarks/>
        public string RespPartyFirstName {
            get {
                return this.respPartyFirstNameField;
            }
            set {
                this.respPartyFirstNameField = value;
            }
        }
        
        /// <remarks/>
        public string AcctNo {
            get {
                return this.acctNoField;
            }
            set {
                this.acctNoField = value;
            }
        }
        
        /// <remarks/>
        public string CustRefID {
            get {
                return this.custRefIDField;
            }
            set {
                this.custRefIDField = value;
            }
        }
        
        /// <remarks/>
        public string RPGUID {
            get {
                return this.rPGUIDField;
            }
            set {
                this.rPGUIDField = value;
            }
        }
        
        /// <remarks/>
        public string ServiceDescrip {
            get {
                return this.serviceDescripField;
            }
            set {
                this.serviceDescripField = value;
            }
        }
        
        /// <remarks/>
        public bool IsEnabled {
            get {
                return this.isEnabledField;
            }
            set {
                this.isEnabledField = value;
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
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime ModifiedOn {
            get {
                return this.modifiedOnField;
            }
            set {
                this.modifiedOnField = value;
            }
        }
        
        /// <remarks/>
        public string ModifiedBy {
            get {
                return this.modifiedByField;
            }
            set {
                this.modifiedByField = value;
            }
        }
        
        /// <remarks/>
        public int AuthTxID {
            get {
                return this.authTxIDField;
            }
            set {
                this.authTxIDField = value;
            }
        }
        
        /// <remarks/>
        public decimal RTotalAmt {
            get {
                return this.rTotalAmtField;
            }
            set {
                this.rTotalAmtField = value;
            }
        }
        
        /// <remarks/>
        public decimal RAmtPaidSoFar {
            get {
                return this.rAmtPaidSoFarField;
            }
            set {
                this.rAmtPaidSoFarField = value;
            }
        }
        
        /// <remarks/>
        public int RNumPayments {
            get {
                return this.rNumPaymentsField;
            }
            set {
                this.rNumPaymentsField = value;
            }
        }
        
        /// <remarks/>
        public string RPeriod {
            get {
                return this.rPeriodField;
            }
            set {
                this.rPeriodField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime EndDate {
            get {
                return this.endDateField;
            }
            set {
                this.endDateField = value;
            }
        }
        
        /// <remarks/>
        public decimal RPaymentAmt {
            get {
                return this.rPaymentAmtField;
            }
            set {
                this.rPaymentAmtField = value;
            }
        }
        
        /// <remarks/>
        public decimal RLastPaymentAmt {
            get {
                return this.rLastPaymentAmtField;
            }
            set {
                this.rLastPaymentAmtField = value;
            }
        }
    }
}
