/*
 * Holds one line of a recurring payment schedule for XML responses: its consent, merchant and
 * holder ids, due date, position numbers, amount, period and status text, transaction id, try
 * count, names and deposit references. It is a passive container, and no property is derived from
 * another. GetRecurringScheduleQueryResponseType and ModifyRecurringScheduleResponseType both
 * carry arrays of these as repeated RecurringSchedLine elements.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class RecurringSchedLineResponseType {
        
        /// <summary>
        /// ID reads as 0 when absent, the same as an explicit 0.
        /// </summary>
        private int idField;
        
        /// <summary>
        /// ConsentID is the only link from this line to a consent. No consent object is held here,
        /// and a missing element reads as 0.
        /// </summary>
        private int consentIDField;
        
        private int merchIDField;
        
        private int acctHolderIDField;
        
        /// <summary>
        /// SchedNum is stored as given, with no range check.
        /// </summary>
        private int schedNumField;
        
        /// <summary>
        /// A missing DueOn reads as DateTime.MinValue, which sorts before every real due date.
        /// </summary>
        private System.DateTime dueOnField;
        
        /// <summary>
        /// PaymentNum and OfTotalPayments are not checked against each other. A PaymentNum of 13
        /// with OfTotalPayments 12 is stored unchanged.
        /// </summary>
        private int paymentNumField;
        
        private int ofTotalPaymentsField;
        
        /// <summary>
        /// PaymentAmt keeps its exact decimal value, with no rounding here.
        /// </summary>
        private decimal paymentAmtField;
        
        /// <summary>
        /// Period and RStatus are free strings with no enum or allowed-value check. Callers must
        /// compare the exact text the response carries, and a missing element gives null.
        /// </summary>
        private string periodField;
        
        private string rStatusField;
        
        /// <summary>
        /// TxID reads as 0 when absent, so a line without a transaction id looks the same as one
        /// with id 0.
        /// </summary>
        private int txIDField;
        
        /// <summary>
        /// Tries is only stored here; this class never increments it.
        /// </summary>
        private int triesField;
        
        /// <summary>
        /// This type has LastName but no FirstName, while the RespParty names come in both parts.
        /// </summary>
        private string lastNameField;
        
        /// <summary>
        /// AcctNo is passed through as given.
        /// </summary>
        private string acctNoField;
        
        /// <summary>
        /// RPGUID is a string, so no Guid format check happens.
        /// </summary>
        private string rPGUIDField;
        
        private string respPartyLastNameField;
        
        private string respPartyFirstNameField;
        
        /// <summary>
        /// DepositUid and DepositReferenceNumber are separate strings. Neither is parsed or checked
        /// against the other.
        /// </summary>
        private string depositUidField;
        
        private string depositReferenceNumberField;
        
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
        public int ConsentID {
            get {
                return this.consentIDField;
            }
            set {
                this.consentIDField = value;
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
        public int AcctHolderID {
            get {
                return this.acctHolderIDField;
            }
            set {
                this.acctHolderIDField = value;
            }
        }
        
        /// <remarks/>
        public int SchedNum {
            get {
                return this.schedNumField;
            }
            set {
                this.schedNumField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime DueOn {
            get {
                return this.dueOnField;
            }
            set {
                this.dueOnField = value;
            }
        }
        
        /// <remarks/>
        public int PaymentNum {
            get {
                return this.paymentNumField;
            }
            set {
                this.paymentNumField = value;
            }
        }
        
        /// <remarks/>
        public int OfTotalPayments {
            get {
                return this.ofTotalPaymentsField;
            }
            set {
                this.ofTotalPaymentsField = value;
            }
        }
        
        /// <remarks/>
        public decimal PaymentAmt {
            get {
                return this.paymentAmtField;
            }
            set {
                this.paymentAmtField = value;
            }
        }
        
        /// <remarks/>
        public string Period {
            get {
                return this.periodField;
            }
            set {
                this.periodField = value;
            }
        }
        
        /// <remarks/>
        public string RStatus {
            get {
                return this.rStatusField;
            }
            set {
                this.rStatusField = value;
            }
        }
        
        /// <remarks/>
        public int TxID {
            get {
                return this.txIDField;
            }
            set {
                this.txIDField = value;
            }
        }
        
        /// <remarks/>
        public int Tries {
            get {
                return this.triesField;
            }
            set {
                this.triesField = value;
            }
        }
        
        /// <remarks/>
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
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
        public string RPGUID {
            get {
                return this.rPGUIDField;
            }
            set {
                this.rPGUIDField = value;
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
        public string DepositUid {
            get {
                return this.depositUidField;
            }
            set {
                this.depositUidField = value;
            }
        }
        
        /// <remarks/>
        public string DepositReferenceNumber {
            get {
                return this.depositReferenceNumberField;
            }
            set {
                this.depositReferenceNumberField = value;
            }
        }
    }
}
