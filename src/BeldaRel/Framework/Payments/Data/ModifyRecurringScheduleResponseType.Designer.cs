#pragma warning disable 1591

namespace BeldaRel.Framework.Payments.Data {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class ModifyRecurringScheduleResponseType {
        
        private int numRecordsField;
        
        private RecurringSchedLineResponseType[] recurringSchedLineField;
        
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
        [global::System.Xml.Serialization.XmlElementAttribute("RecurringSchedLine")]
        public RecurringSchedLineResponseType[] RecurringSchedLine {
            get {
                return this.recurringSchedLineField;
            }
            set {
                this.recurringSchedLineField = value;
            }
        }
    }
}

#pragma warning restore 1591
