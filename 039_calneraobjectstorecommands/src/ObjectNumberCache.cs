/*
 * Hands out sequence numbers per numeric type for new object names: the first call for a type Id
 * returns 1, the next returns 2, and so on. The counters are shared across the process under one
 * lock and are never reset.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.commands
{
    internal static class ObjectNumberCache
    {
        internal static Int64 Next(byte numericTypeId)
        {
            lock (m_syncRoot)
            {
                if (m_map.ContainsKey(numericTypeId))
                {
                    var result = m_map[numericTypeId] + 1;
                    m_map[numericTypeId] = result;
                    return result;
                }
                m_map.Add(numericTypeId, 1);
                return 1;
            }
        }

        private
        static Dictionary<Byte/*NumericTypeID*/, Int64/*counter*/> m_map = new Dictionary<byte, long>();
        static object m_syncRoot = new object();
    }
}
