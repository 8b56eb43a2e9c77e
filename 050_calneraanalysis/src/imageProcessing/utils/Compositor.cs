/*
 * Collapses a sequence to one value: null or empty gives a new T, one item is returned as is, and
 * only two or more items reach the composition delegate.
 */
using calnera.processing;
using calnera.processing.data;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.processing.settings;

namespace calnera.analysis.imageProcessing.utils
{
    public static class Compositor
    {
        public static T CreateComposite<T>(IEnumerable<T> items, Func<T[], T> composition)
            where T : new()
        {
            // The sequence is enumerated once, so the length check and the delegate see the same
            // items.
            var array = items?.ToArray();

            switch (array?.Length)
            {
                case null:
                case 0:
                    return new T();
                case 1:
                    return array[0];
                default:
                    return composition(array);
            }
        }
    }
}
