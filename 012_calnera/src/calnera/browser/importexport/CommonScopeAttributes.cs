/*
 * Holds per-scope physical attributes for definition elements: pixel sizes in microns, frame
 * distance in seconds, timestamps by frame index and pixel type. CopyAttributes fills them from an
 * ImportScopeInfo. The constructor starts TimeStamps empty, and CopyAttributes overwrites only
 * what the scope info supplies.
 */
using calnera.MediaHandler;
using System;
using System.Collections.Generic;

namespace calnera.browser.importexport
{
    public abstract class CommonScopeAttributes : DefinitionElement
    {
        protected CommonScopeAttributes(ImportExportDefinition definition) :
            base(definition)
        {
            TimeStamps = new Dictionary<int, DateTime>();
        }

        public LengthValue SizeX { get; set; }
        public LengthValue SizeY { get; set; }
        public LengthValue SizeZ { get; set; }
        public TimeValue FrameDistance { get; set; }
        public Dictionary<int, DateTime> TimeStamps { get; set; }
        public PixelType PixelType { get; set; }

        public void CopyAttributes(ImportScopeInfo scopeInfo)
        {
            // A null scope info leaves every attribute as it was.
            if (scopeInfo == null)
                return;

            SizeX = new LengthValue(LengthUnitTypes.micron, scopeInfo.pixelSizeX);
            SizeY = new LengthValue(LengthUnitTypes.micron, scopeInfo.pixelSizeY);
            SizeZ = new LengthValue(LengthUnitTypes.micron, scopeInfo.pixelSizeZ);
            FrameDistance = new TimeValue(TimeUnitTypes.second, scopeInfo.frameDistance);

            if (scopeInfo.timeStamp != null)
            {
                // Ignore timestamps out of range and thus not parsable from/for SIS
                // Valid timestamps range from 1400 to 9999
                if (scopeInfo.timeStamp.Value.Year > 1399 && scopeInfo.timeStamp.Value.Year < 10000)
                    TimeStamps[0] = scopeInfo.timeStamp.Value;
            }
            if (scopeInfo.timeStamps != null)
            {
                DateTime timeStamp;
                // The offsets in timeStamps are seconds relative to the accepted single timestamp
                // when there is one, otherwise to the current UTC time. With base T and offsets
                // {0, 2.5}, entries 0 and 1 become T and T+2.5 s, so entry 0 is rewritten as well.
                if (!TimeStamps.TryGetValue(0, out timeStamp))
                    timeStamp = DateTime.UtcNow;
                // We use UTC but since the timestamps don't contain offset information when reading,
                // it shouldn't matter.
                for (var i = 0; i < scopeInfo.timeStamps.Length; i++)
                {
                    TimeStamps[i] = timeStamp.AddSeconds(scopeInfo.timeStamps[i]);
                }
            }

            PixelType = scopeInfo.pixelType;

        }
    }
}
