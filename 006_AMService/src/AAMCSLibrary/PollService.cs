/*
 * Declares a delegate type for handlers that take one message string.
 */
using System.Timers;
using System.ServiceProcess;

namespace AAMCSLibrary
{
    public delegate void OnPushRecvComplete(string msg);

}
