/*
 * Holds a tag name and color that the runner applies per class.
 */
namespace calnera.machinelearning.core
{
    public class TagInfo
    {
        public string name;
        public int color;
    }
}
