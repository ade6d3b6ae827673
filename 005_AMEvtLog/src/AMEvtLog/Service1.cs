using System.ServiceProcess;

namespace AMEvtLog
{
    public partial class Service1 : ServiceBase
    {
    }
}
