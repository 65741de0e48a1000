/*
 * Carries aggregate charge figures for one annual consent: attempt counts, first and last attempt
 * times, settled, open and remaining amounts, and per-status transaction counts. It is a passive
 * XML container. Every figure arrives precomputed in the response, and no property derives or
 * checks another. GetConsentAnnualFullDetailResponseType holds one as its ConsentAnnualStats
 * element.
 */
namespace BeldaRel.Framework.Payments.Data {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public class ConsentAnnualStatsResponseType {
        
        /// <summary>
        /// ID reads as 0 when its element is absent.
        /// </summary>
        private int idField;
        
        /// <summary>
        /// This IsEnabled is separate from ConsentAnnualResponseType.IsEnabled in the same
        /// full-detail response. Nothing ties the two together, and a missing element reads as
        /// false.
        /// </summary>
        private bool isEnabledField;
        
        /// <summary>
        /// NumChargeAttempts and NumFailedAttempts are not checked against each other. A failed
        /// count above the attempt count is stored as given.
        /// </summary>
        private int numChargeAttemptsField;
        
        private int numFailedAttemptsField;
        
        /// <summary>
        /// If these elements are absent, both dates read as DateTime.MinValue. Callers should
        /// handle that value before formatting it or comparing it.
        /// </summary>
        private System.DateTime firstChargeAttemptField;
        
        private System.DateTime lastChargeAttemptField;
        
        /// <summary>
        /// The decimal amounts serialize as xs:decimal text and keep their exact value, with no
        /// rounding to cents in this class.
        /// </summary>
        private decimal totalDollarsSettledField;
        
        private decimal totalDollarsOpenField;
        
        private decimal lastSettledAmountField;
        
        private decimal lastChargedAmountField;
        
        /// <summary>
        /// RemainingInConsent is not computed from LimitLifeTime and TotalDollarsSettled. With
        /// LimitLifeTime 500, TotalDollarsSettled 200 and no RemainingInConsent element, it reads
        /// 0, not 300.
        /// </summary>
        private decimal remainingInConsentField;
        
        private decimal limitLifeTimeField;
        
        /// <summary>
        /// NumTx is not the sum of NumFailed, NumOpen and NumSettled. Counts of 1, 2 and 3 with
        /// NumTx absent leave NumTx at 0, not 6.
        /// </summary>
        private int numFailedField;
        
        private int numOpenField;
        
        private int numSettledField;
        
        private int numTxField;
        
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
        public bool IsEnabled {
            get {
                return this.isEnabledField;
            }
            set {
                // Like every setter here, this one only stores the value.
                this.isEnabledField = value;
            }
        }
        
        /// <remarks/>
        public int NumChargeAttempts {
            get {
                return this.numChargeAttemptsField;
            }
            set {
                this.numChargeAttemptsField = value;
            }
        }
        
        /// <remarks/>
        public int NumFailedAttempts {
            get {
                return this.numFailedAttemptsField;
            }
            set {
                this.numFailedAttemptsField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime FirstChargeAttempt {
            get {
                return this.firstChargeAttemptField;
            }
            set {
                this.firstChargeAttemptField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastChargeAttempt {
            get {
                return this.lastChargeAttemptField;
            }
            set {
                this.lastChargeAttemptField = value;
            }
        }
        
        /// <remarks/>
        public decimal TotalDollarsSettled {
            get {
                return this.totalDollarsSettledField;
            }
            set {
                this.totalDollarsSettledField = value;
            }
        }
        
        /// <remarks/>
        public decimal TotalDollarsOpen {
            get {
                return this.totalDollarsOpenField;
            }
            set {
                this.totalDollarsOpenField = value;
            }
        }
        
        /// <remarks/>
        public decimal LastSettledAmount {
            get {
                return this.lastSettledAmountField;
            }
            set {
                this.lastSettledAmountField = value;
            }
        }
        
        /// <remarks/>
        public decimal LastChargedAmount {
            get {
                return this.lastChargedAmountField;
            }
            set {
                this.lastChargedAmountField = value;
            }
        }
        
        /// <remarks/>
        public decimal RemainingInConsent {
            get {
                return this.remainingInConsentField;
            }
            set {
                this.remainingInConsentField = value;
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
        public int NumFailed {
            get {
                return this.numFailedField;
            }
            set {
                this.numFailedField = value;
            }
        }
        
        /// <remarks/>
        public int NumOpen {
            get {
                return this.numOpenField;
            }
            set {
                this.numOpenField = value;
            }
        }
        
        /// <remarks/>
        public int NumSettled {
            get {
                return this.numSettledField;
            }
            set {
                this.numSettledField = value;
            }
        }
        
        /// <remarks/>
        public int NumTx {
            get {
                return this.numTxField;
            }
            set {
                this.numTxField = value;
            }
        }
    }
}
