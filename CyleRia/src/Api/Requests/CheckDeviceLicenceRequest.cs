/*
 * Defines a GET to the device licence endpoint named in ApiStrings, whose reply carries a single
 * boolean status inside the shared BaseResponse envelope.
 */
using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class CheckDeviceLicenceRequest : AbstractRequest<BaseResponse<GetDeviceResponse>>
    {
        public CheckDeviceLicenceRequest() {

        }

        public override string Endpoint { get { return ApiStrings.CheckDeviceLicenceEndpoint; } }

        public override RequestMethod Method { get { return RequestMethod.GET; } }
    }

    public class GetDeviceResponse
    {
        public bool status { get; set; }
    }
}
