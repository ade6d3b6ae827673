using System.ServiceProcess;

namespace AMService.Utils
{
    /// <summary>
    /// The user logged on to one session, as Session records it.
    /// </summary>
    public class User
    {
        public string UserName { get; }
        public string UserDomain { get; }
        public int SessionId { get; }
        /// <summary>
        /// False when the registry's ADUse is 1.
        /// </summary>
        public bool IsLicense { get; }
        public SessionChangeReason SessionState { get; set; }
        public string UserId { get; set; }

        public User(string userName, string userDomain, int sessionId, bool isLicense)
        {
            UserName = userName;
            UserDomain = userDomain;
            SessionId = sessionId;
            IsLicense = isLicense;
        }
    }
}
