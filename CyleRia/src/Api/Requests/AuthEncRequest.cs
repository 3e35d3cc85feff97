/*
 * Covers the two steps of encrypted sign-in. A GET to account/challenge returns a challenge token.
 * A POST to auth/enc sends the email and password as an AES-CBC encrypted, base64 payload. After a
 * successful response, the returned token and email are stored in the APIClient that sent the
 * request. Both request types are on APIClient's exempt list, so they go out without stored
 * credentials.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Logging;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAccountChallengeRequest : AbstractRequest<BaseResponse<GetAccountChallengeResponse>>
    {
        public override String Endpoint {
            get {
                return "account/challenge";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.GET;
            }
        }
    }

    public class GetAccountChallengeResponse
    {
        public String challengeToken { get; set; }
    }

    public class AuthEncRequest : AbstractRequest<BaseResponse<AuthEncResponse>>
    {
        public override String Endpoint {
            get {
                return "auth/enc";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.POST;
            }
        }
        [JsonProperty("payload")]
        public String Payload { get; set; }
        /// <summary>
        /// Serializes {email, password} to JSON and encrypts it with the given key, receiving the
        /// IV through the out parameter. The payload is the IV followed by the ciphertext, in
        /// base64. For example, a 16-byte IV and 32 bytes of ciphertext make 48 bytes, which encode
        /// to 64 characters.
        /// </summary>
        public void GenerateEncryptedPayload(String email, String password, String key) {
            Byte[] iv;
            Byte[] encrypted = AES.Encrypt(JsonConvert.SerializeObject(new
            {
                email = email,
                password = password
            }), key, out iv, CipherMode.CBC, 16, 128);
            Byte[] payload = new Byte[iv.Length + encrypted.Length];
            Array.Copy(iv, payload, iv.Length);
            Array.Copy(encrypted, 0, payload, iv.Length, encrypted.Length);
            Payload = Convert.ToBase64String(payload);
        }
        /// <summary>
        /// Expects the request to have been sent through an APIClient and the reply to include
        /// data.user; otherwise the null from the as-cast or a missing user throws here. The token
        /// is replaced first, and the email is changed only when the reply has one.
        /// </summary>
        protected override void PostProcessing(BaseResponse<AuthEncResponse> response) {
            String clientLabel = "SSAsw124%#WTghGH$%9cbdoeimeh";
            Utilizr.Logging.Log.Info("saving token to client " + clientLabel);
            APIClient apiClient = (RestClient as APIClient);
            apiClient.Token = SecureStringEx.ToSecureString(response.Result.token);
            if (!StringEx.IsNullOrEmpty(response.data.user.email)) {
                apiClient.EmailAddress = response.data.user.email;
                return;
            }
            Utilizr.Logging.Log.Error("No email given in response from auth/enc endpoint", "");
        }
        /// <summary>
        /// Overwrites the token on the response object that is passed in, not on a copy, before
        /// returning it for logging.
        /// </summary>
        protected override BaseResponse<AuthEncResponse> GetObjectForResponseLogging(BaseResponse<AuthEncResponse> response) {
            response.Result.token = "[REDACTED]";
            return response;
        }
    }

    public class AuthEncResponse
    {
        public String token { get; set; }
    }
}
