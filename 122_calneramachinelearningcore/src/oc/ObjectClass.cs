/*
 * A classifier output class identified by Guid, with a name, a color and an active flag that
 * starts true. Objects maps string keys to lists of long values. The Guid-only constructor gives
 * an empty name and color 0.
 */
using System;
using System.Collections.Generic;


namespace calnera.machinelearning.core.oc
{
    public class ObjectClass : IObjectClass
    {
        public Guid Id { get; private set; }

        public string Name { get; set; }

        public int Color { get; set; }

        public bool IsActive { get; set; }

        public Dictionary<string, List<long>> Objects;

        public ObjectClass(Guid id) : this(id, "", 0) { }

        public ObjectClass(Guid id, string name, int color)
        {
            Id = id;
            Name = name;
            Color = color;
            IsActive = true;
            Objects = new Dictionary<string, List<long>>();
        }
    }
}
