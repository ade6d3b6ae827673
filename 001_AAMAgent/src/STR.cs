namespace AAMAgent
{
    /// <summary>
    /// Keys into Common.g_dicMessagBoxParam.
    /// </summary>
    class STR
    {
        public const string OK = "OK";
        public const string CANCEL = "Cancel";

        public const string MSG = "msg";
    }
}
