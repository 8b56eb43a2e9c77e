/*
 * Describes a wrapper type whose special null value is plain null.
 */
using TeltaTec.Scripting;

namespace calnera.scripting.ipc.api {

    public class ImageSetTypeDescriptorForNullValue : IScriptingTypeWrapperDescriptor {

        public object SpecialNullValue => null;
    }
}
