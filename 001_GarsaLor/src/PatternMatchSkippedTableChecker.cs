using System.Linq;
using System.Text.RegularExpressions;

namespace GarsaLor
{
    internal class PatternMatchSkippedTableChecker : SkippedTableChecker
    {
        /// <summary>
        /// Tables that Access makes on its own: temporary tables, whose names begin with ~, and the
        /// error tables of an import.
        /// </summary>
        private static readonly string[] SKIPPEDPATTERNS = { "^~", "_ImportErrors$" };

        public bool skipTable(string tableName)
        {
            return SKIPPEDPATTERNS.Any(pattern => Regex.IsMatch(tableName, pattern, RegexOptions.IgnoreCase));
        }
    }
}
