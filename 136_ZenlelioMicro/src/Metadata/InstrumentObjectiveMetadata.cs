/*
 * Describes one objective lens. Its Name is kept in its own field and written as an XML attribute.
 * Its optical values are held in the inherited key/value store: correction, immersion, numerical
 * aperture, magnifications, working distance, pupil shape, iris, focal length, light sheet width
 * and coverglass data. Numeric values default to NaN, and their Has properties are NaN tests. A
 * static lookup turns an immersion medium name into a refractive index, and an instance helper
 * prefers a stored index over that lookup. Clone, load and save call the base step first and then
 * handle the Name.
 */
using System;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata
{
    public class InstrumentObjectiveMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// Kept outside the store, so AddClonedItems, LoadFromXmlCore and SaveToXmlCore copy, read
        /// and write it by hand.
        /// </summary>
        private String name;

        /// <summary>
        /// A unique identifier that can be used to reference this instrument objective from settings
        /// </summary>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Possible values: "Plan", "PlanApo"
        /// </summary>
        public String Correction
        {
            get
            {
                return GetValue("Correction", String.Empty);
            }
            set
            { SetValue("Correction", value); }
        }

        /// <summary>
        /// Possible values : "Air", "Oil" (Oel), "Water", "Other"
        /// </summary>
        public String Immersion
        {
            get
            {
                return GetValue("Immersion", String.Empty);
            }
            set
            {
                SetValue("Immersion", value);
            }
        }

        public bool HasImmersionRefractiveIndex
        {
            // Storing NaN on purpose also makes this false, since the test only sees the value
            // read back.
            get { return !Double.IsNaN(ImmersionRefractiveIndex); }
        }

        public Double ImmersionRefractiveIndex
        {
            get
            {
                return GetValue("ImmersionRefractiveIndex", Double.NaN);
            }
            set
            { SetValue("ImmersionRefractiveIndex", value); }
        }

        public bool HasLensNA
        {
            get { return !Double.IsNaN(LensNA); }
        }

        public Double LensNA
        {
            get
            {
                return GetValue("LensNA", Double.NaN);
            }
            set
            { SetValue("LensNA", value); }
        }

        public bool HasNominalMagnification
        {
            get { return !Double.IsNaN(NominalMagnification); }
        }

        public Double NominalMagnification
        {
            get
            {
                return GetValue("NominalMagnification", Double.NaN);
            }
            set
            { SetValue("NominalMagnification", value); }
        }

        public bool HasCalibratedMagnification
        {
            get { return !Double.IsNaN(CalibratedMagnification); }
        }

        public Double CalibratedMagnification
        {
            get
            {
                return GetValue("CalibratedMagnification", Double.NaN);
            }
            set
            { SetValue("CalibratedMagnification", value); }
        }

        public bool HasWorkingDistance
        {
            get { return !Double.IsNaN(WorkingDistance); }
        }

        public Double WorkingDistance
        {
            get
            {
                return GetValue("WorkingDistance", Double.NaN);
            }
            set
            { SetValue("WorkingDistance", value); }
        }

        /// <summary>
        /// The shape of the objective's pupil.
        /// </summary>
        public String PupilGeometry
        {
            get
            {
                return GetValue("PupilGeometry", String.Empty);
            }
            set
            { SetValue("PupilGeometry", value); }
        }

        public bool HasPupilGeometryEnum
        {
            get { return PupilGeometryEnum != null; }
        }

        public Processing.PupilGeometry? PupilGeometryEnum
        {
            get
            {
                // Parsing is exact and case-sensitive. An empty or whitespace-only string gives
                // null, and so does any unlisted spelling, such as "circular" in lower case. So
                // HasPupilGeometryEnum can be false while PupilGeometry is non-empty.
                String s = PupilGeometry;
                if (String.IsNullOrWhiteSpace(s))
                    return null;
                
                switch (s)
                {
                    case "Other":
                        return Processing.PupilGeometry.Other;

                    case "Circular":
                        return Processing.PupilGeometry.Circular;

                    case "Annular":
                        return Processing.PupilGeometry.Annular;

                    case "PhaseRing1":
                        return Processing.PupilGeometry.PhaseRing1;

                    case "PhaseRing2":
                        return Processing.PupilGeometry.PhaseRing2;

                    case "PhaseRing3":
                        return Processing.PupilGeometry.PhaseRing3;

                    case "PhaseRing0":
                        return Processing.PupilGeometry.PhaseRing0;

                    default:
                        return null;
                }
            }
            set
            {
                // Assigning null matches no case and leaves the stored string as it was. Each
                // listed enum value is written with the same spelling the getter accepts, so
                // setting a value and reading it back returns that value.
                switch (value)
                {
                    case Processing.PupilGeometry.Other:
                        PupilGeometry = "Other";
                        break;
                    case Processing.PupilGeometry.Circular:
                        PupilGeometry = "Circular";
                        break;
                    case Processing.PupilGeometry.Annular:
                        PupilGeometry = "Annular";
                        break;
                    case Processing.PupilGeometry.PhaseRing1:
                        PupilGeometry = "PhaseRing1";
                        break;
                    case Processing.PupilGeometry.PhaseRing2:
                        PupilGeometry = "PhaseRing2";
                        break;
                    case Processing.PupilGeometry.PhaseRing3:
                        PupilGeometry = "PhaseRing3";
                        break;
                    case Processing.PupilGeometry.PhaseRing0:
                        PupilGeometry = "PhaseRing0";
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="InstrumentObjectiveMetadata"/> is iris.
        /// </summary>
        /// <value>If this value is true, the objective has an iris.</value>
        public bool Iris
        {
            get
            {
                // Returns false both when false was stored and when nothing was stored; HasIris
                // tells these apart.
                return GetValue("Iris", false);
            }
            set
            {
                SetValue("Iris", value);
            }
        }

        /// <summary>
        /// determines if value for Iris is set
        /// </summary>
        public bool HasIris
        {
            get
            {
                // Checks the key itself, because the getter's false default cannot show whether a
                // value was stored.
                return HasValue("Iris");
            }
        }

        /// <summary>
        /// (Width of the homogenous lightsheet) LightSheet Microscopes Only: Focal length of used objective. Two-photon Laser Scanning Microscope: Focal length of objective (lambda*f)/(n*MFD)
        /// </summary>
        public Double FocalLength
        {
            // NaN by default. This value, SlitAperture, LightsheetWidth and the two coverglass
            // values have no Has property, so callers test them with Double.IsNaN.
            get { return GetValue("FocalLength", Double.NaN); }
            set { SetValue("FocalLength", value); }
        }

        /// <summary>
        /// (2-Pht LSCM) Slitaperture
        /// </summary>
        public Double SlitAperture
        {
            get { return GetValue("SlitAperture", Double.NaN); }
            set { SetValue("SlitAperture", value); }
        }




        /// <summary>
        /// (Light-sheet microscopes) Specifies the size of the illuminated field in the microscope.
        /// </summary>
        public Double LightsheetWidth
        {
            get { return GetValue("LightsheetWidth", Double.NaN); }
            set { SetValue("LightsheetWidth", value); }
        }

        /// <summary>
        /// Gets or sets the coverglass refractive index.
        /// </summary>
        /// <value>The coverglass refractive index.</value>
        public Double CoverglassRefractiveIndex
        {
            get
            {
                return GetValue("CoverglassRefractiveIndex", Double.NaN);
            }
            set
            {
                SetValue("CoverglassRefractiveIndex", value);
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the coverglass.
        /// </summary>
        /// <value>The coverglass thickness.</value>
        public Double CoverglassThickness
        {
            get
            {
                return GetValue("CoverglassThickness", Double.NaN);
            }
            set
            {
                SetValue("CoverglassThickness", value);
            }
        }

        public static double GetImmersionRefractiveIndexForMedium(String immersionMedium)
        {
            // Null or empty gives NaN at once, the same result as an unknown name.
            if (String.IsNullOrEmpty(immersionMedium))
                return Double.NaN;

            double refractiveIndex = Double.NaN;
            // Matching is exact and case-sensitive: "Oil" gives 1.515, while "oil" falls to the
            // default and gives NaN. Some values have two accepted names, such as "Glycerol" and
            // "Glycerine", which both give 1.450.
            switch (immersionMedium)
            {
                case "Air":
                    refractiveIndex = 1;
                    break;

                case "Oil":
                    refractiveIndex = 1.515;
                    break;

                case "Water":
                case "WaterDipping":
                    refractiveIndex = 1.334;
                    break;

                case "Glycerol":
                case "Glycerine":
                    refractiveIndex = 1.450;
                    break;

                case "Silicone":
                    refractiveIndex = 1.406;
                    break;

                case "HIOil":
                    refractiveIndex = 1.661;
                    break;

                case "Polyol":
                    refractiveIndex = 1.449;
                    break;

                case "Multi":
                    refractiveIndex = 1.392;
                    break;

                // "Other" and any unlisted name leave refractiveIndex at its NaN start value.
                case "Other":
                default:
                    break;
            }

            return refractiveIndex;
        }

        public double GetDesignImmersionRefractiveIndexAllowBestGuess()
        {
            // Use ImmersionRefractiveIndex if set...

            double refractiveIndex = ImmersionRefractiveIndex;
            // Example: with ImmersionRefractiveIndex never set (NaN) and Immersion "Water", this
            // check fails and the lookup returns 1.334. With ImmersionRefractiveIndex stored as
            // 1.52, that value is returned whatever Immersion says. The result is still NaN when
            // neither source gives a value.
            if (!Double.IsNaN(refractiveIndex))
            {
                return refractiveIndex;
            }

            // ...otherwise fall back to lookup for the immersion
            return GetImmersionRefractiveIndexForMedium(Immersion);
        }

        public InstrumentObjectiveMetadata Clone()
        {
            InstrumentObjectiveMetadata c = new InstrumentObjectiveMetadata();
            this.AddClonedItems(c);
            return c;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            InstrumentObjectiveMetadata c = store as InstrumentObjectiveMetadata;
            if (c != null)
            {
                // Only the name is copied here; the other properties go through GetValue and
                // SetValue and are left to base.AddClonedItems.
                c.name = this.name;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing attribute gives an empty string, and SaveToXmlCore writes the Name only
            // when it is non-empty.
            this.name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!String.IsNullOrEmpty(this.name))
                st.SetAttributeValue("Name", this.name);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentObjective" };
        }
    }
}
