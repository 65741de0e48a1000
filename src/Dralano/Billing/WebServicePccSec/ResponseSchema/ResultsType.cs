using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dralano.Billing.WebServicePccSec.ResponseSchema {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ResponseSchema.xsd")]
    public partial class ResultsType {
        private IsConsentAnnualOnFileResponseType isConsentAnnualOnFileField;
        private AreConsentAnnualsOnFileResponseType areConsentAnnualsOnFileField;
        private ConsentAnnualQueryCustomResponseType consentAnnualQueryCustomField;
        private GetPendingPaymentsResponseType getPendingPaymentsField;
        private IsDuplicatePaymentResponseType isDuplicatePaymentField;
        private ModifyConsentAnnualResponseType modifyConsentAnnualField;
        private ModifyConsentRecurringResponseType modifyConsentRecurringField;
        private CreditCardSalesResponseType creditCardSalesField;
        private ConsentAnnualProcessPaymentResponseType consentAnnualProcessPaymentField;
        private GetOneTimePaymentUrlResponseType getOneTimePaymentUrlField;
        private GetAnnualConsentUrlResponseType getAnnualConsentUrlField;
        private GetRecurringConsentUrlResponseType getRecurringConsentUrlField;
        private OneTimePaymentWidgetReturnValueResponseType oneTimePaymentWidgetReturnValueField;
        private AnnualConsentWidgetReturnValueResponseType annualConsentWidgetReturnValueField;
        private RecurringConsentWidgetReturnValueResponseType recurringConsentWidgetReturnValueField;
        private ApplyPaymentToDralanoResponseType applyPaymentToDralanoField;
        private GetTransactionReceiptResponseType getTransactionReceiptField;
        private GetTransactionReceiptResponseType getTransactionReceipt_DSField;
        private GetConsentAnnualReceiptResponseType getConsentAnnualReceiptField;
        private GetConsentAnnualReceiptResponseType getConsentAnnualReceipt_DSField;
        private GetConsentRecurringReceiptResponseType getConsentRecurringReceiptField;
        private GetConsentRecurringReceiptResponseType getConsentRecurringReceipt_DSField;
        private GetReceiptResponseType getReceiptField;
        private TransactionVoidResponseType transactionVoidField;
        private DecryptStringResponseType decryptStringField;
        private GetEnumQuerySelectionsResponseType[] getEnumQuerySelectionsField;
        
        private GetSettlementHistoryResponseType getSettlementHistoryField;

        private GetSettlementHistoryDetailResponseType getSettlementHistoryDetailField;

        private GetTransactionsResponseType getTransactionsField;

        private CreateSettlementBatchSelectiveResponseType createSettlementBatchSelectiveField;
        
        private GetConsentGeneralQueryResponseType getConsentGeneralQueryField;

        private GetConsentAnnualQueryResponseType getConsentAnnualQueryField;

        private GetConsentAnnualFullDetailResponseType getConsentAnnualFullDetailField;

        private GetConsentRecurringQueryResponseType getConsentRecurringQueryField;

        private GetConsentRecurringFullDetailResponseType getConsentRecurringFullDetailField;

        private GetRecurringScheduleQueryResponseType getRecurringScheduleQueryField;

        private ModifyRecurringScheduleResponseType modifyRecurringScheduleField;

        private CancelRecurringScheduleResponseType cancelRecurringScheduleField;

        private RecurringScheduledPaymentsJobResponseType recurringScheduledPaymentsJobField;
        private CancelConsentAnnualResponseType cancelConsentAnnualField;

        private CancelConsentRecurringResponseType cancelConsentRecurringField;
        private GetConsentExpiringQueryResponseType getConsentExpiringQueryField;

        private GetTransactionStatusResponseType getTransactionStatusField;

        private GetServiceCallsAndErrorHistoryResponseType getServiceCallsAndErrorHistoryField;

        private GetCreditCardServiceCallResponseType getCreditCardServiceCallField;

        private GetCreditCardErrorLogResponseType getCreditCardErrorLogField;

        private GetNewSessionKeyResponseType getNewSessionKeyField;
        /// <remarks/>
        public IsConsentAnnualOnFileResponseType IsConsentAnnualOnFile {
            get {
                return this.isConsentAnnualOnFileField;
            }
            set {
                this.isConsentAnnualOnFileField = value;
            }
        }
        
        /// <remarks/>
        public AreConsentAnnualsOnFileResponseType AreConsentAnnualsOnFile {
            get {
                return this.areConsentAnnualsOnFileField;
            }
            set {
                this.areConsentAnnualsOnFileField = value;
            }
        }
        
        /// <remarks/>
        public ConsentAnnualQueryCustomResponseType ConsentAnnualQueryCustom {
            get {
                return this.consentAnnualQueryCustomField;
            }
            set {
                this.consentAnnualQueryCustomField = value;
            }
        }
        
        /// <remarks/>
        public GetPendingPaymentsResponseType GetPendingPayments {
            get {
                return this.getPendingPaymentsField;
            }
            set {
                this.getPendingPaymentsField = value;
            }
        }

        /// <remarks/>
        public IsDuplicatePaymentResponseType IsDuplicatePayment {
            get {
                return this.isDuplicatePaymentField;
            }
            set {
                this.isDuplicatePaymentField = value;
            }
        }

        /// <remarks/>
        public ModifyConsentAnnualResponseType ModifyConsentAnnual {
            get {
                return this.modifyConsentAnnualField;
            }
            set {
                this.modifyConsentAnnualField = value;
            }
        }

        /// <remarks/>
        public ModifyConsentRecurringResponseType ModifyConsentRecurring {
            get {
                return this.modifyConsentRecurringField;
            }
            set {
                this.modifyConsentRecurringField = value;
            }
        }

        /// <remarks/>
        public CreditCardSalesResponseType CreditCardSales {
            get {
                return this.creditCardSalesField;
            }
            set {
                this.creditCardSalesField = value;
            }
        }

        /// <remarks/>
        public ConsentAnnualProcessPaymentResponseType ConsentAnnualProcessPayment {
            get {
                return this.consentAnnualProcessPaymentField;
            }
            set {
                this.consentAnnualProcessPaymentField = value;
            }
        }
        
        /// <remarks/>
        public GetOneTimePaymentUrlResponseType GetOneTimePaymentUrl {
            get {
                return this.getOneTimePaymentUrlField;
            }
            set {
                this.getOneTimePaymentUrlField = value;
            }
        }
        
        /// <remarks/>
        public GetAnnualConsentUrlResponseType GetAnnualConsentUrl {
            get {
                return this.getAnnualConsentUrlField;
            }
            set {
                this.getAnnualConsentUrlField = value;
            }
        }
        
        /// <remarks/>
        public GetRecurringConsentUrlResponseType GetRecurringConsentUrl {
            get {
                return this.getRecurringConsentUrlField;
            }
            set {
                this.getRecurringConsentUrlField = value;
            }
        }

        /// <remarks/>
        public OneTimePaymentWidgetReturnValueResponseType OneTimePaymentWidgetReturnValue {
            get {
                return this.oneTimePaymentWidgetReturnValueField;
            }
            set {
                this.oneTimePaymentWidgetReturnValueField = value;
            }
        }
        
        /// <remarks/>
        public AnnualConsentWidgetReturnValueResponseType AnnualConsentWidgetReturnValue {
            get {
                return this.annualConsentWidgetReturnValueField;
            }
            set {
                this.annualConsentWidgetReturnValueField = value;
            }
        }
        
        /// <remarks/>
        public RecurringConsentWidgetReturnValueResponseType RecurringConsentWidgetReturnValue {
            get {
                return this.recurringConsentWidgetReturnValueField;
            }
            set {
                this.recurringConsentWidgetReturnValueField = value;
            }
        }
        
        /// <remarks/>
        public ApplyPaymentToDralanoResponseType ApplyPaymentToDralano {
            get {
                return this.applyPaymentToDralanoField;
            }
            set {
                this.applyPaymentToDralanoField = value;
            }
        }
        
        /// <remarks/>
        public GetTransactionReceiptResponseType GetTransactionReceipt {
            get {
                return this.getTransactionReceiptField;
            }
            set {
                this.getTransactionReceiptField = value;
            }
        }

        /// <remarks/>
        public GetTransactionReceiptResponseType GetTransactionReceipt_DS {
            get {
                return this.getTransactionReceipt_DSField;
            }
            set {
                this.getTransactionReceipt_DSField = value;
            }
        }
        
        /// <remarks/>
        public GetConsentAnnualReceiptResponseType GetConsentAnnualReceipt {
            get {
                return this.getConsentAnnualReceiptField;
            }
            set {
                this.getConsentAnnualReceiptField = value;
            }
        }
        
        /// <remarks/>
        public GetConsentAnnualReceiptResponseType GetConsentAnnualReceipt_DS {
            get {
                return this.getConsentAnnualReceipt_DSField;
            }
            set {
                this.getConsentAnnualReceipt_DSField = value;
            }
        }
        
        /// <remarks/>
        public GetConsentRecurringReceiptResponseType GetConsentRecurringReceipt {
            get {
                return this.getConsentRecurringReceiptField;
            }
            set {
                this.getConsentRecurringReceiptField = value;
            }
        }
        
        /// <remarks/>
        public GetConsentRecurringReceiptResponseType GetConsentRecurringReceipt_DS {
            get {
                return this.getConsentRecurringReceipt_DSField;
            }
            set {
                this.getConsentRecurringReceipt_DSField = value;
            }
        }
        
        /// <remarks/>
        public GetReceiptResponseType GetReceipt {
            get {
                return this.getReceiptField;
            }
            set {
                this.getReceiptField = value;
            }
        }

        /// <remarks/>
        public TransactionVoidResponseType TransactionVoid {
            get {
                return this.transactionVoidField;
            }
            set {
                this.transactionVoidField = value;
            }
        }

        /// <remarks/>
        public DecryptStringResponseType DecryptString {
            get {
                return this.decryptStringField;
            }
            set {
                this.decryptStringField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("GetEnumQuerySelections")]
        public GetEnumQuerySelectionsResponseType[] GetEnumQuerySelections {
            get {
                return this.getEnumQuerySelectionsField;
            }
            set {
                this.getEnumQuerySelectionsField = value;
            }
        }

        /// <remarks/>
        public GetSettlementHistoryResponseType GetSettlementHistory {
            get {
                return this.getSettlementHistoryField;
            }
            set {
                this.getSettlementHistoryField = value;
            }
        }

        /// <remarks/>
        public GetSettlementHistoryDetailResponseType GetSettlementHistoryDetail {
            get {
                return this.getSettlementHistoryDetailField;
            }
            set {
                this.getSettlementHistoryDetailField = value;
            }
        }

        /// <remarks/>
        public GetTransactionsResponseType GetTransactions {
            get {
                return this.getTransactionsField;
            }
            set {
                this.getTransactionsField = value;
            }
        }

        /// <remarks/>
        public CreateSettlementBatchSelectiveResponseType CreateSettlementBatchSelective {
            get {
                return this.createSettlementBatchSelectiveField;
            }
            set {
                this.createSettlementBatchSelectiveField = value;
            }
        }
        
        /// <remarks/>
        public GetConsentGeneralQueryResponseType GetConsentGeneralQuery {
            get {
                return this.getConsentGeneralQueryField;
            }
            set {
                this.getConsentGeneralQueryField = value;
            }
        }

        /// <remarks/>
        public GetConsentAnnualQueryResponseType GetConsentAnnualQuery {
            get {
                return this.getConsentAnnualQueryField;
            }
            set {
                this.getConsentAnnualQueryField = value;
            }
        }

        /// <remarks/>
        public GetConsentAnnualFullDetailResponseType GetConsentAnnualFullDetail {
            get {
                return this.getConsentAnnualFullDetailField;
            }
            set {
                this.getConsentAnnualFullDetailField = value;
            }
        }

        /// <remarks/>
        public GetConsentRecurringQueryResponseType GetConsentRecurringQuery {
            get {
                return this.getConsentRecurringQueryField;
            }
            set {
                this.getConsentRecurringQueryField = value;
            }
        }

        /// <remarks/>
        public GetConsentRecurringFullDetailResponseType GetConsentRecurringFullDetail {
            get {
                return this.getConsentRecurringFullDetailField;
            }
            set {
                this.getConsentRecurringFullDetailField = value;
            }
        }

        /// <remarks/>
        public GetRecurringScheduleQueryResponseType GetRecurringScheduleQuery {
            get {
                return this.getRecurringScheduleQueryField;
            }
            set {
                this.getRecurringScheduleQueryField = value;
            }
        }

        /// <remarks/>
        public ModifyRecurringScheduleResponseType ModifyRecurringSchedule {
            get {
                return this.modifyRecurringScheduleField;
            }
            set {
                this.modifyRecurringScheduleField = value;
            }
        }

        /// <remarks/>
        public CancelRecurringScheduleResponseType CancelRecurringSchedule {
            get {
                return this.cancelRecurringScheduleField;
            }
            set {
                this.cancelRecurringScheduleField = value;
            }
        }

        /// <remarks/>
        public RecurringScheduledPaymentsJobResponseType RecurringScheduledPaymentsJob {
            get {
                return this.recurringScheduledPaymentsJobField;
            }
            set {
                this.recurringScheduledPaymentsJobField = value;
            }
        }
        /// <remarks/>
        public CancelConsentAnnualResponseType CancelConsentAnnual {
            get {
                return this.cancelConsentAnnualField;
            }
            set {
                this.cancelConsentAnnualField = value;
            }
        }

        /// <remarks/>
        public CancelConsentRecurringResponseType CancelConsentRecurring {
            get {
                return this.cancelConsentRecurringField;
            }
            set {
                this.cancelConsentRecurringField = value;
            }
        }

        /// <remarks/>
        public GetConsentExpiringQueryResponseType GetConsentExpiringQuery {
            get {
                return this.getConsentExpiringQueryField;
            }
            set {
                this.getConsentExpiringQueryField = value;
            }
        }

        /// <remarks/>
        public GetTransactionStatusResponseType GetTransactionStatus {
            get {
                return this.getTransactionStatusField;
            }
            set {
                this.getTransactionStatusField = value;
            }
        }
        /// <remarks/>
        public GetServiceCallsAndErrorHistoryResponseType GetServiceCallsAndErrorHistory {
            get {
                return this.getServiceCallsAndErrorHistoryField;
            }
            set {
                this.getServiceCallsAndErrorHistoryField = value;
            }
        }

        /// <remarks/>
        public GetCreditCardServiceCallResponseType GetCreditCardServiceCall {
            get {
                return this.getCreditCardServiceCallField;
            }
            set {
                this.getCreditCardServiceCallField = value;
            }
        }

        /// <remarks/>
        public GetCreditCardErrorLogResponseType GetCreditCardErrorLog {
            get {
                return this.getCreditCardErrorLogField;
            }
            set {
                this.getCreditCardErrorLogField = value;
            }
        }

        /// <remarks/>
        public GetNewSessionKeyResponseType GetNewSessionKey {
            get {
                return this.getNewSessionKeyField;
            }
            set {
                this.getNewSessionKeyField = value;
            }
        }

              
    }
}
