/*
 * Passes credit-card requests and responses through their XML messages. The client object writes
 * RequestMessage, the server object parses it and writes ResponseMessage, and assigning that back
 * to the client fills its ServerResponse and IsSuccess. The tests cover a successful round trip,
 * an error logged from an exception, and an error message set on its own.
 */
using System;
using Framework.CreditCard.RequestResponseSchema;
using Xunit;

namespace Framework.Tests
{
    public class PaymentTests
    {
        // J24: client request -> XML -> server response -> XML -> client.
        [Fact]
        public void RequestAndResponseRoundTripThroughXml()
        {
            // The action name given here arrives on the server as ActionName.
            using (var request = new AppServerCreditCardRequest("ApplyPaymentToDralano"))
            {
                request.ClientRequest.RemoteSessionId = "S-1";
                var args = request.ClientRequest.InputArguments.ApplyPaymentToDralano;
                args.TxID = 42;
                args.PaymentAmount = 12.34m;
                args.Notes = "copay";

                using (var server = new AppServerCreditCardResponse(request.RequestMessage))
                {
                    Assert.Equal("ApplyPaymentToDralano", server.ClientRequest.ActionName);
                    Assert.Equal("S-1", server.ClientRequest.RemoteSessionId);
                    var got = server.ClientRequest.InputArguments.ApplyPaymentToDralano;
                    Assert.Equal(42, got.TxID);
                    Assert.Equal(12.34m, got.PaymentAmount);
                    Assert.Equal("copay", got.Notes);
                    // The client never set RecipientEnumText, yet it reads "CUST" on the server,
                    // so an unset argument block still arrives with that value.
                    Assert.Equal("CUST", server.ClientRequest.InputArguments.GetTransactionReceipt.RecipientEnumText);

                    server.ServerResponse.Results.GetTransactionStatus.TxID = got.TxID;
                    server.ServerResponse.Results.GetTransactionStatus.TXN_CODE = "APPROVED";
                    // Filling results without recording any error leaves IsError false.
                    Assert.False(server.IsError);
                    // The response is copied to the client inside the using block, while the
                    // server object is still alive.
                    request.ResponseMessage = server.ResponseMessage;
                }

                Assert.True(request.IsSuccess);
                Assert.Equal(42, request.ServerResponse.Results.GetTransactionStatus.TxID);
                Assert.Equal("APPROVED", request.ServerResponse.Results.GetTransactionStatus.TXN_CODE);
            }
        }

        [Fact]
        public void LoggedErrorReachesClientAsFailure()
        {
            using (var request = new AppServerCreditCardRequest("TransactionVoid"))
            using (var server = new AppServerCreditCardResponse(request.RequestMessage))
            {
                // LogError records the module name, joins the exception's message and its inner
                // message with three spaces, and sets ErrorCode to -1.
                server.LogError("VoidModule", new InvalidOperationException("void failed", new Exception("gateway down")));
                Assert.True(server.IsError);
                request.ResponseMessage = server.ResponseMessage;

                Assert.False(request.IsSuccess);
                Assert.Equal(-1, request.ServerResponse.Error.ErrorCode);
                Assert.Equal("VoidModule", request.ServerResponse.Error.ModuleName);
                Assert.Equal("void failed   gateway down", request.ServerResponse.Error.ErrorMessage);
                // The display text quotes the module name.
                Assert.Contains("'VoidModule'", request.ServerResponse.Error.DisplayErrorMessage);
            }
        }

        [Fact]
        public void ErrorMessageAloneFailsAndBecomesDisplayMessage()
        {
            using (var request = new AppServerCreditCardRequest("DecryptString"))
            using (var server = new AppServerCreditCardResponse(request.RequestMessage))
            {
                // No LogError call is made here; setting ErrorMessage alone is enough to make
                // IsSuccess false on the client.
                server.ServerResponse.Error.ErrorMessage = "bad key";
                request.ResponseMessage = server.ResponseMessage;

                Assert.False(request.IsSuccess);
                // With no module recorded, the display text is the bare error message.
                Assert.Equal("bad key", request.ServerResponse.Error.DisplayErrorMessage);
            }
        }
    }
}
