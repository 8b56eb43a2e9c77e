/*
 * Values start at 1, so the default 0 matches no named mode.
 */
namespace calnera.analysis.preferences
{
    public enum DocumentSaveModes
    {
        Never = 1,
        Always = 2,
        Ask = 3
    }
}
