/*
 * Builds a column name that is not yet taken by adding a counter to a base name.
 */
namespace calnera.analysisui.aggregation
{
    internal static class ColumnNaming
    {
        private const string DefaultName = "Column";

        public static string CreateUniqueName(string name, ICollection<string> existingNames)
            => CreateUniqueName(name, x => existingNames.Contains(x));

        public static string CreateUniqueName(string name, Func<string, bool> exists)
        {
            if (string.IsNullOrEmpty(name)) name = DefaultName;

            string result = name;
            int num = 1;

            while (exists(result))
            {
                // Numbering starts at 2. If "Column" is taken the next try is "Column 2", then
                // "Column 3", and so on until exists returns false.
                result = $"{name} {++num}";
            }

            return result;
        }
    }
}
