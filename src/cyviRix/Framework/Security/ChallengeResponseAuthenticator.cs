using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Security {
    class ChallengeResponseAuthenticator {
        public static bool Logon(ref UserCredentials userCred) {
			bool result = false;
			Byte[] storedChallenge = (byte[])SecurityManager.SessionGetData("authenticationChallenge");
            if (storedChallenge == null || userCred.Challenge == null) {
				//No authentication challenge has been stored -- this means there's been a reset (user has logged out)
				int challengeSize = new Random().Next(20, 50);
				RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
				Byte[] newChallenge = new Byte[challengeSize];
				provider.GetBytes(newChallenge);
				SecurityManager.SessionSetData("authenticationChallenge", newChallenge);
				userCred.Challenge = newChallenge;
			}
			else {
				//There is an authentication challenge waiting.
				SecurityManager.SessionSetData("authenticationChallenge", null);
				string authToken;
				if (GetAuthToken(userCred, out authToken)) { 
					//We have successfully retrieved the authentication token from a trusted source.
					//The challenge sent from the client should be
					//a SHA1 hash of this authToken + the storedChallenge.
					Byte[] challenge = Encoding.UTF8.GetBytes(authToken);
					int authTokenByteCount = challenge.Length;
					Array.Resize(ref challenge, authTokenByteCount + storedChallenge.Length);
					storedChallenge.CopyTo(challenge, authTokenByteCount);

					//Take the SHA1 hash of the challenge and compare it to what was passed from the client.
					//If the client has both the auth token and challenge, they will have correctly hashed
					//the challenge and should authenticate.
					SHA1 sha1 = new SHA1Managed();
					if (userCred.Challenge.SequenceEqual(sha1.ComputeHash(challenge)))
						result = true;
				}
			}
			return result;
        }
        
		/// <summary>
		/// Retrieves the authentication token for the user from the PRM database named in the connection URI.
		/// </summary>
		public static bool GetAuthToken(UserCredentials creds, out string authToken) {
			bool result = false;
			authToken = string.Empty;
			using (KnownUserCall knownUserCall = new KnownUserCall(KnownUser.SystemUser)) {
                if (string.IsNullOrEmpty(creds.ConnectionURI) == false) {
					result = GetAuthTokenFromPrmDatabase(creds, out authToken);
				}
			}
            return result;
		}

		/// <summary>
		/// This assumes the PRM database auth token has been setup for the username. 
		/// </summary>
		protected static bool GetAuthTokenFromPrmDatabase(UserCredentials creds, out string authToken) {
			bool result = false;
			authToken = string.Empty;
			var parsedUrl = new Uri(creds.ConnectionURI);
			var urlValues = HttpUtility.ParseQueryString(parsedUrl.Query);
			var database = urlValues["dbName"];
			var server = urlValues["dbServer"];

			if (database == null || server == null)
				throw new ApplicationException("Connection info not specified");

			database = database.Replace("'", "");
			server = server.Replace("'", "");

			DBContext ctx = new DBContext(server, database);
			using (Neo.Core.ObjectContext occ = ctx.GetObjectContext("ChallengeResponseAuthenticator", true)) {
				using (DataSet ds = occ.DbDataStore.FetchDataSet("GetAuthTokenForName", new object[]{"@name", creds.UserName})) {
					if (ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1) {
						authToken = (string)ds.Tables[0].Rows[0]["authToken"];
						result = true;
					}
				}
			}

			return result;
		}
	} //Class ChallengeResponseAuthenticator
}
