/*
 * Keeps a static map from Windows terminal session ID to User records, so every caller sees the
 * same entries. Add takes the session's domain from Terminal Services and the account name and
 * ADUse flag from the registry. Looking a session up by its change description creates a missing
 * entry and records the latest change reason.
 */
using System;
using System.Collections.Generic;

namespace AMService.Utils
{
    static public class Session
    {
        static public readonly Dictionary<int, User> User = new Dictionary<int, User>();

        static public bool Add(int sessionId)
        {
            try
            {
                IntPtr domainBuffer;
                int bytesReturned;
                string userDomain = string.Empty;
                string userName = string.Empty;

                // IntPtr.Zero is the current-server handle. A count above one means more than a
                // bare string terminator came back, and only then is the buffer converted and
                // freed.
                if (Win32API.WTSQuerySessionInformation(IntPtr.Zero, sessionId, Win32API.WTS_INFO_CLASS.WTSDomainName, out domainBuffer, out bytesReturned) && bytesReturned > 1)
                {
                    userDomain = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(domainBuffer);
                    Win32API.WTSFreeMemory(domainBuffer);
                }

                AAMCSLibrary.ModifyRegistry myModifyRegistry = new AAMCSLibrary.ModifyRegistry();

                // The account name comes from the registry, not from the session, so all sessions
                // share whatever name is stored there. An empty or missing value logs an error and
                // aborts.
                userName = myModifyRegistry.Read("Account", "");
                if (userName == null || userName.Length == 0)
                {
                    AAMCSLibrary.Func.WriteLog(AAMCSLibrary.PublicVar.LogNumber.Error, "{0} ADD user username  => null", AAMCSLibrary.Func.LogPos("AMService", "Add"));
                    return false;
                }
                bool isLicense = true;
                // An ADUse value of 1 marks the user as unlicensed; any other value, including the
                // default 0, keeps isLicense true.
                int isadu = myModifyRegistry.DwordRead("ADUse", 0);
                if (isadu == 1)
                {
                    isLicense = false;
                }
                myModifyRegistry = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // An existing entry is left untouched, but Add still reports true.
                if (!User.ContainsKey(sessionId))
                    User.Add(sessionId, new User(userName, userDomain, sessionId, isLicense));
            }
            catch (Exception exception) //catch all errors
            {
                AAMCSLibrary.Func.WriteLog(AAMCSLibrary.PublicVar.LogNumber.Info, "{0} ADD user Exception => {1}", AAMCSLibrary.Func.LogPos("AMService", "Add"), exception.ToString());
                return false;
            }
            return true;
        }

        static public bool Remove(int sessionId)
        {
            if (User.ContainsKey(sessionId))
                return User.Remove(sessionId);
            return false;
        }

        static public User Get(System.ServiceProcess.SessionChangeDescription changeDescription)
        {
            if (User.ContainsKey(changeDescription.SessionId))
            {
                User[changeDescription.SessionId].SessionState = changeDescription.Reason;
                User user = User[changeDescription.SessionId];
                return user;
            }
            // An unknown session is added first, and the recursive call then finds the new entry
            // and stamps its reason; if Add fails, the result is null.
            return Add(changeDescription.SessionId) ? Get(changeDescription) : null;
        }

        static public User Get(int sessionid)
        {
            if (User.ContainsKey(sessionid))
            {
                return User[sessionid];
            }
            return null;
        }

        /// <summary>
        /// An unknown session reports the enum value 0 rather than an error.
        /// </summary>
        static public System.ServiceProcess.SessionChangeReason GetSessionState(int sessionId)
        {
            if (User.ContainsKey(sessionId))
            {
                return User[sessionId].SessionState;
            }
            else
                return 0;
        }

        static public uint GetActiveConsoleSessionId()
        {
            return Win32API.WTSGetActiveConsoleSessionId();
        }
    }
}
