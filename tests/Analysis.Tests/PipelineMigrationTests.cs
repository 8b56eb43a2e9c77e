using System;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.xml.migrations;
using calnera.ImageAbstraction;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Analysis.Tests
{
    public class PipelineMigrationTests
    {
        private const string Pipeline34 = @"<pipeline version='3.4'><operations>
  <operation id='op1' name='Smooth' type-id='calnera.analysis.voxel.Denoising'><inputs/><settings channels='[&quot;DAPI&quot;]'/></operation>
  <operation id='op2' name='Nuclei' type-id='calnera.analysis.segmentation.IntensityThreshold'><inputs/><settings color-mode='1' color='#FF0000'><labeler channel='[&quot;op1.DAPI&quot;]'/></settings></operation>
  <operation id='op3' name='Big' type-id='calnera.analysis.volume.FeatureFilter'><inputs/><settings notOutputActive='true'><objects>op2.0.0</objects></settings></operation>
  <operation id='op4' name='Orphan' type-id='calnera.analysis.voxel.Threshold'><inputs/><settings/></operation>
</operations></pipeline>";

        [Fact]
        public void Version34PipelineGetsInputsAndOutputsOf35()
        {
            var document = new XmlDocument();
            document.LoadXml(Pipeline34);
            var context = new SerializationContext(SerializationContext.Version3_4, new RecordingErrorHandler());
            var migration = new InputMigration_34_35();

            Assert.True(migration.Matches(SerializationContext.Version3_4));
            migration.Run(document, context, out Version newVersion);

            Assert.Equal(SerializationContext.Version3_5, newVersion);
            Assert.Equal("[{\"Channels\":[\"DAPI\"]}]", Inputs(document, "op1"));
            Assert.Equal("[{\"Channels\":[\"op1.DAPI\"]}]", Inputs(document, "op2"));

            var segmenterOutput = (JObject)Outputs(document, "op2")[0]["ObjectTags"][0];
            Assert.Equal("op2.0.0", (string)segmenterOutput["id"]);
            Assert.Equal(1, (int)segmenterOutput["cm"]);
            Assert.Equal("#FF0000", (string)segmenterOutput["c"]);

            var filterOutputs = (JArray)Outputs(document, "op3")[0]["ObjectTags"];
            Assert.Equal(new[] { "op3.0.0", "op3.0.1" }, filterOutputs.Select(o => (string)o["id"]));
            Assert.True((bool)filterOutputs[1]["a"]);

            // An operation without its channels gets an empty input and an error under its id.
            Assert.Equal("[{}]", Inputs(document, "op4"));
            Assert.Equal(new[] { "Missing input." }, context.Errors["op4"]);
            Assert.False(context.Errors.ContainsKey("op1"));
        }

        private const string Pipeline35 = @"<pipeline version='3.5'><operations>
  <operation id='op1' name='Smooth' type-id='calnera.analysis.voxel.Denoising'><inputs/><settings CustomNames='{&quot;op1.0&quot;:&quot;DAPI smooth&quot;}'/></operation>
  <operation id='op2' name='Spots' type-id='calnera.analysis.segmentation.SpotDetection'><inputs/><settings preparation='true'>
    <labeler preparation='true'>{&quot;Connectivity&quot;:0,&quot;Diameter&quot;:2.5,&quot;Level&quot;:0.4,&quot;Threshold&quot;:0.1,&quot;UseLegacyMode&quot;:true}</labeler>
    <creator useholes='false'/><strategy planewise='true'/></settings></operation>
</operations></pipeline>";

        [Fact]
        public void Version35PipelineGetsNamedChannelOutputsAndTheDeprecatedBlobFinderOf36()
        {
            var document = new XmlDocument();
            document.LoadXml(Pipeline35);
            var context = new SerializationContext(SerializationContext.Version3_5, new RecordingErrorHandler());
            var migration = new OutputMigration_35_36();

            Assert.True(migration.Matches(SerializationContext.Version3_5));
            migration.Run(document, context, out Version newVersion);

            Assert.Equal(SerializationContext.Version3_6, newVersion);
            var channel = (JObject)Outputs(document, "op1")[0]["Channels"][0];
            Assert.Equal("op1.0", (string)channel["p"]);
            Assert.Equal("DAPI smooth", (string)channel["n"]);

            var spots = (XmlElement)document.SelectSingleNode("pipeline/operations/operation[@id='op2']");
            Assert.Equal("calnera.analysis.segmentation.BlobFinderDeprecated", spots.GetAttribute("type-id"));
            var settings = JObject.Parse(spots.SelectSingleNode("settings").InnerText);
            Assert.Equal("Face", (string)settings["Connectivity"]);
            Assert.Equal("FirstTimePointLocal", (string)settings["Normalization"]);
            Assert.Equal("$t #$I ($o)", (string)settings["ObjectNamePattern"]);
            // Legacy blob detection is migrated with a warning under the operation's name.
            Assert.Single(context.Warnings["Spots"]);
        }

        [Fact]
        public void Version35CustomNameWithQuoteStaysValidJson()
        {
            var document = new XmlDocument();
            document.LoadXml(@"<pipeline version='3.5'><operations>
  <operation id='op1' name='Smooth' type-id='calnera.analysis.voxel.Denoising'><inputs/><settings CustomNames='{&quot;op1.0&quot;:&quot;DAPI \&quot;raw\&quot;&quot;}'/></operation>
</operations></pipeline>");
            var context = new SerializationContext(SerializationContext.Version3_5, new RecordingErrorHandler());

            new OutputMigration_35_36().Run(document, context, out _);

            Assert.Equal("DAPI \"raw\"", (string)Outputs(document, "op1")[0]["Channels"][0]["n"]);
        }

        [Fact]
        public void Version40MeshExportWithEmptySettingsFallsBackToDefaults()
        {
            var document = new XmlDocument();
            document.LoadXml(@"<pipeline version='4.0'><operations>
  <operation id='op1' name='Mesh' type-id='calnera.analysis.store.VolumeMeshExport'><inputs/><settings/></operation>
</operations></pipeline>");
            var context = new SerializationContext(SerializationContext.Version4_0, new RecordingErrorHandler());

            new Migration_40_42().Run(document, context, out Version newVersion);

            Assert.Equal(SerializationContext.Version4_2, newVersion);
            Assert.Single(context.Errors["Mesh"]);
        }

        private static string Inputs(XmlDocument document, string id) =>
            document.SelectSingleNode($"pipeline/operations/operation[@id='{id}']/inputs").InnerText;

        private static JArray Outputs(XmlDocument document, string id) =>
            JArray.Parse(document.SelectSingleNode($"pipeline/operations/operation[@id='{id}']/outputs").InnerText);

        private sealed class RecordingErrorHandler : IErrorHandler
        {
            public void HandleWarning(string warning) { }
            public ErrorSolution HandleError(ErrorDescription error) => null;
        }
    }
}
