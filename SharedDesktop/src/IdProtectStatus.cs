using System.IO;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// The identity-protection status the account API last gave, kept as JSON in the data folder.
    /// </summary>
    public class IdProtectStatus : Loadable<IdProtectStatus>
    {
        public GetExperianStatusResponse ExperianData { get; set; } = new GetExperianStatusResponse();

        public bool UserIsEligible => ExperianData?.UserEligible == true;

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "IdProtectStatus.json");
        }
    }
}
