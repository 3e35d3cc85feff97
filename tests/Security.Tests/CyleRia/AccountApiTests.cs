using System;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Xunit;

namespace Security.Tests.CyleRia
{
    public class AccountApiTests
    {
        [Fact]
        public void ASignedQuery_NeedsAToken()
        {
            var anonymous = new APIClient(StandIn.Url + "api/", StandIn.AppVersion, anonymousRequestsOnly: true) { HardwareId = "test-hardware" };
            Assert.Throws<ArgumentException>(() => anonymous.ExecuteRequest(new GetPlanRequest()));
        }
    }
}
