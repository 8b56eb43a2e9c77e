/*
 * Pairs a display name with a data quality setting. ToString returns the name, so controls that
 * show objects through ToString display it. GetAll lists the seven presets from Very Low to Ultra,
 * followed by Custom.
 */
using System;
using calnera.eve;

namespace calnera.eveviewer.preferences {
    class DataQualityEntry {
        public DataQualityEntry(String name, DataQualitySetting quality) {
            this.Name = name;
            this.DataQuality = quality;
        }

        public String Name { get; set; }
        public DataQualitySetting DataQuality { get; set; }

        public override String ToString() {
            return this.Name;
        }

        public static DataQualityEntry[] GetAll() {
            // A new array of new entries on each call, so entries from separate calls are never
            // reference-equal; compare DataQuality instead.
            return new DataQualityEntry[] {
               new DataQualityEntry("Very Low", DataQualitySetting.VERY_LOW),
               new DataQualityEntry("Low", DataQualitySetting.LOW),
               new DataQualityEntry("Medium", DataQualitySetting.MEDIUM),
               new DataQualityEntry("High", DataQualitySetting.HIGH),
               new DataQualityEntry("Very High", DataQualitySetting.VERY_HIGH),
               new DataQualityEntry("Ultra", DataQualitySetting.ULTRA),
               new DataQualityEntry("Custom", DataQualitySetting.CUSTOM),
            };
        }
    }
}
