/*
 * Extension helpers for SaveAsOption: a membership test and the display names of the options.
 */
namespace calnera.datatransformationui.bleachcorrection
{
    internal static class SaveAsOptionExtensions
    {
        public static bool IsAny(this SaveAsOption value, params SaveAsOption[] others)
        {
            // Returns true when the value equals any listed option; with no options given, it
            // returns false.
            foreach (SaveAsOption option in others)
            {
                if (value == option)
                {
                    return true;
                }
            }
            return false;
        }

        public static string? GetName(this SaveAsOption option)
        {
            switch (option)
            {
                case SaveAsOption.NewChannels:
                    return "New Channel";
                case SaveAsOption.NewFile:
                    return "New File";
                case SaveAsOption.NewScope:
                    return "New Image Set";
                case SaveAsOption.ExistingScope:
                    return "Existing Image Set";
                case SaveAsOption.Inplace:
                    return "Replace Original";
            }
            // Options without a name here yield null, so callers must handle a missing label.
            return null;
        }
    }
}
