namespace GARRAVIA.Log
{
    /// <summary>
    /// Level written in front of each log line.
    /// </summary>
    public enum ELogLevel
    {
        Error
    }
}
