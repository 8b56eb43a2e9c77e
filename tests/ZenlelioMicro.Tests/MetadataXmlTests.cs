using System.Collections.Generic;
using System.Xml.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Graphics.Animation;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Metadata;

namespace ZenlelioMicro.Tests
{
    public class MetadataXmlTests
    {
        // Job: metadata saved to XML and loaded back through the XML exchange format.
        [Fact]
        public void ChannelMetadataSurvivesSaveAndLoad()
        {
            var source = new ChannelLaserScanInfoMetadata { PixelTime = 1.25e-6, Averaging = 4, ScanningMode = "Frame" };
            var st = new XStorage("LaserScanInfo");
            source.SaveToXml(st);

            var loaded = new ChannelLaserScanInfoMetadata();
            loaded.LoadFromXml(XStorage.Parse(st.ToString()));

            Assert.Equal(1.25e-6, loaded.PixelTime);
            Assert.Equal(4, loaded.Averaging);
            Assert.Equal("Frame", loaded.ScanningMode);
            Assert.True(loaded.HasAveraging);
            Assert.False(loaded.HasZoomX);
            Assert.Equal(1.0, loaded.ZoomX);
        }

        // Elements the store has no field for are kept and written back; loading clears what was there before.
        [Fact]
        public void UnknownElementsAreKeptAndLoadReplacesOldValues()
        {
            var loaded = new ChannelLaserScanInfoMetadata { ZoomX = 3 };
            loaded.LoadFromXml(XStorage.Parse("<LaserScanInfo><PixelTime>2</PixelTime><Vendor a=\"1\">x</Vendor></LaserScanInfo>"));

            Assert.False(loaded.HasZoomX);
            var st = new XStorage("LaserScanInfo");
            loaded.SaveToXml(st);
            var xml = (XElement)st.StorageElement;
            Assert.Equal("x", (string)xml.Element("Vendor"));
            Assert.Equal("1", (string)xml.Element("Vendor").Attribute("a"));
            Assert.Equal(2.0, loaded.PixelTime);
        }

        // The data schema of a sub-block keeps its data format and valid bits across a save and load.
        [Fact]
        public void SubBlockDataSchemaSurvivesSaveAndLoad()
        {
            var st = new XStorage("DataSchema");
            new Zenlelio.Micro.Imaging.ImageSubBlockDataSchema { DataFormat = "Gray16", ValidBitsPerPixel = 12 }.SaveToXml(st);

            var loaded = new Zenlelio.Micro.Imaging.ImageSubBlockDataSchema();
            loaded.LoadFromXml(XStorage.Parse(st.ToString()));

            Assert.Equal("Gray16", loaded.DataFormat);
            Assert.Equal(12, loaded.ValidBitsPerPixel);
        }

        // Calibration values kept by the metadata store itself are saved with the markers.
        [Fact]
        public void ShuttleAndFindHolderSurvivesSaveAndLoad()
        {
            var st = new XStorage("ShuttleAndFindCalibration");
            new Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind.ShuttleAndFindCalibrationMetadata { Holder = "Slide" }.SaveToXml(st);

            var loaded = new Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind.ShuttleAndFindCalibrationMetadata();
            loaded.LoadFromXml(XStorage.Parse(st.ToString()));

            Assert.Equal("Slide", loaded.Holder);
        }

        // The lenses are written as "CylindricalLeneses"; loading that XML gives them back.
        [Fact]
        public void InstrumentCylindricalLensesSurviveSaveAndLoad()
        {
            var source = new InstrumentMetadata();
            source.CylindricalLenses.Open("CylindricalLens:1");
            var st = new XStorage("Instrument");
            source.SaveToXml(st);

            var loaded = new InstrumentMetadata();
            loaded.LoadFromXml(XStorage.Parse(st.ToString()));

            Assert.True(loaded.HasCylindricalLenses);
            Assert.Equal("CylindricalLens:1", loaded.CylindricalLenses[0].Id);
        }

        // The schema path of a marker in MRCS leads to the marker the calibration writes.
        [Fact]
        public void MarkerInMrcsSchemaPathFindsSavedMarker()
        {
            var calibration = new Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind.ShuttleAndFindCalibrationMetadata();
            calibration.MarkersInMrcs.Add(new Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind.MarkerInMrcsMetadata { Id = "2" });
            var st = new XStorage("ShuttleAndFindCalibration");
            calibration.SaveToXml(st);

            var path = new MarkerInMrcsPath().Path;
            var marker = ((XElement)st.StorageElement).Element(path[1])?.Element(path[2]);
            Assert.Equal("2", (string)marker?.Attribute("Id"));
        }

        private class MarkerInMrcsPath : Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind.MarkerInMrcsMetadata
        {
            public string[] Path => this.GetSchemaPath();
        }

        [Fact]
        public void CloneIsIndependent()
        {
            var source = new ChannelLaserScanInfoMetadata { ZoomX = 2 };
            var clone = (ChannelLaserScanInfoMetadata)source.Clone();
            clone.ZoomX = 5;

            Assert.Equal(2, source.ZoomX);
            Assert.Equal(5, clone.ZoomX);
        }

        // A ZoomY stored without ZoomX gives the zoom text, as the laser zoom information asks for it.
        [Fact]
        public void ZoomStringTakesZoomYStoredAlone()
        {
            var info = new ChannelLaserScanInfoMetadata { ZoomY = 2.5 };

            Assert.Equal(2.5.ToString("N1"), info.GetZoomString());
        }

        // A cloned EM channel keeps its micro-manipulator entry, as a copy of its own.
        [Fact]
        public void EmChannelCloneKeepsMicroManipulatorEntry()
        {
            var source = new EmChannelMetadata();
            source.EmChannelMicroManipulators.EmChannelMicroManipulator = new EmChannelMicroManipulatorMetadata();
            var clone = source.Clone();

            Assert.NotNull(clone.EmChannelMicroManipulators.EmChannelMicroManipulator);
            Assert.NotSame(source.EmChannelMicroManipulators.EmChannelMicroManipulator, clone.EmChannelMicroManipulators.EmChannelMicroManipulator);
        }

        [Fact]
        public void ReferencesAndPositionsRoundTrip()
        {
            var refs = new ObjectReferenceCollection("DetectorRef") { new ObjectReference("Detector:1"), new ObjectReference("Detector:2") };
            var positions = new PositionList();
            positions.SetValues(new List<double> { 0.5, -1.25, 1e-7 });
            var st = new XStorage("Root");
            st.SaveElementData("Refs", refs);
            st.SaveElementData("Positions", positions);

            var back = XStorage.Parse(st.ToString());
            var refsBack = new ObjectReferenceCollection("DetectorRef");
            back.GetElement("Refs").LoadElementData(refsBack);
            var positionsBack = new PositionList();
            back.GetElement("Positions").LoadElementData(positionsBack);

            Assert.Equal(new[] { "Detector:1", "Detector:2" }, new[] { refsBack[0].Id, refsBack[1].Id });
            Assert.Equal(3, positionsBack.NumberOfValues);
            Assert.Equal(1e-7, positionsBack.GetValue(2));
            Assert.True(double.IsNaN(positionsBack.GetValue(3)));
        }

        // Values that are absent or do not convert give the default.
        [Theory]
        [InlineData("<A><V>abc</V></A>", 7)]
        [InlineData("<A><V></V></A>", 7)]
        [InlineData("<A/>", 7)]
        [InlineData("<A><V> 12 </V></A>", 12)]
        public void ElementValueFallsBackToDefault(string xml, int expected)
        {
            Assert.Equal(expected, XStorage.Parse(xml).GetElementValue("V", 7));
        }

        [Fact]
        public void SavingNullRemovesTheElement()
        {
            var st = XStorage.Parse("<A><Refs><DetectorRef Id=\"x\"/></Refs></A>");
            st.SaveElementDataOrRemoveElement("Refs", null);
            Assert.False(st.HasElement("Refs"));
        }

        // A key frame list saved along Z loads back along Z, not the default T.
        [Fact]
        public void KeyFrameListKeepsItsDimensionWhenSaved()
        {
            var st = new XStorage("KeyFrames");
            new KeyFrameDictionary(ImageDimension.Z).SaveToXml(st);

            var loaded = new KeyFrameDictionary(ImageDimension.T);
            loaded.LoadFromXml(XStorage.Parse(st.ToString()));
            Assert.Equal(ImageDimension.Z, loaded.AnimationDimension);
        }
    }
}
