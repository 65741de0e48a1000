/*
 * Wraps a record count and a list of annual consent records for one XML query response.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class GetConsentAnnualQueryResponseType {
        
        /// <summary>
        /// NumRecords is read separately from the array. With NumRecords 5 and three ConsentAnnual
        /// elements, the array has length 3 and NumRecords stays 5.
        /// </summary>
        private int numRecordsField;
        
        private ConsentAnnualResponseType[] consentAnnualField;
        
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
        [global::System.Xml.Serialization.XmlElementAttribute("ConsentAnnual")]
        public ConsentAnnualResponseType[] ConsentAnnual {
            // Each record appears as a repeated ConsentAnnual element directly under the parent,
            // with no wrapper. When none appear, the array stays null rather than empty.
            get {
                return this.consentAnnualField;
            }
            set {
                this.consentAnnualField = value;
            }
        }
    }
}
