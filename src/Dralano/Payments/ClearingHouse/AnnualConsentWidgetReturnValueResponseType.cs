using System.Xml.Serialization;

namespace Dralano.Payments.ClearingHouse
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class AnnualConsentWidgetReturnValueResponseType {
        
        private bool isCancelField;
        
        private string accountIDOfCardHolderField;
        
        private string accountResponsiblePartyUidField;
        
        private decimal amountField;
        
        private string approvalCodeReturnByBankField;
        
        private string cardTypeNameDralanoField;
        
        private string cardTypeNameClearingHouseField;
        
        private string creditCardNumberLastDigitsField;
        
        private string firstNameField;
        
        private string lastNameField;
        
        private string paymentTypeUidField;
        
        private string serviceDescriptionField;
        
        private int consentIDField;
        
        /// <remarks/>
        public bool IsCancel {
            get {
                return this.isCancelField;
            }
            set {
                this.isCancelField = value;
            }
        }
        
        /// <remarks/>
        public string AccountIDOfCardHolder {
            get {
                return this.accountIDOfCardHolderField;
            }
            set {
                this.accountIDOfCardHolderField = value;
            }
        }
        
        /// <remarks/>
        public string AccountResponsiblePartyUid {
            get {
                return this.accountResponsiblePartyUidField;
            }
            set {
                this.accountResponsiblePartyUidField = value;
            }
        }
        
        /// <remarks/>
        public decimal Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        /// <remarks/>
        public string ApprovalCodeReturnByBank {
            get {
                return this.approvalCodeReturnByBankField;
            }
            set {
                this.approvalCodeReturnByBankField = value;
            }
        }
        
        /// <remarks/>
        public string CardTypeNameDralano {
            get {
                return this.cardTypeNameDralanoField;
            }
            set {
                this.cardTypeNameDralanoField = value;
            }
        }
        
        /// <remarks/>
        public string CardTypeNameClearingHouse {
            get {
                return this.cardTypeNameClearingHouseField;
            }
            set {
                this.cardTypeNameClearingHouseField = value;
            }
        }
        
        /// <remarks/>
        public string CreditCardNumberLastDigits {
            get {
                return this.creditCardNumberLastDigitsField;
            }
            set {
                this.creditCardNumberLastDigitsField = value;
            }
        }
        
        /// <remarks/>
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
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
        public string PaymentTypeUid {
            get {
                return this.paymentTypeUidField;
            }
            set {
                this.paymentTypeUidField = value;
            }
        }
        
        /// <remarks/>
        public string ServiceDescription {
            get {
                return this.serviceDescriptionField;
            }
            set {
                this.serviceDescriptionField = value;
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
    }
}
