/*
 * Wraps one credit card service call for the code that sends it. The constructor builds a
 * ClientRequestType whose InputArguments holds one preset object per action, and the caller fills
 * the one its action needs. RequestMessage turns that request into an XML string for sending. The
 * reply XML is then assigned to ResponseMessage, which builds the ServerResponseType that
 * ServerResponse and IsSuccess read; nothing else assigns the response, so IsSuccess needs
 * ResponseMessage to be set first. Dispose walks InputArguments by reflection, nulls every nested
 * object reference it finds, then drops both halves.
 */
#region Using directives

using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

#endregion

namespace Framework.CreditCard.RequestResponseSchema
{
    /// <summary>
    /// Keeps the outgoing request and the parsed reply in one object, so a single instance carries
    /// a call from building its XML through checking its result.
    /// </summary>
    public class AppServerCreditCardRequest : IDisposable
    {
        /// <summary>
        /// Built in full by the parameterless constructor and handed out by reference through
        /// ClientRequest, so callers edit this very instance and the next RequestMessage read picks
        /// up their changes.
        /// </summary>
        private ClientRequestType _clientRequest;
        /// <summary>
        /// Stays null until ResponseMessage is assigned; each assignment replaces it with a freshly
        /// deserialized object rather than merging into the old one.
        /// </summary>
        private ServerResponseType _serverResponse;

        /// <summary>
        /// The whole request object is serialized, so every preset value below goes out with the
        /// request unless the caller overwrites it or nulls that action's member. The presets are
        /// what an untouched field carries, not values the caller must supply.
        /// </summary>
        public AppServerCreditCardRequest()
        {
            //------------------------------------------------
            // New instance will immediately have all members instantiated.  This will
            // greatly ease the job of the caller.  They're just going to have to nullify
            // the ones they're not using before passing the object off to another process
            // boundary.
            //------------------------------------------------
            _clientRequest = new ClientRequestType();
            //-----------------------------------------------                                                                    
            _clientRequest.InputArguments = new InputArgumentsType();
            // UID fields here and throughout are strings preset to the text of Guid.Empty rather
            // than left null, so each one carries that text until the caller sets a real
            // identifier.
            _clientRequest.InputArguments.IsConsentAnnualOnFile = new IsConsentAnnualOnFileRequestType()
            { AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.GetPendingPayments = new GetPendingPaymentsRequestType()
            { AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.AreConsentAnnualsOnFile = new AreConsentAnnualsOnFileRequestType()
            {  AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            // ConsentId starts at -2 here, where most other actions start their consent ID at 0.
            // IsEnabled starts true, so an untouched query sends that flag as true.
            _clientRequest.InputArguments.ConsentAnnualQueryCustom = new ConsentAnnualQueryCustomRequestType()
            {
                AccountResponsiblePartyUid = Guid.Empty.ToString()
                ,StartDate = DateTime.MinValue
                ,EndDate = DateTime.MinValue
                ,AcctHolderLastName = String.Empty
                ,AcctHolderFirstName = String.Empty
                ,CreatedOn = System.DateTime.MinValue
                ,ConsentId = -2
                ,CustRefId = String.Empty
                ,IsEnabled = true
            };
            // Decimal.Parse("0") yields 0m, numerically equal to the 0.00m literals used elsewhere
            // but with scale 0, so it formats as 0 rather than 0.00.
            _clientRequest.InputArguments.ModifyConsentAnnual = new ModifyConsentAnnualRequestType()
            {
                  ConsentId = 0
                , ExpMonth = 0
                , ExpYear = 0
                , Email = String.Empty
                , Notes = String.Empty
                , ZipCode = String.Empty
                , NumDays = 0
                , LimitLifeTime = Decimal.Parse("0")
            };
            _clientRequest.InputArguments.ModifyConsentRecurring = new ModifyConsentRecurringRequestType()
            {
                  ConsentId = 0
                , ExpMonth = 0
                , ExpYear = 0
                , Email = String.Empty
                , Notes = String.Empty
                , ZipCode = String.Empty
            };
            // ApplicationSubmittingPayment is an int field that starts at 0 here, whereas
            // ApplyPaymentToDralano below starts from the nested enum's Other value, -1.
            _clientRequest.InputArguments.ConsentAnnualProcessPayment = new ConsentAnnualProcessPaymentRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , AppointmentUid = Guid.Empty.ToString()
                , DepositMacroUid = Guid.Empty.ToString()
                , ARBatchUid = Guid.Empty.ToString()
                , FinancialCenterUid = Guid.Empty.ToString()
                , CardTypeName = String.Empty
                , Notes = String.Empty
                , ConsentId = 0
                , PaymentAmount = 0.00m
                , PaymentTypeUid = Guid.Empty.ToString()
                ,ApplicationSubmittingPayment = 0
            };
            _clientRequest.InputArguments.GetOneTimePaymentUrl = new GetOneTimePaymentUrlRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , PaymentAmount = 0
                , RedirectURL = String.Empty
                , CreditCardNote = String.Empty
                , MerchantId = 0
            };
            _clientRequest.InputArguments.GetAnnualConsentUrl = new GetAnnualConsentUrlRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , CreditCardNote = String.Empty
            };
            _clientRequest.InputArguments.GetRecurringConsentUrl = new GetRecurringConsentUrlRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , CreditCardNote = String.Empty
            };
            // Each of the three widget return-value requests carries a pipe as DelimiterCharacter
            // next to an empty DelimitedPaymentResponse; the caller replaces the delimiter only if
            // the returned text uses a different one.
            _clientRequest.InputArguments.OneTimePaymentWidgetReturnValue = new OneTimePaymentWidgetReturnValueRequestType()
            {
                  DelimitedPaymentResponse = String.Empty
                , DelimiterCharacter = "|"
                , AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.AnnualConsentWidgetReturnValue = new AnnualConsentWidgetReturnValueRequestType()
            {
                  DelimitedPaymentResponse = String.Empty
                , DelimiterCharacter = "|"
                , AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.RecurringConsentWidgetReturnValue = new RecurringConsentWidgetReturnValueRequestType()
            {
                  DelimitedPaymentResponse = String.Empty
                , DelimiterCharacter = "|"
                , AccountResponsiblePartyUid = Guid.Empty.ToString()
            };
            // UpdateCreditCardTransactionHistory starts true, so leaving it alone sends true.
            // ApplicationSubmittingPayment is the nested enum cast to int, giving -1 for Other.
            // IsPartial starts false with PartialAuthAmount 0.00M.
            _clientRequest.InputArguments.ApplyPaymentToDralano = new ApplyPaymentToDralanoRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , ARBatchUid = Guid.Empty.ToString()
                , PaymentAmount = 0.00m
                , TxID = 0
                , AppointmentUid = Guid.Empty.ToString()
                , DepositMacroUid = Guid.Empty.ToString()
                , Notes = String.Empty
                , CardTypeName = String.Empty
                , PaymentTypeUid = Guid.Empty.ToString()
                , UpdateCreditCardTransactionHistory = true
                ,ApplicationSubmittingPayment = (int)ApplicationSubmittingPayment.Other
                ,IsPartial = false
                ,PartialAuthAmount = 0.00M
            };
            // RecipientEnumText is plain text, not an enum, so every receipt request, including
            // the _DS variants that reuse the same request types, sends "CUST" unless the caller
            // overwrites it.
            _clientRequest.InputArguments.GetTransactionReceipt = new GetTransactionReceiptRequestType()
            {
                  TxID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.GetConsentAnnualReceipt = new GetConsentAnnualReceiptRequestType()
            {
                  ConsentID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.GetConsentRecurringReceipt = new GetConsentRecurringReceiptRequestType()
            {
                  ConsentID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.GetTransactionReceipt_DS = new GetTransactionReceiptRequestType()
            {
                  TxID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.IsDuplicatePayment = new IsDuplicatePaymentRequestType()
            {
                  TxID = 0
            };
            _clientRequest.InputArguments.GetConsentAnnualReceipt_DS = new GetConsentAnnualReceiptRequestType()
            {
                  ConsentID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.GetConsentRecurringReceipt_DS = new GetConsentRecurringReceiptRequestType()
            {
                  ConsentID = 0
                , RecipientEnumText = "CUST"
            };
            _clientRequest.InputArguments.GetReceipt = new GetReceiptRequestType()
            {
                  ID = 0
                , UID = ""
                , RecipientEnumText = "CUST"
            };
            // TransactionVoid, DecryptString and CreditCardTransactionHistory get no initializer,
            // so their fields hold whatever their own constructors give.
            _clientRequest.InputArguments.TransactionVoid = new TransactionVoidRequestType();
            _clientRequest.InputArguments.DecryptString = new DecryptStringRequestType();
            _clientRequest.InputArguments.GetEnumQuerySelections = new GetEnumQuerySelectionsRequestType()
            {
                QueryKeyName = String.Empty
            };
            _clientRequest.InputArguments.CreditCardTransactionHistory = new CreditCardTransactionHistoryRequestType();
            // DateTime.Now is read once for CreatedOnBegin and again for CreatedOnEnd at
            // construction, so an untouched request covers a single moment. CreatedOnEnd may be a
            // few ticks later, and a wrapper sent long after it was built still carries its
            // construction time.
            _clientRequest.InputArguments.GetSettlementHistory = new GetSettlementHistoryRequestType()
            {
                  CreatedOnBegin = DateTime.Now
                , CreatedOnEnd = DateTime.Now
                , BatchSettleStatusName = "ALL"
            };
            _clientRequest.InputArguments.GetSettlementHistoryDetail = new GetSettlementHistoryDetailRequestType()
            {
                 BatchLogID = 0
                , TxStatusName = "ALL"
                , TxTypeName = "ALL"
            };
            // The date filters start at DateTime.MinValue and the text filters at empty strings,
            // while ConsentId starts at -1, unlike the 0 used by the consent queries below.
            _clientRequest.InputArguments.GetTransactions = new GetTransactionsRequestType()
            {
                  AccountResponsiblePartyUid = Guid.Empty.ToString()
                , BatchLogID = 0
                , TxStatusName = "ALL"
                , TxTypeName = "ALL"
                , CreatedOnBegin = DateTime.MinValue
                , CreatedOnEnd = DateTime.MinValue
                , TransactionLock = string.Empty
                , LastName = string.Empty
                , FirstName = string.Empty
                , ApprovalCode = string.Empty
                ,OnlyIncludeTransactionsWithoutMatchingDralanoDeposits = false
                ,ConsentId = -1
            };
            _clientRequest.InputArguments.CreateSettlementBatchSelective = new CreateSettlementBatchSelectiveRequestType()
            {
                NumRecords = 0
            };
            _clientRequest.InputArguments.GetConsentGeneralQuery = new GetConsentGeneralQueryRequestType()
            {
                  StartDate = DateTime.MinValue
                , EndDate = DateTime.MinValue
                , AccountHolderLastName = string.Empty
                , AccountHolderFirstName = string.Empty
                , CreatedOn = DateTime.MinValue
                , CustomerReferenceID = string.Empty
                , ConsentType = "ALL"
                , IsEnabled = true
                , RPGUID = string.Empty
                , ConsentID = 0
            };
            _clientRequest.InputArguments.GetConsentAnnualQuery = new GetConsentAnnualQueryRequestType()
            {
                  StartDate = DateTime.MinValue
                , EndDate = DateTime.MinValue
                , AccountHolderLastName = string.Empty
                , CreatedOn = DateTime.MinValue
                , CustomerReferenceID = string.Empty
                , ConsentType = "ALL"
                , RPGUID = string.Empty
                , ConsentID = 0
            };
            _clientRequest.InputArguments.GetConsentAnnualFullDetail = new GetConsentAnnualFullDetailRequestType()
            {
                ConsentID = 0
            };
            _clientRequest.InputArguments.GetConsentRecurringQuery = new GetConsentRecurringQueryRequestType()
            {
                  StartDate = DateTime.MinValue
                , EndDate = DateTime.MinValue
                , AccountHolderLastName = string.Empty
                , CreatedOn = DateTime.MinValue
                , CustomerReferenceID = string.Empty
                , ConsentType = "ALL"
                , RPGUID = string.Empty
                , ConsentID = 0
            };
            _clientRequest.InputArguments.GetConsentRecurringFullDetail = new GetConsentRecurringFullDetailRequestType()
            {
                ConsentID = 0
            };
            _clientRequest.InputArguments.CancelConsentAnnual = new CancelConsentAnnualRequestType()
            {
                ConsentID = 0
            };
            _clientRequest.InputArguments.GetNewSessionKey = new GetNewSessionKeyRequestType()
            {
                PersonUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.CancelConsentRecurring = new CancelConsentRecurringRequestType()
            {
                ConsentID = 0
            };
            _clientRequest.InputArguments.GetConsentExpiringQuery = new GetConsentExpiringQueryRequestType()
            {
                NumberOfDaysRemaining = 0
            };
            _clientRequest.InputArguments.GetRecurringScheduleQuery = new GetRecurringScheduleQueryRequestType()
            {
                  ConsentID = 0
                , Status = String.Empty
                , DueDateStart = DateTime.MinValue
                , DueDateEnd = DateTime.MinValue
                , AccountHolderLastName = String.Empty
                , AcctNo = 0
                , SchedID = 0						 
            };
            // Date is captured when this wrapper is built, not when RequestMessage is read, so a
            // wrapper built one day and serialized the next carries the earlier day.
            _clientRequest.InputArguments.RecurringScheduledPaymentsJob = new RecurringScheduledPaymentsJobRequestType()
            {
                Date = DateTime.Now
                , DefaultBatchUserUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.ModifyRecurringSchedule = new ModifyRecurringScheduleRequestType()
            {
                SchedID = 0
                , PaymentAmount = 0
                , DueDate = DateTime.MinValue
            };
            _clientRequest.InputArguments.CancelRecurringSchedule = new CancelRecurringScheduleRequestType()
            {
                SessionKey = String.Empty
                , SchedID = 0
            };
            _clientRequest.InputArguments.GetTransactionStatus = new GetTransactionStatusRequestType()
            {
                TxID = 0
            };
            _clientRequest.InputArguments.GetServiceCallsAndErrorHistory = new GetServiceCallsAndErrorHistoryRequestType()
            {
                CreditCardServiceCallUid = Guid.Empty.ToString()
                , UserPrmPersonUid = Guid.Empty.ToString()
                , SubmitDateStart = DateTime.MinValue
                , SubmitDateEnd = DateTime.MinValue
                , RemoteSessionId = String.Empty
                , IncludeErrors = true
                , IncludeOnlyErrors = false
            };
            _clientRequest.InputArguments.GetCreditCardServiceCall = new GetCreditCardServiceCallRequestType()
            {
                CreditCardServiceCallUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.GetCreditCardErrorLog = new GetCreditCardErrorLogRequestType()
            {
                ErrorLogUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.GetCreditCardServiceCall = new GetCreditCardServiceCallRequestType()
            {
                CreditCardServiceCallUid = Guid.Empty.ToString()
            };
            _clientRequest.InputArguments.GetCreditCardErrorLog = new GetCreditCardErrorLogRequestType()
            {
                ErrorLogUid = Guid.Empty.ToString()
            };
            //-----------------------------------------------
            // Do not instantiate _serverResponse.
            // It will be set by the ResponseMessage property.
            //-----------------------------------------------
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so every InputArguments preset exists
        /// before ActionName is set. UserPRMUid and RemoteSessionId are set to empty strings, which
        /// callers overwrite when the call needs them.
        /// </summary>
        public AppServerCreditCardRequest(string sActionName) : this()
        {
            //-----------------------------------------------
            // Shortcut method for setting minimum required attributes.
            //-----------------------------------------------
            _clientRequest.ActionName = sActionName;
            _clientRequest.UserPRMUid = string.Empty;
            _clientRequest.RemoteSessionId = string.Empty;
        }

        /// <summary>
        /// Nullify all references of an object.  Objects of
        /// type string, DateTime, decimal, and primitive 
        /// types are not evaluated.
        /// </summary>
        /// <param name="obj">Object with one or more
        /// public properties instantiated.</param>
        protected void releaseObjectReferences(Object obj)
        {
            // A null property value ends that branch; the caller still sets the property to null
            // afterwards, which changes nothing.
            if (obj == null) return;
            // Only public instance properties are visited, so non-public and static members keep
            // their references.
            BindingFlags publicProperties = BindingFlags.Instance | BindingFlags.Public;
            System.Type eType = obj.GetType();
            foreach (PropertyInfo p in eType.GetProperties(publicProperties))
            {
                // String, DateTime, Decimal, Object-typed and primitive properties are left alone,
                // and every other property is walked and then nulled. For example,
                // InputArguments.GetTransactions keeps its own strings, dates and flags inside it,
                // but the InputArguments.GetTransactions link itself becomes null.
                if (
                    p.PropertyType.FullName != "System.String"
                    && p.PropertyType.FullName != "System.DateTime"
                    && p.PropertyType.FullName != "System.Decimal"
                    && p.PropertyType.FullName != "System.Object"
                    && !p.PropertyType.IsPrimitive
                    )
                {
                    // The walk is depth first: a child's references are cleared before the
                    // parent's link to it is cut, so a caller still holding that child object sees
                    // its nested references gone as well.
                    this.releaseObjectReferences(p.GetValue(obj, null));
                    p.SetValue(obj,null,null);
                }
            }
            obj = null;
        }
        #region IDisposable Members

        /// <summary>
        /// Clears the request tree in place rather than just dropping it, so objects a caller took
        /// through ClientRequest lose their nested references too. The response is only dropped, so
        /// a ServerResponse reference a caller kept stays intact. A second call finds both fields
        /// null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_clientRequest != null)
            {
                if (_clientRequest.InputArguments != null)
                {
                    releaseObjectReferences(_clientRequest.InputArguments);
                    _clientRequest.InputArguments = null;
                }
                _clientRequest = null;
            }
            if (_serverResponse != null)
            {
                _serverResponse = null;
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the live request object, which is null after Dispose.
        /// </summary>
        public ClientRequestType ClientRequest
        {
            get 
            { 
                return _clientRequest; 
            }
        }
        /// <summary>
        /// Null until ResponseMessage is set, and null again after Dispose.
        /// </summary>
        public ServerResponseType ServerResponse
        {
            get 
            { 
                return _serverResponse; 
            }
        }
        
        /// <summary>
        /// The xml serialized Request ready to be
        /// sent to the CreditCardServices web service.
        /// </summary>
        public string RequestMessage
        {
            // Serializes the current request on every read, so edits made since the last read are
            // included.
            get
            {
                string sResult = string.Empty;
                using (MemoryStream ms = new MemoryStream())
                {
                    // StreamWriter(Stream) writes UTF-8 into the MemoryStream. Flush moves its
                    // buffered text into the stream, and Position = 0 rewinds it; without these
                    // two steps ReadToEnd would return an empty string.
                    using (StreamWriter sw = new StreamWriter(ms))
                    {
                        // Serialize the class, and close the TextWriter.
                        XmlSerializer writer = new XmlSerializer(typeof(ClientRequestType));
                        writer.Serialize(sw, _clientRequest);
                        sw.Flush();
                        ms.Position = 0;
                        using (StreamReader sr = new StreamReader(ms))
                        {
                            sResult = sr.ReadToEnd();
                        }
                    }
                }

                return sResult;
            }
        }

        /// <summary>
        /// An xml serialized Response from the CreditCardServices web service
        /// </summary>
        public string ResponseMessage
        {
            // Parses the reply into a new ServerResponseType. _serverResponse is assigned only
            // after Deserialize returns, so malformed XML throws and leaves any earlier response
            // in place. A null value throws ArgumentNullException from StringReader.
            set
            {
                using (StringReader sr2 = new StringReader(value))
                {
                    using (XmlTextReader xr2 = new XmlTextReader(sr2))
                    {
                        // With DTD processing prohibited, a reply that contains a DOCTYPE fails to
                        // parse instead of being processed.
                        xr2.DtdProcessing = DtdProcessing.Prohibit;
                        XmlSerializer deserializer2 = new
                             XmlSerializer(typeof(ServerResponseType));
                        _serverResponse = (ServerResponseType)deserializer2.Deserialize(xr2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether this instance of AppServerCreditCardRequest is 
        /// associated with an error or not based on the value
        /// of DisplayErrorMessage and ErrorMessage in the _serverResponse.
        /// This is a convenience property.
        /// </summary>
        public bool IsSuccess
        {
            // Returns true when DisplayErrorMessage and ErrorMessage are both null or whitespace,
            // and false when either has text. Reading it can change the response: ErrorMessage
            // "Timeout" with a blank DisplayErrorMessage returns false and copies "Timeout" into
            // DisplayErrorMessage. ServerResponse and its Error must already be set.
            get
            {
                bool bError = true;
                if (!String.IsNullOrWhiteSpace(_serverResponse.Error.DisplayErrorMessage)
                    || !String.IsNullOrWhiteSpace(_serverResponse.Error.ErrorMessage))
                {
                    if (String.IsNullOrWhiteSpace(_serverResponse.Error.DisplayErrorMessage))
                    {
                        _serverResponse.Error.DisplayErrorMessage = _serverResponse.Error.ErrorMessage;
                    }

                    bError = false;
                }

                return bError;
            }
        }
        #endregion
	
        /// <summary>
        /// These values reach the request only as ints, through the ApplicationSubmittingPayment
        /// fields; ApplyPaymentToDralano starts from Other, which is -1.
        /// </summary>
        public enum ApplicationSubmittingPayment
        {
            PatientPortal = 1,
            PRM = 2,
            Other = -1
        }
    }
}
