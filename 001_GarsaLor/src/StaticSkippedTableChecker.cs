using System;
using System.Linq;

namespace GarsaLor
{
    internal class StaticSkippedTableChecker : SkippedTableChecker
    {
        /// <summary>
        /// Access tables with no table in the destination; only the pre-transfer check reads the
        /// version table.
        /// </summary>
        private static readonly string[] SKIPPEDTABLES = { "version" };

        public bool skipTable(string tableName)
        {
            return SKIPPEDTABLES.Contains(tableName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
