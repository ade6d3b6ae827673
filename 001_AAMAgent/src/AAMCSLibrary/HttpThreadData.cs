/*
 * Plain data holder pairing a Thread reference with the bFinish flag.
 */
using Newtonsoft.Json;
using System.Threading;

namespace AAMCSLibrary {
    public class HttpThreadData {
        public Thread postThread;

        
        public bool bFinish;
    }
}
