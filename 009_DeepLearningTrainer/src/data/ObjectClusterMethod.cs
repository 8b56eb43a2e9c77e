/*
 * Object clustering choice, with Simple at 0 and BVH at 1.
 */
namespace DeepLearningTrainer.data
{
    public enum ObjectClusterMethod
    {
        Simple = 0,
        BVH,
    }
}
