/*
 * Declares an empty internal class with no members, state or behavior.
 */
using System.Reflection;

namespace calnera.analysis;

[Obfuscation(Exclude = true)]
internal class AiModelSupportPlugin
{
}
