/*
 * Abstract base for operation ports. A port's name, storage type and owning operation are fixed at
 * construction, and the identifier and index are left to subclasses.
 */
namespace calnera.analysis.core
{
    /// <summary>
    /// An operation port, connecting an operation with another operation and
    /// specifying the storage type of the operation's output or input 
    /// </summary>
    public abstract class Port
    {
        #region Public Constructor

        /// <summary>
        /// Constructor usable by inherited classes
        /// </summary>
        protected Port(
            string name,
            StorageType storageType,
            Operation owner
            )
        {
            // Null or empty names and a null owner are rejected before any property is set, so a
            // constructed port always has both.
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentException("invalid port name");
            if (owner == null)
                throw new System.ArgumentNullException("owner");
            this.Owner = owner!;
            this.Name = name!;
            this.StorageType = storageType;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the owning operation which specifies the type
        /// of input or output that is associated with this port.
        /// </summary>
        public Operation Owner
        {
            get;
            // The setters are private, so owner, name and storage type cannot change after
            // construction.
            private set;
        }

        public abstract string Identifier { get; }


        public abstract int Index { get; }

        /// <summary>
        /// Returns the name of the operation port.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        public StorageType StorageType
        {
            get;
            private set;
        }
        #endregion

        public override string ToString()
        {
            // Produces an owner-qualified dotted name: owner A with port B gives A.B.
            return this.Owner.Name + "." + this.Name;
        }
    }
}
