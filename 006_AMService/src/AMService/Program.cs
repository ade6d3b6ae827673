/*
 * Runs Service1 under the Windows service control manager, or calls its TestStartupAndStop method
 * directly when launched interactively; the three global name strings start empty.
 */
using System;
using System.ServiceProcess;

namespace AMService
{
    static class Program
    {
        public static string g_CompanyName = "";
        public static string g_ProductName = "";
        public static string g_ServiceName = "";

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            // An interactive launch skips the service host so that the startup and stop path can
            // run in-process.
            if (Environment.UserInteractive)
            {
                Service1 service = new Service1();
                service.TestStartupAndStop(null);
            }
            else
            {
                ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    new Service1()
                };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
