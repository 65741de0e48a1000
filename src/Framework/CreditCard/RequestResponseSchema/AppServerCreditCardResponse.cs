/*
 * Wraps one credit card service call for the code that handles it. The constructor builds a
 * ServerResponseType holding an Error block of empty strings with code 0 and one object per
 * result. Optional request XML is parsed into a ClientRequestType through the private
 * RequestMessage setter. Handling code fills the matching Results member or calls LogError, then
 * reads ResponseMessage to get the reply as XML. Dispose detaches Error, clears the Results tree
 * in place by reflection, and drops the request.
 */
#region Using directives

using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

#endregion

namespace Framework.CreditCard.RequestResponseSchema
{
    /// <summary>
    /// Keeps the parsed incoming request and the reply being built in one object, so a single
    /// instance carries a call from reading its request to producing its XML reply.
    /// </summary>
    public class AppServerCreditCardResponse : IDisposable
    {
        /// <summary>
        /// Built in full by the parameterless constructor so handling code can write into any
        /// result without null checks; ResponseMessage serializes whatever it holds at the moment
        /// of reading.
        /// </summary>
        private ServerResponseType _serverResponse;
        /// <summary>
        /// Null unless the string constructor received non-blank XML, since only the private
        /// RequestMessage setter assigns it.
        /// </summary>
        private ClientRequestType _clientRequest;

        /// <summary>
        /// Error starts with ErrorCode 0 and empty messages, so IsError stays false until LogError
        /// runs or handling code puts text into either message.
        /// </summary>
        public AppServerCreditCardResponse()
        {
            //------------------------------------------------
            // New instance will immediately have all members instantiated.  This will
            // greatly ease the job of the caller.  They're just going to have to nullify
            // the ones they're not using before passing the object off to another process
            // boundary.
            //------------------------------------------------
            _serverResponse = new ServerResponseType();

            //-----------------------------------------------
            _serverResponse.Error = new ErrorType()
            {
                ErrorCode = 0,
                ErrorMessage = String.Empty,
                DisplayErrorMessage = String.Empty,
                ModuleName = String.Empty,
                ServiceMethodCall = String.Empty,
                ResponseMessage = String.Empty,
                StackTrace = String.Empty,
            };

            _serverResponse.Results = new ResultsType();
            _serverResponse.Results.IsConsentAnnualOnFile = new IsConsentAnnualOnFileResponseType();
            _serverResponse.Results.AreConsentAnnualsOnFile = new AreConsentAnnualsOnFileResponseType();
            _serverResponse.Results.ConsentAnnualQueryCustom = new ConsentAnnualQueryCustomResponseType();
            _serverResponse.Results.GetPendingPayments = new GetPendingPaymentsResponseType();
            _serverResponse.Results.IsDuplicatePayment = new IsDuplicatePaymentResponseType();
            _serverResponse.Results.ModifyConsentAnnual = new ModifyConsentAnnualResponseType();
            _serverResponse.Results.ModifyConsentRecurring = new ModifyConsentRecurringResponseType();
            _serverResponse.Results.CreditCardSales = new CreditCardSalesResponseType();
            _serverResponse.Results.ConsentAnnualProcessPayment = new ConsentAnnualProcessPaymentResponseType();
            _serverResponse.Results.GetOneTimePaymentUrl = new GetOneTimePaymentUrlResponseType();
            _serverResponse.Results.GetAnnualConsentUrl = new GetAnnualConsentUrlResponseType();
            _serverResponse.Results.GetRecurringConsentUrl = new GetRecurringConsentUrlResponseType();
            // The three widget return values start with IsCancel false, an ID of -1, a zero amount
            // and empty strings, and they go out with these values unless handling code overwrites
            // them.
            _serverResponse.Results.OneTimePaymentWidgetReturnValue = new OneTimePaymentWidgetReturnValueResponseType()
            {
                 IsCancel = false
                ,TransactionID = -1
                ,PaymentTypeUid = Guid.Empty.ToString()
                ,Amount = 0.00m
                ,FirstName = string.Empty
                ,LastName = string.Empty
                ,AccountResponsiblePartyUid = Guid.Empty.ToString()
                ,CreditCardNumberLastDigits = string.Empty
                ,AccountIDOfCardHolder = string.Empty
                ,ApprovalCodeReturnByBank = string.Empty
                ,ServiceDescription = string.Empty
                ,CardTypeNameClearingHouse = string.Empty
                ,CardTypeNameDralano = string.Empty
                ,IsPartial = false
                ,PartialAuthAmount = 0.00m
            };
            _serverResponse.Results.AnnualConsentWidgetReturnValue = new AnnualConsentWidgetReturnValueResponseType()
            {
                   IsCancel = false
                , ConsentID = -1
                , PaymentTypeUid = Guid.Empty.ToString()
                , Amount = 0.00m
                , FirstName = string.Empty
                , LastName = string.Empty
                , AccountResponsiblePartyUid = Guid.Empty.ToString()
                , CreditCardNumberLastDigits = string.Empty
                , AccountIDOfCardHolder = string.Empty
                , ApprovalCodeReturnByBank = string.Empty
                , ServiceDescription = string.Empty
                , CardTypeNameClearingHouse = string.Empty
                , CardTypeNameDralano = string.Empty
            };
            _serverResponse.Results.RecurringConsentWidgetReturnValue = new RecurringConsentWidgetReturnValueResponseType()
            {
                  IsCancel = false
                , ConsentID = -1
                , PaymentTypeUid = Guid.Empty.ToString()
                , Amount = 0.00m
                , FirstName = string.Empty
                , LastName = string.Empty
                , AccountResponsiblePartyUid = Guid.Empty.ToString()
                , CreditCardNumberLastDigits = string.Empty
                , AccountIDOfCardHolder = string.Empty
                , ApprovalCodeReturnByBank = string.Empty
                , ServiceDescription = string.Empty
                , CardTypeNameClearingHouse = string.Empty
                , CardTypeNameDralano = string.Empty
            };
            _serverResponse.Results.ApplyPaymentToDralano = new ApplyPaymentToDralanoResponseType();
            _serverResponse.Results.GetTransactionReceipt = new GetTransactionReceiptResponseType();
            _serverResponse.Results.GetTransactionReceipt_DS = new GetTransactionReceiptResponseType();
            _serverResponse.Results.GetConsentAnnualReceipt = new GetConsentAnnualReceiptResponseType();
            _serverResponse.Results.GetConsentRecurringReceipt = new GetConsentRecurringReceiptResponseType();
            _serverResponse.Results.GetConsentAnnualReceipt_DS = new GetConsentAnnualReceiptResponseType();
            _serverResponse.Results.GetConsentRecurringReceipt_DS = new GetConsentRecurringReceiptResponseType();
            _serverResponse.Results.GetReceipt = new GetReceiptResponseType();
            _serverResponse.Results.TransactionVoid = new TransactionVoidResponseType();
            _serverResponse.Results.DecryptString = new DecryptStringResponseType();
            _serverResponse.Results.GetSettlementHistory = new GetSettlementHistoryResponseType();
            _serverResponse.Results.GetSettlementHistoryDetail = new GetSettlementHistoryDetailResponseType();
            _serverResponse.Results.GetTransactions = new GetTransactionsResponseType();
            _serverResponse.Results.GetConsentGeneralQuery = new GetConsentGeneralQueryResponseType();
            _serverResponse.Results.GetConsentAnnualQuery = new GetConsentAnnualQueryResponseType();
            _serverResponse.Results.GetConsentAnnualFullDetail = new GetConsentAnnualFullDetailResponseType();
            _serverResponse.Results.GetConsentRecurringQuery = new GetConsentRecurringQueryResponseType();
            _serverResponse.Results.GetConsentRecurringFullDetail = new GetConsentRecurringFullDetailResponseType();
            _serverResponse.Results.CancelConsentAnnual = new CancelConsentAnnualResponseType();
            _serverResponse.Results.GetNewSessionKey = new GetNewSessionKeyResponseType();
            _serverResponse.Results.CancelConsentRecurring = new CancelConsentRecurringResponseType();
            _serverResponse.Results.GetConsentExpiringQuery = new GetConsentExpiringQueryResponseType();
            _serverResponse.Results.GetRecurringScheduleQuery = new GetRecurringScheduleQueryResponseType();
            _serverResponse.Results.ModifyRecurringSchedule = new ModifyRecurringScheduleResponseType();
            _serverResponse.Results.CancelRecurringSchedule = new CancelRecurringScheduleResponseType();
            _serverResponse.Results.RecurringScheduledPaymentsJob = new RecurringScheduledPaymentsJobResponseType();
            // Every field listed for the settlement batch result and for GetTransactionStatus
            // starts at zero, an empty string or, for TXN_DATETIME, DateTime.MinValue.
            _serverResponse.Results.CreateSettlementBatchSelective = new CreateSettlementBatchSelectiveResponseType()
            {
                 BatchOpen = String.Empty
                ,BatchClose = String.Empty
                ,BatchTransCount = 0
                ,BatchNetAmount = 0
                ,Code = String.Empty
                ,ResultText = String.Empty
                ,BatchNum = 0
                ,TxLock = String.Empty
                ,BatchLogID = 0
                ,RemainingUnsettled = 0
            };
            _serverResponse.Results.GetTransactionStatus = new GetTransactionStatusResponseType()
            {
                  CodeMessage = String.Empty
                , ConsentID = 0
                , Explaination = String.Empty
                , TxID = 0
                , TXN_CODE = String.Empty
                , TXN_DATETIME = DateTime.MinValue
                , TxType = String.Empty
            };
            // The history and log results start with NumRecords 0 and their record members set
            // explicitly to null, so an untouched result reports a count of zero with no records
            // attached.
            _serverResponse.Results.GetServiceCallsAndErrorHistory = new GetServiceCallsAndErrorHistoryResponseType()
            {
                  NumRecords = 0
                , ServiceCallsAndErrorHistory = null
            };
            _serverResponse.Results.GetCreditCardServiceCall = new GetCreditCardServiceCallResponseType()
            {
                  NumRecords = 0
                , CreditCardServiceCall = null
            };
            _serverResponse.Results.GetCreditCardErrorLog = new GetCreditCardErrorLogResponseType()
            {
                  NumRecords = 0
                , CreditCardErrorLog = null
            };
            //-----------------------------------------------
            // Do not instantiate _clientRequest.
            // It will only be set by the RequestMessage property.
            //-----------------------------------------------
        }
        
        /// <summary>
        /// Blank or whitespace XML skips parsing and leaves ClientRequest null. Otherwise parsing
        /// runs after the parameterless constructor has built the response, and a parse failure
        /// throws out of this constructor, so the caller gets no object on which to call LogError.
        /// </summary>
        public AppServerCreditCardResponse(string sRequestXML) : this()
        {
            //-----------------------------------------------
            // Shortcut method for creating an object with an xml serialized
            // request.  This call cascades down to the default 
            // constructor, which is required by the serializer.
            //-----------------------------------------------
            if (!string.IsNullOrWhiteSpace(sRequestXML))
            {
                this.RequestMessage = sRequestXML;
            }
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
            // A null value ends that branch of the walk.
            if (obj == null) return;
            BindingFlags publicProperties = BindingFlags.Instance | BindingFlags.Public;
            System.Type eType = obj.GetType();
            // Visits only public instance properties.
            foreach (PropertyInfo p in eType.GetProperties(publicProperties))
            {
                // Uses the same exclusions as the request wrapper. In
                // Results.CreateSettlementBatchSelective, for example, the BatchOpen and Code
                // strings stay inside that object, while the
                // Results.CreateSettlementBatchSelective link itself becomes null.
                if (
                    p.PropertyType.FullName != "System.String"
                    && p.PropertyType.FullName != "System.DateTime"
                    && p.PropertyType.FullName != "System.Decimal"
                    && p.PropertyType.FullName != "System.Object"
                    && !p.PropertyType.IsPrimitive
                    )
                {
                    // Children are cleared before the parent's link is cut, so a result object a
                    // caller still holds comes back with its nested object references set to null.
                    this.releaseObjectReferences(p.GetValue(obj, null));
                    p.SetValue(obj,null,null);
                }
            }
            obj = null;
        }
        #region IDisposable Members

        /// <summary>
        /// Should always be called regardless of any processing errors.
        /// It will clear all relevant reference nodes.
        /// However, before calling this method, the caller must
        /// have already harvested all relevant content from the
        /// response.
        /// </summary>
        public void Dispose()
        {
            // Error is only detached, so an Error reference taken earlier keeps its messages,
            // while Results is cleared in place before being dropped. Once this runs there is no
            // response for IsError, LogError or ResponseMessage to work on.
            if (_serverResponse != null)
            {
                if (_serverResponse.Error != null)
                {
                    _serverResponse.Error = null;
                }
                if (_serverResponse.Results != null)
                {
                    this.releaseObjectReferences(_serverResponse.Results);
                    _serverResponse.Results = null;
                }
                _serverResponse = null;
            }
            if (_clientRequest != null)
            {
                // Only the InputArguments link is cut. Unlike the request wrapper's Dispose, the
                // request tree is not walked, so its nested objects keep their references.
                if (_clientRequest.InputArguments != null)
                {
                    _clientRequest.InputArguments = null;
                }
                _clientRequest = null;
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Convenience method for capturing runtime error
        /// information.
        /// </summary>
        /// <param name="sModuleName"></param>
        /// <param name="runtimeException"></param>
        public void LogError(string sModuleName, Exception runtimeException)
        {
            // Joins the messages of the exception and each InnerException, outermost first, with
            // three spaces before every message but the first. For example, "Save failed" wrapping
            // "Timeout" gives "Save failed   Timeout".
            StringBuilder message = new StringBuilder();
            for (Exception _e = runtimeException;
                _e != null; _e = _e.InnerException)
            {
                if (message.Length > 0)
                {
                    message.AppendFormat("   ");
                }
                message.AppendFormat("{0}", _e.Message);
            }
            // Only the outermost exception's stack trace is kept. runtimeException must not be
            // null, because its StackTrace is read directly, and Dispose must not have run. The
            // fixed DisplayErrorMessage always has text, so IsError reads true afterwards.
            _serverResponse.Error.ModuleName = sModuleName;
            _serverResponse.Error.ErrorMessage = message.ToString();
            _serverResponse.Error.StackTrace = runtimeException.StackTrace;
            _serverResponse.Error.ErrorCode = -1;
            _serverResponse.Error.DisplayErrorMessage = "A runtime exception occurred in '" +
                sModuleName + "'.  Please see ErrorMessage for more details.";
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Null when the string constructor got blank XML, and after Dispose.
        /// </summary>
        public ClientRequestType ClientRequest
        {
            get 
            { 
                return _clientRequest; 
            }
        }

        /// <summary>
        /// This property is always set by the server and made available to the client.
        /// The _serverResponse is not passed with the request.
        /// </summary>
        public ServerResponseType ServerResponse
        {
            // Null after Dispose; before that it is the object built by the constructor and filled
            // by handling code.
            get 
            { 
                return _serverResponse; 
            }
        }
        /// <summary>
        /// This is a client-side property.  The _serverResponse is not passed with the request.
        /// since the client creates the request.
        /// </summary>
        public bool IsError
        {
            // The inverse of the request wrapper's IsSuccess: true when either message has text.
            // Like IsSuccess, it copies ErrorMessage into a blank DisplayErrorMessage, so a
            // response with only ErrorMessage "Bad card" returns true and DisplayErrorMessage
            // becomes "Bad card".
            get
            {
                bool bError = false;
                if (!String.IsNullOrWhiteSpace(_serverResponse.Error.DisplayErrorMessage)
                    || !String.IsNullOrWhiteSpace(_serverResponse.Error.ErrorMessage))
                {
                    if (String.IsNullOrWhiteSpace(_serverResponse.Error.DisplayErrorMessage))
                    {
                        _serverResponse.Error.DisplayErrorMessage = _serverResponse.Error.ErrorMessage;
                    }

                    bError = true;
                }

                return bError;
            }
        }
        
        
        /// <summary>
        /// The xml serialized Response returned from the CreditCardServices web service.
        /// </summary>
        public string ResponseMessage
        {
            // Serialized fresh on every read, so results and errors must be set before this is
            // read. The same UTF-8 write, Flush and rewind sequence as the request wrapper's
            // RequestMessage turns the stream back into a string.
            get
            {
                string sResult = string.Empty;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamWriter sw = new StreamWriter(ms))
                    {
                        // Serialize the class, and close the TextWriter.
                        XmlSerializer writer = new XmlSerializer(typeof(ServerResponseType));
                        writer.Serialize(sw, _serverResponse);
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
        #endregion

        #region Private Properties

        /// <summary>
        /// Receives an xml serialized request 
        /// for the CreditCardServices web service.
        /// </summary>
        private string RequestMessage
        {
            // Private, so parsing happens only from the string constructor. A DOCTYPE or malformed
            // XML throws before _clientRequest is assigned.
            set
            {
                // Deserialize it back into a new class.
                using (StringReader sr2 = new StringReader(value))
                {
                    using (XmlTextReader xr2 = new XmlTextReader(sr2))
                    {
                        xr2.DtdProcessing = DtdProcessing.Prohibit;
                        // Calls the contrutor of the ClientRequestType class
                        // which instantiates/hydrates the contained classes.
                        XmlSerializer deserializer2 = new
                             XmlSerializer(typeof(ClientRequestType));
                        _clientRequest = 
                            (ClientRequestType) deserializer2.Deserialize(xr2);
                    }
                }
            }
        }
        #endregion
    }
}
