/*
 * Holds one customer's contact details, reference fields, timestamps and merchant id for XML
 * responses. Its first eleven properties match AccountHolderDetailResponseType in name and order.
 * It then adds ClientRefID and Service before the timestamps and has no card or account fields.
 * The two classes share no base type here. Both full-detail response types embed one as their
 * EndCustomer element.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class CustomerDetailResponseType {
        
        /// <summary>
        /// ID reads as 0 when its element is missing.
        /// </summary>
        private int idField;
        
        /// <summary>
        /// The string fields default to null. A null value is omitted on write, while an empty
        /// element reads back as an empty string.
        /// </summary>
        private string firstNameField;
        
        private string lastNameField;
        
        private string companyField;
        
        private string address1Field;
        
        private string address2Field;
        
        private string cityField;
        
        private string stateField;
        
        private string zipField;
        
        /// <summary>
        /// Phone and Email are plain strings with no format check.
        /// </summary>
        private string phoneField;
        
        private string emailField;
        
        /// <summary>
        /// ClientRefID is this type's reference field. The consent types use CustomerRefID or
        /// CustRefID instead, and nothing here links them.
        /// </summary>
        private string clientRefIDField;
        
        /// <summary>
        /// Service is stored as given, with no allowed-value check.
        /// </summary>
        private string serviceField;
        
        /// <summary>
        /// A missing CreatedOn reads as DateTime.MinValue.
        /// </summary>
        private System.DateTime createdOnField;
        
        /// <summary>
        /// LastChanged is set on its own, and nothing keeps it at or after CreatedOn.
        /// </summary>
        private System.DateTime lastChangedField;
        
        /// <summary>
        /// MerchID reads as 0 when absent, the same as an explicit 0.
        /// </summary>
        private int merchIDField;
        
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
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        /// <remarks/>
        public string Address1 {
            get {
                return this.address1Field;
            }
            set {
                this.address1Field = value;
            }
        }
        
        /// <remarks/>
        public string Address2 {
            get {
                return this.address2Field;
            }
            set {
                this.address2Field = value;
            }
        }
        
        /// <remarks/>
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        /// <remarks/>
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        /// <remarks/>
        public string Zip {
            get {
                return this.zipField;
            }
            set {
                this.zipField = value;
            }
        }
        
        /// <remarks/>
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string ClientRefID {
            get {
                return this.clientRefIDField;
            }
            set {
                this.clientRefIDField = value;
            }
        }
        
        /// <remarks/>
        public string Service {
            get {
                return this.serviceField;
            }
            set {
                this.serviceField = value;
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
        public System.DateTime LastChanged {
            get {
                return this.lastChangedField;
            }
            set {
                this.lastChangedField = value;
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
    }
}
