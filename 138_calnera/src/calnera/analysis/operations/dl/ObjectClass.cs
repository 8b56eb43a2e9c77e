using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace calnera.analysis.operations.dl
{
    /// <summary>
    /// A class of objects with a display name, a color and an active flag. Every constructor starts
    /// it active.
    /// </summary>
    public class ObjectClass
    {
        [JsonProperty]
        public Guid Id { get; private set; }

        public string Name { get; set; }
        public int Color { get; set; }

        public bool IsActive { get; set; }

        public ObjectClass(Guid id) : this(id, "", 0)
        {
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing. It leaves Objects unset; Id is
        /// restored afterwards through its private setter.
        /// </summary>
        [JsonConstructor]
        public ObjectClass(string name, int color)
        {
            Name = name;
            Color = color;
            IsActive = true;
        }

        public ObjectClass(Guid id, string name, int color)
        {
            Id = id;
            Name = name;
            Color = color;
            IsActive = true;
            Objects = new Dictionary<string, List<long>>();
        }

        public Dictionary<string, List<long>> Objects;
    }
}
