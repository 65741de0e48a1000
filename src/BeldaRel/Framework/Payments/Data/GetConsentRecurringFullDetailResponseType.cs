/*
 * Bundles one recurring consent with its account holder and end customer as three child elements
 * of a single XML response. Unlike the annual full-detail type, it carries no stats element. Each
 * property stores the reference it is given, and nothing checks that the records belong together.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class GetConsentRecurringFullDetailResponseType {
        
        /// <summary>
        /// A missing child element leaves its property null, so each of the three needs a null
        /// check before use.
        /// </summary>
        private ConsentRecurringResponseType consentRecurringField;
        
        private AccountHolderDetailResponseType accountHolderField;
        
        private CustomerDetailResponseType endCustomerField;
        
        /// <remarks/>
        public ConsentRecurringResponseType ConsentRecurring {
            get {
                return this.consentRecurringField;
            }
            set {
                this.consentRecurringField = value;
            }
        }
        
        /// <remarks/>
        public AccountHolderDetailResponseType AccountHolder {
            get {
                return this.accountHolderField;
            }
            set {
                this.accountHolderField = value;
            }
        }
        
        /// <remarks/>
        public CustomerDetailResponseType EndCustomer {
            // This element is named EndCustomer after the property, not after
            // CustomerDetailResponseType.
            get {
                return this.endCustomerField;
            }
            set {
                this.endCustomerField = value;
            }
        }
    }
}
