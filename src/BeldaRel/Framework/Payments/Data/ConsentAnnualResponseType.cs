/*
 * Holds one annual consent record for XML responses: the ids that link it to an account holder,
 * customer and merchant, the names, the active window, the spending limits and the audit fields.
 * Properties map one-to-one onto private fields, and XmlSerializer writes them as elements named
 * after each property in declaration order. GetConsentAnnualQueryResponseType carries an array of
 * these, and GetConsentAnnualFullDetailResponseType carries one alongside its holder, customer and
 * stats records.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class ConsentAnnualResponseType {
        
        /// <summary>
        /// ID and the other int ids in this class read as 0 when their element is missing, so an id
        /// of 0 cannot be told apart from an absent one.
        /// </summary>
        private int idField;
        
        /// <summary>
        /// AcctHolderID is the only link from this record to an account holder. The holder object
        /// itself is not held here; the full-detail type carries it separately.
        /// </summary>
        private int acctHolderIDField;
        
        /// <summary>
        /// AcctNo is stored as given, and nothing here masks or formats it.
        /// </summary>
        private string acctNoField;
        
        private int custIDField;
        
        private int merchIDField;
        
        /// <summary>
        /// The element is named CustomerRefID here and in ConsentGeneralResponseType, while
        /// ConsentRecurringResponseType uses CustRefID. Mapping code must pick the right property
        /// for each type.
        /// </summary>
        private string customerRefIDField;
        
        /// <summary>
        /// RPGUID is a string, not a Guid, so a malformed value is not rejected on read.
        /// </summary>
        private string rPGUIDField;
        
        private string serviceDescripField;
        
        private string acctHolderLastNameField;
        
        private string acctHolderFirstNameField;
        
        private string respPartyLastNameField;
        
        private string respPartyFirstNameField;
        
        /// <summary>
        /// IsEnabled defaults to false, so a response that omits it reads as disabled.
        /// </summary>
        private bool isEnabledField;
        
        /// <summary>
        /// StartDate, EndDate and NumDays are independent values. Nothing here computes NumDays
        /// from the two dates or checks that EndDate follows StartDate. A missing date reads as
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime startDateField;
        
        private System.DateTime endDateField;
        
        private int numDaysField;
        
        /// <summary>
        /// LimitPerCharge and LimitLifeTime are exact decimals with no cross-check. For example, a
        /// LimitPerCharge of 200 with a LimitLifeTime of 100 is stored without complaint.
        /// </summary>
        private decimal limitPerChargeField;
        
        private decimal limitLifeTimeField;
        
        /// <summary>
        /// AuthTxID reads as 0 when absent.
        /// </summary>
        private int authTxIDField;
        
        /// <summary>
        /// CreatedOn and ModifiedOn fall back to DateTime.MinValue when missing.
        /// </summary>
        private System.DateTime createdOnField;
        
        /// <summary>
        /// This type has CreatedBy but no ModifiedBy property, unlike the general and recurring
        /// consent types. XmlSerializer skips a ModifiedBy element in the XML by default instead of
        /// failing, so that value is simply lost here.
        /// </summary>
        private string createdByField;
        
        private System.DateTime modifiedOnField;
        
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
        public string AcctNo {
            get {
                return this.acctNoField;
            }
            set {
                this.acctNoField = value;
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
        public int MerchID {
            get {
                return this.merchIDField;
            }
            set {
                this.merchIDField = value;
            }
        }
        
        /// <remarks/>
        public string CustomerRefID {
            get {
                return this.customerRefIDField;
            }
            set {
                this.customerRefIDField = value;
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
        public bool IsEnabled {
            get {
                return this.isEnabledField;
            }
            set {
                this.isEnabledField = value;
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
        public int NumDays {
            get {
                return this.numDaysField;
            }
            set {
                this.numDaysField = value;
            }
        }
        
        /// <remarks/>
        public decimal LimitPerCharge {
            get {
                return this.limitPerChargeField;
            }
            set {
                // The setter stores the decimal unchanged, with no rounding to a fixed number of
                // places.
                this.limitPerChargeField = value;
            }
        }
        
        /// <remarks/>
        public decimal LimitLifeTime {
            get {
                return this.limitLifeTimeField;
            }
            set {
                this.limitLifeTimeField = value;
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
    }
}
