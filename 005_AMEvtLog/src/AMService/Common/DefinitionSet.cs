namespace AMService.Common
{
    internal class DefinitionSet
    {
        //**********************************************************
        // 2: Define the maximum Event log size In kilobytes
        internal const int MaximumLogSizeKilobytes = 8192;
    }
}
