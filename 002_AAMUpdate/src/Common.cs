namespace AAMUpdate
{
    /// <summary>
    /// Program-wide state set at start-up.
    /// </summary>
    class Common
    {
        /// <summary>
        /// The Def.P_MAIN_* mode picked by the first command-line argument.
        /// </summary>
        public static int g_cmd = Def.P_MAIN_NONE;
    }
}
