namespace Velvizo.Adapters.SqlServer
{
    /// <summary>
    /// Messages of the SQL Server connection.
    /// </summary>
    internal static class Resources
    {
        internal const string _2008NotSupported = "SQL Server 2008 R2 and older versions are not supported; SQL Server 2012 or later is needed.";
        internal const string CurrentTransactionNotEnded = "The current transaction has not ended.";
    }
}
