namespace GarsaLor
{
    internal interface SkippedTableChecker
    {
        /// <summary>True when the Access table has no table in the destination.</summary>
        bool skipTable(string tableName);
    }
}
