namespace AAMCSLibrary
{
    /// <summary>
    /// Log levels by name, for Func.WriteLog.
    /// </summary>
    public class PublicVar
    {
        public class LogNumber
        {
            public const int Error = Func.LV_ERR;
            public const int Info = Func.LV_INF;
        }
    }
}
