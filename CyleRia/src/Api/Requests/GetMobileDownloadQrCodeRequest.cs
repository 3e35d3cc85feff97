/*
 * Requests a QR code for a named mobile app, with the lowered app name and a 0/1 refresh flag in
 * the endpoint. The returned data is reduced to bare Base64 by stripping any data-URL prefix and
 * escape sequences.
 */
using System;
using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetMobileDownloadQrCodeRequest : AbstractRequest<BaseResponse<GetMobileDownloadQrCodeResponse>>
    {
        private readonly string _app;
        [JsonIgnore]
        public bool ForceFresh { get; set; }

        public override string Endpoint
        {
            get
            {
                // Rebuilt on every read, so changing ForceFresh after construction affects the
                // next request.
                return String.Format(ApiStrings.GetMobileDownloadQrCode, _app, (ForceFresh ? 1 : 0));
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }

        public GetMobileDownloadQrCodeRequest(string appName, bool forceFresh = false)
        {
            // appName must be non-null. Lowering with the invariant culture keeps the endpoint the
            // same under any locale.
            this._app = appName.ToLowerInvariant();
            this.ForceFresh = forceFresh;
        }
    }
    
    public class GetMobileDownloadQrCodeResponse
    {
        [JsonProperty(PropertyName = "qrCode")]
        public string QrCodeBase64 { get; set; }

        public string SanitizeQrCode()
        {
            if (string.IsNullOrEmpty(this.QrCodeBase64))
            {
                return null;
            }
            try
            {
                // first trim off url data prefix
                var code = this.QrCodeBase64;

                var startImgData = this.QrCodeBase64.LastIndexOf(',');
                // For "data:image/png;base64,iVBOR" the last comma is at 21 and the result is
                // "iVBOR". A comma at index 0 or in last place leaves the string unchanged.
                if (startImgData > 0 && startImgData + 1 < code.Length)
                {
                    code = code.Substring(startImgData+1);
                }

                // Empty input or any exception yields null instead of a code.
                code = code.Replace(ApiStrings.EscapedBackslashInEndpoint, ApiStrings.EmptyString);
                return code;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
