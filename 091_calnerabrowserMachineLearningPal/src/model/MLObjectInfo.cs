/*
 * Plain data holder for one stored object's id, display name and scope.
 */
using calnera.objectstore;
using System;

namespace calnera.browser.MachineLearningPalette.model
{
    public class MLObjectInfo
    {
        public long ID { get; set; }
        public String Name { get; set; }
        public ScopeID ScopeID { get; set; }

    }
}
