/*
 * Dictionary mapping string keys to ReflectionProcessor instances, adding no members of its own.
 */
using com.quararex.common.processors;
using System.Collections.Generic;

namespace com.quararex.communications.client.things.collections
{
    public class ServiceProcessorCollection : Dictionary<string, ReflectionProcessor>
    {
    }
}
