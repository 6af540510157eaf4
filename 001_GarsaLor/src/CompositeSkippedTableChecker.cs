/*
 * Skips a table when either the fixed-list checker or the pattern checker says so. Both checkers
 * are created fresh on each call, and the pattern check runs only when the first one says no.
 */
namespace GarsaLor
{
    internal class CompositeSkippedTableChecker : SkippedTableChecker
    {
        public bool skipTable(string tableName)
        {
            StaticSkippedTableChecker staticTableChecker = new StaticSkippedTableChecker();
            PatternMatchSkippedTableChecker patternMatchTableChecker = new PatternMatchSkippedTableChecker();
            return staticTableChecker.skipTable(tableName) || patternMatchTableChecker.skipTable(tableName);
        }
    }
}
