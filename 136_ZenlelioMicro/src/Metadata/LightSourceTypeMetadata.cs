/*
 * Holds optional light source sub-records for filament, laser, arc, LED, TIRF and aim, each
 * created on the first read of its property and tracked by a Has flag that only checks whether the
 * field is set. Loading routes child elements by name into those properties. Saving passes each
 * field, so a child that was never created goes in as null. Cloning copies only the children that
 * exist. Because reading a property creates its child, even a read made only to inspect it makes
 * that child count as present from then on.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
    public class LightSourceTypeMetadata : MetadataStore
    {
        /// <summary>
        /// These fields stay null until the matching property is read, a clone fills them or an
        /// element of that name is loaded. The Has properties and SaveToXmlCore read the fields
        /// directly, so they never create a child.
        /// </summary>
        private LightSourceFilamentMetadata filament;

        private LightSourceLaserMetadata laser;

        private LightSourceArcMetadata arc;

        private LightSourceLightEmittingDiodeMetadata lightEmittingDiode;

        private LightSourceTIRFMetadata tirf;

        private LightSourceAimMetadata aim;

        public bool HasFilament => filament != null;

        /// <summary>
        /// Never returns null: the first read creates an empty child and stores it, so HasFilament
        /// becomes true even if nothing is ever written to it. The other five child properties
        /// follow the same pattern.
        /// </summary>
        public LightSourceFilamentMetadata Filament
        {
            get
            {
                return filament ?? (filament = new LightSourceFilamentMetadata());
            }
        }

        public bool HasLaser => laser != null;

        public LightSourceLaserMetadata Laser
        {
            get
            {
                return laser ?? (laser = new LightSourceLaserMetadata());
            }
        }

        public bool HasArc => arc != null;

        public LightSourceArcMetadata Arc
        {
            get
            {
                return arc ?? (arc = new LightSourceArcMetadata());
            }
        }

        public bool HasTIRF => tirf != null;

        public LightSourceTIRFMetadata TIRF
        {
            get
            {
                return tirf ?? (tirf = new LightSourceTIRFMetadata());
            }
        }

        public bool HasLightEmittingDiode => lightEmittingDiode != null;

        public LightSourceLightEmittingDiodeMetadata LightEmittingDiode
        {
            get
            {
                return lightEmittingDiode ?? (lightEmittingDiode = new LightSourceLightEmittingDiodeMetadata());
            }
        }

        public bool HasAim => aim != null;

        public LightSourceAimMetadata Aim
        {
            get
            {
                return aim ?? (aim = new LightSourceAimMetadata());
            }
        }

        public LightSourceTypeMetadata Clone()
        {
            LightSourceTypeMetadata lightSourceTypeMetadata = new LightSourceTypeMetadata();
            AddClonedItems(lightSourceTypeMetadata);
            return lightSourceTypeMetadata;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // The as-cast lets base items be copied into a store of another type; in that case the
            // children are skipped.
            LightSourceTypeMetadata lightSourceTypeMetadata = store as LightSourceTypeMetadata;
            if (lightSourceTypeMetadata != null)
            {
                // Each child is cloned only when it exists, so the copy reports the same Has
                // values. For example, a source with only a laser yields a copy whose HasLaser is
                // true and whose HasArc is false.
                if (filament != null)
                {
                    lightSourceTypeMetadata.filament = filament.Clone();
                }
                if (arc != null)
                {
                    lightSourceTypeMetadata.arc = arc.Clone();
                }
                if (lightEmittingDiode != null)
                {
                    lightSourceTypeMetadata.lightEmittingDiode = lightEmittingDiode.Clone();
                }
                if (laser != null)
                {
                    lightSourceTypeMetadata.laser = laser.Clone();
                }
                if (tirf != null)
                {
                    lightSourceTypeMetadata.tirf = tirf.Clone();
                }
                if (aim != null)
                {
                    lightSourceTypeMetadata.aim = aim.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base class recognises are consumed here and never reach the switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool flag = true;
            switch (st1.Name)
            {
                // Loading goes through the property, which creates the child first, so any loaded
                // element leaves its Has flag true.
                case "Filament":
                    st1.LoadElementData(Filament);
                    break;
                case "Arc":
                    st1.LoadElementData(Arc);
                    break;
                case "Laser":
                    st1.LoadElementData(Laser);
                    break;
                case "LightEmittingDiode":
                    st1.LoadElementData(LightEmittingDiode);
                    break;
                case "TIRF":
                    st1.LoadElementData(TIRF);
                    break;
                case "Aim":
                    st1.LoadElementData(Aim);
                    break;
                default:
                    // False tells the caller that this element name is not handled here.
                    flag = false;
                    break;
            }
            return flag;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The fields are passed instead of the properties, so saving never creates a child
            // that did not already exist.
            st.SaveElementDataOrRemoveElement("Filament", filament);
            st.SaveElementDataOrRemoveElement("Arc", arc);
            st.SaveElementDataOrRemoveElement("Laser", laser);
            st.SaveElementDataOrRemoveElement("LightEmittingDiode", lightEmittingDiode);
            st.SaveElementDataOrRemoveElement("TIRF", tirf);
            st.SaveElementDataOrRemoveElement("Aim", aim);
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "LightSourceType" };
        }
    }
}
