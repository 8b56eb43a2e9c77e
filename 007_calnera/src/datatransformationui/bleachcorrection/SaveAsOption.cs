/*
 * Lists save targets; Undefined comes first, so it is the default value 0.
 */
namespace calnera.datatransformationui.bleachcorrection
{
    public enum SaveAsOption
    {
        Undefined,
        NewChannels,
        NewFile,
        NewScope,
        ExistingScope,
        Inplace
    }
}
