/*
 * Declares a partial interface whose WriteComponent writes one component, chosen by index, from a
 * source native image buffer into an indexed component of a target buffer.
 */
using calnera.ImageAbstraction;

namespace calnera.data.transformation.util
{
    public partial interface IComponentWriter
    {
        void WriteComponent(NativeImageBuffer sourceBuffer, int sourceComponentIndex, NativeImageBuffer targetBuffer, int targetComponentIndex);
    }
}
