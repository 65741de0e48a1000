[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/RequestSchema.xsd")]
public class InputArgumentsType {
    
    private IsConsentAnnualOnFileRequestType isConsentAnnualOnFileField;
    
    private GetPendingPaymentsRequestType getPendingPaymentsField;
    
    private AreConsentAnnualsOnFileRequestType areConsentAnnualsOnFileField;
    
    private ConsentAnnualQueryCustomRequestType consentAnnualQueryCustomField;
    
    private ModifyConsentAnnualRequestType modifyConsentAnnualField;
    
    private ModifyConsentRecurringRequestType modifyConsentRecurringField;
    
    private ConsentAnnualProcessPaymentRequestType consentAnnualProcessPaymentField;
    
    private GetOneTimePaymentUrlRequestType getOneTimePaymentUrlField;
    
    private GetAnnualConsentUrlRequestType getAnnualConsentUrlField;
    
    private GetRecurringConsentUrlRequestType getRecurringConsentUrlField;
    
    private OneTimePaymentWidgetReturnValueRequestType oneTimePaymentWidgetReturnValueField;
    
    private AnnualConsentWidgetReturnValueRequestType annualConsentWidgetReturnValueField;
    
    private RecurringConsentWidgetReturnValueRequestType recurringConsentWidgetReturnValueField;
    
    private ApplyPaymentToDralanoRequestType applyPaymentToDralanoField;
    
    private GetTransactionReceiptRequestType getTransactionReceiptField;
    
    private GetConsentAnnualReceiptRequestType getConsentAnnualReceiptField;
    
    private GetConsentRecurringReceiptRequestType getConsentRecurringReceiptField;
    
    private GetTransactionReceiptRequestType getTransactionReceipt_DSField;
    
    private IsDuplicatePaymentRequestType isDuplicatePaymentField;
    
    private GetConsentAnnualReceiptRequestType getConsentAnnualReceipt_DSField;
    
    private GetConsentRecurringReceiptRequestType getConsentRecurringReceipt_DSField;
    
    private GetReceiptRequestType getReceiptField;
    
    private TransactionVoidRequestType transactionVoidField;
    
    private DecryptStringRequestType decryptStringField;
    
    private GetEnumQuerySelectionsRequestType getEnumQuerySelectionsField;
    
    private CreditCardTransactionHistoryRequestType creditCardTransactionHistoryField;
    
    private GetSettlementHistoryRequestType getSettlementHistoryField;
    
    private GetSettlementHistoryDetailRequestType getSettlementHistoryDetailField;
    
    private GetTransactionsRequestType getTransactionsField;
    
    private CreateSettlementBatchSelectiveRequestType createSettlementBatchSelectiveField;
    
    private GetConsentGeneralQueryRequestType getConsentGeneralQueryField;
    
    private GetConsentAnnualQueryRequestType getConsentAnnualQueryField;
    
    private GetConsentAnnualFullDetailRequestType getConsentAnnualFullDetailField;
    
    private GetConsentRecurringQueryRequestType getConsentRecurringQueryField;
    
    private GetConsentRecurringFullDetailRequestType getConsentRecurringFullDetailField;
    
    private CancelConsentAnnualRequestType cancelConsentAnnualField;
    
    private GetNewSessionKeyRequestType getNewSessionKeyField;
    
    private CancelConsentRecurringRequestType cancelConsentRecurringField;
    
    private GetConsentExpiringQueryRequestType getConsentExpiringQueryField;
    
    private GetRecurringScheduleQueryRequestType getRecurringScheduleQueryField;
    
    private RecurringScheduledPaymentsJobRequestType recurringScheduledPaymentsJobField;
    
    private ModifyRecurringScheduleRequestType modifyRecurringScheduleField;
    
    private CancelRecurringScheduleRequestType cancelRecurringScheduleField;
    
    private GetTransactionStatusRequestType getTransactionStatusField;
    
    private GetServiceCallsAndErrorHistoryRequestType getServiceCallsAndErrorHistoryField;
    
    private GetCreditCardServiceCallRequestType getCreditCardServiceCallField;
    
    private GetCreditCardErrorLogRequestType getCreditCardErrorLogField;
    
    public IsConsentAnnualOnFileRequestType IsConsentAnnualOnFile {
        get {
            return this.isConsentAnnualOnFileField;
        }
        set {
            this.isConsentAnnualOnFileField = value;
        }
    }
    
    public GetPendingPaymentsRequestType GetPendingPayments {
        get {
            return this.getPendingPaymentsField;
        }
        set {
            this.getPendingPaymentsField = value;
        }
    }
    
    public AreConsentAnnualsOnFileRequestType AreConsentAnnualsOnFile {
        get {
            return this.areConsentAnnualsOnFileField;
        }
        set {
            this.areConsentAnnualsOnFileField = value;
        }
    }
    
    public ConsentAnnualQueryCustomRequestType ConsentAnnualQueryCustom {
        get {
            return this.consentAnnualQueryCustomField;
        }
        set {
            this.consentAnnualQueryCustomField = value;
        }
    }
    
    public ModifyConsentAnnualRequestType ModifyConsentAnnual {
        get {
            return this.modifyConsentAnnualField;
        }
        set {
            this.modifyConsentAnnualField = value;
        }
    }
    
    public ModifyConsentRecurringRequestType ModifyConsentRecurring {
        get {
            return this.modifyConsentRecurringField;
        }
        set {
            this.modifyConsentRecurringField = value;
        }
    }
    
    public ConsentAnnualProcessPaymentRequestType ConsentAnnualProcessPayment {
        get {
            return this.consentAnnualProcessPaymentField;
        }
        set {
            this.consentAnnualProcessPaymentField = value;
        }
    }
    
    public GetOneTimePaymentUrlRequestType GetOneTimePaymentUrl {
        get {
            return this.getOneTimePaymentUrlField;
        }
        set {
            this.getOneTimePaymentUrlField = value;
        }
    }
    
    public GetAnnualConsentUrlRequestType GetAnnualConsentUrl {
        get {
            return this.getAnnualConsentUrlField;
        }
        set {
            this.getAnnualConsentUrlField = value;
        }
    }
    
    public GetRecurringConsentUrlRequestType GetRecurringConsentUrl {
        get {
            return this.getRecurringConsentUrlField;
        }
        set {
            this.getRecurringConsentUrlField = value;
        }
    }
    
    public OneTimePaymentWidgetReturnValueRequestType OneTimePaymentWidgetReturnValue {
        get {
            return this.oneTimePaymentWidgetReturnValueField;
        }
        set {
            this.oneTimePaymentWidgetReturnValueField = value;
        }
    }
    
    public AnnualConsentWidgetReturnValueRequestType AnnualConsentWidgetReturnValue {
        get {
            return this.annualConsentWidgetReturnValueField;
        }
        set {
            this.annualConsentWidgetReturnValueField = value;
        }
    }
    
    public RecurringConsentWidgetReturnValueRequestType RecurringConsentWidgetReturnValue {
        get {
            return this.recurringConsentWidgetReturnValueField;
        }
        set {
            this.recurringConsentWidgetReturnValueField = value;
        }
    }
    
    public ApplyPaymentToDralanoRequestType ApplyPaymentToDralano {
        get {
            return this.applyPaymentToDralanoField;
        }
        set {
            this.applyPaymentToDralanoField = value;
        }
    }
    
    public GetTransactionReceiptRequestType GetTransactionReceipt {
        get {
            return this.getTransactionReceiptField;
        }
        set {
            this.getTransactionReceiptField = value;
        }
    }
    
    public GetConsentAnnualReceiptRequestType GetConsentAnnualReceipt {
        get {
            return this.getConsentAnnualReceiptField;
        }
        set {
            this.getConsentAnnualReceiptField = value;
        }
    }
    
    public GetConsentRecurringReceiptRequestType GetConsentRecurringReceipt {
        get {
            return this.getConsentRecurringReceiptField;
        }
        set {
            this.getConsentRecurringReceiptField = value;
        }
    }
    
    public GetTransactionReceiptRequestType GetTransactionReceipt_DS {
        get {
            return this.getTransactionReceipt_DSField;
        }
        set {
            this.getTransactionReceipt_DSField = value;
        }
    }
    
    public IsDuplicatePaymentRequestType IsDuplicatePayment {
        get {
            return this.isDuplicatePaymentField;
        }
        set {
            this.isDuplicatePaymentField = value;
        }
    }
    
    public GetConsentAnnualReceiptRequestType GetConsentAnnualReceipt_DS {
        get {
            return this.getConsentAnnualReceipt_DSField;
        }
        set {
            this.getConsentAnnualReceipt_DSField = value;
        }
    }
    
    public GetConsentRecurringReceiptRequestType GetConsentRecurringReceipt_DS {
        get {
            return this.getConsentRecurringReceipt_DSField;
        }
        set {
            this.getConsentRecurringReceipt_DSField = value;
        }
    }
    
    public GetReceiptRequestType GetReceipt {
        get {
            return this.getReceiptField;
        }
        set {
            this.getReceiptField = value;
        }
    }
    
    public TransactionVoidRequestType TransactionVoid {
        get {
            return this.transactionVoidField;
        }
        set {
            this.transactionVoidField = value;
        }
    }
    
    public DecryptStringRequestType DecryptString {
        get {
            return this.decryptStringField;
        }
        set {
            this.decryptStringField = value;
        }
    }
    
    public GetEnumQuerySelectionsRequestType GetEnumQuerySelections {
        get {
            return this.getEnumQuerySelectionsField;
        }
        set {
            this.getEnumQuerySelectionsField = value;
        }
    }
    
    public CreditCardTransactionHistoryRequestType CreditCardTransactionHistory {
        get {
            return this.creditCardTransactionHistoryField;
        }
        set {
            this.creditCardTransactionHistoryField = value;
        }
    }
    
    public GetSettlementHistoryRequestType GetSettlementHistory {
        get {
            return this.getSettlementHistoryField;
        }
        set {
            this.getSettlementHistoryField = value;
        }
    }
    
    public GetSettlementHistoryDetailRequestType GetSettlementHistoryDetail {
        get {
            return this.getSettlementHistoryDetailField;
        }
        set {
            this.getSettlementHistoryDetailField = value;
        }
    }
    
    public GetTransactionsRequestType GetTransactions {
        get {
            return this.getTransactionsField;
        }
        set {
            this.getTransactionsField = value;
        }
    }
    
    public CreateSettlementBatchSelectiveRequestType CreateSettlementBatchSelective {
        get {
            return this.createSettlementBatchSelectiveField;
        }
        set {
            this.createSettlementBatchSelectiveField = value;
        }
    }
    
    public GetConsentGeneralQueryRequestType GetConsentGeneralQuery {
        get {
            return this.getConsentGeneralQueryField;
        }
        set {
            this.getConsentGeneralQueryField = value;
        }
    }
    
    public GetConsentAnnualQueryRequestType GetConsentAnnualQuery {
        get {
            return this.getConsentAnnualQueryField;
        }
        set {
            this.getConsentAnnualQueryField = value;
        }
    }
    
    public GetConsentAnnualFullDetailRequestType GetConsentAnnualFullDetail {
        get {
            return this.getConsentAnnualFullDetailField;
        }
        set {
            this.getConsentAnnualFullDetailField = value;
        }
    }
    
    public GetConsentRecurringQueryRequestType GetConsentRecurringQuery {
        get {
            return this.getConsentRecurringQueryField;
        }
        set {
            this.getConsentRecurringQueryField = value;
        }
    }
    
    public GetConsentRecurringFullDetailRequestType GetConsentRecurringFullDetail {
        get {
            return this.getConsentRecurringFullDetailField;
        }
        set {
            this.getConsentRecurringFullDetailField = value;
        }
    }
    
    public CancelConsentAnnualRequestType CancelConsentAnnual {
        get {
            return this.cancelConsentAnnualField;
        }
        set {
            this.cancelConsentAnnualField = value;
        }
    }
    
    public GetNewSessionKeyRequestType GetNewSessionKey {
        get {
            return this.getNewSessionKeyField;
        }
        set {
            this.getNewSessionKeyField = value;
        }
    }
    
    public CancelConsentRecurringRequestType CancelConsentRecurring {
        get {
            return this.cancelConsentRecurringField;
        }
        set {
            this.cancelConsentRecurringField = value;
        }
    }
    
    public GetConsentExpiringQueryRequestType GetConsentExpiringQuery {
        get {
            return this.getConsentExpiringQueryField;
        }
        set {
            this.getConsentExpiringQueryField = value;
        }
    }
    
    public GetRecurringScheduleQueryRequestType GetRecurringScheduleQuery {
        get {
            return this.getRecurringScheduleQueryField;
        }
        set {
            this.getRecurringScheduleQueryField = value;
        }
    }
    
    public RecurringScheduledPaymentsJobRequestType RecurringScheduledPaymentsJob {
        get {
            return this.recurringScheduledPaymentsJobField;
        }
        set {
            this.recurringScheduledPaymentsJobField = value;
        }
    }
    
    public ModifyRecurringScheduleRequestType ModifyRecurringSchedule {
        get {
            return this.modifyRecurringScheduleField;
        }
        set {
            this.modifyRecurringScheduleField = value;
        }
    }
    
    public CancelRecurringScheduleRequestType CancelRecurringSchedule {
        get {
            return this.cancelRecurringScheduleField;
        }
        set {
            this.cancelRecurringScheduleField = value;
        }
    }
    
    public GetTransactionStatusRequestType GetTransactionStatus {
        get {
            return this.getTransactionStatusField;
        }
        set {
            this.getTransactionStatusField = value;
        }
    }
    
    public GetServiceCallsAndErrorHistoryRequestType GetServiceCallsAndErrorHistory {
        get {
            return this.getServiceCallsAndErrorHistoryField;
        }
        set {
            this.getServiceCallsAndErrorHistoryField = value;
        }
    }
    
    public GetCreditCardServiceCallRequestType GetCreditCardServiceCall {
        get {
            return this.getCreditCardServiceCallField;
        }
        set {
            this.getCreditCardServiceCallField = value;
        }
    }
    
    public GetCreditCardErrorLogRequestType GetCreditCardErrorLog {
        get {
            return this.getCreditCardErrorLogField;
        }
        set {
            this.getCreditCardErrorLogField = value;
        }
    }
}
