namespace AAMAgent
{
    /// <summary>
    /// Screen identifiers that ProcessMO switches on.
    /// </summary>
    class ProcessID
    {
        public const int APPROVE_AUTH = 100;
        public const int FINGERPRINT = 101;
        public const int MESSAGE_BOX = 102;
    }
}
