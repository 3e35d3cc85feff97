// Stand-in for Raygun's user identity attached to a crash report.
namespace Mindscape.Raygun4Net
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; }

        public bool IsAnonymous { get; set; }

        public string FullName { get; set; }

        public string UUID { get; set; }
    }
}
