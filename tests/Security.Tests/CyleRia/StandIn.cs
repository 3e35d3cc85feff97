using System;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Security.Servers;

namespace Security.Tests.CyleRia
{
    /// <summary>
    /// The stand-in servers, started once on a free port, and a client signed up to a fresh account on them.
    /// </summary>
    internal static class StandIn
    {
        public const string Password = "correct horse";
        public static readonly Version AppVersion = new Version(1, 2, 3);
        private static readonly Lazy<StandInServer> _server = new Lazy<StandInServer>(() =>
        {
            var server = new StandInServer();
            server.Start();
            return server;
        });

        public static StandInServer Server => _server.Value;

        public static string Url => _server.Value.Url;

        public static APIClient SignUp(bool requestTrial = false)
        {
            var client = new APIClient(Url + "api/", AppVersion, anonymousRequestsOnly: true) { HardwareId = "test-hardware" };
            var challenge = client.ExecuteRequest(new GetAccountChallengeRequest()).Result.challengeToken;
            client.ExecuteRequest(new CreateAccountRequest
            {
                name = "Test User",
                email = $"{Guid.NewGuid():N}@example.com",
                password = Password,
                challengeToken = challenge,
                requestTrial = requestTrial,
                requestTrialLength = 14,
            });
            return client;
        }
    }
}
