using FilingPushClient;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace AAMAgent
{
    public class AAMPush : PushClient
    {
        public AAMCSLibrary.OnPushRecvComplete _pushRecvComplete;

        public override void OnAuthResult(bool passed, string token)
        {
            base.OnAuthResult(passed, token);
        }

        public override void OnDisconnected()
        {
            base.OnDisconnected();
        }

        /// <summary>
        /// A push with a push_type, such as an approval request, is handed on as its JSON. Any other
        /// message is a connection notice, handed on as three lines: "ip (nickname)", "name (id)
        /// 접속", "connection time".
        /// </summary>
        public override void OnReceive(string message)
        {
            // A message that is not JSON makes Parse throw, and this method does not catch it.
            JObject job = JObject.Parse(message);

            if (job["push_type"] != null)
            {
                _pushRecvComplete(message);
                return;
            }

            // A missing field gives null, which Append writes as nothing.
            string sId = job["userid"]?.ToString();
            string sName = job["user_name"]?.ToString();
            string sNickname = job["pc_nickname"]?.ToString();
            string sConntime = job["connection_time"]?.ToString();
            string sOSType = job["os_type"]?.ToString();
            string sIP = job["ip"]?.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append(sIP);
            sb.Append(" ");
            // The PC nickname is shown only when os_type is "W".
            if (sOSType == "W")
            {
                sb.Append("( ");
                sb.Append(sNickname);
                sb.Append(" )");
            }
            sb.Append("\n");
            sb.Append(sName);
            sb.Append(" ");
            sb.Append("(");
            sb.Append(sId);
            sb.Append(")");
            sb.Append(" ");
            sb.Append("접속");
            sb.Append("\n");
            sb.Append(sConntime);
            // _pushRecvComplete must be assigned before any message arrives, or this call throws.
            _pushRecvComplete(sb.ToString());
        }
    }
}
