/*
 * Declares a seedable source of random integers and doubles.
 */
namespace calnera.objectstore.edit.utils
{
    public interface IRandomNumberGenerator
    {
        void Seed(int seed);
        int NextInt();
        double Next();
    }
}
