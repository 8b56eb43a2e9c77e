/*
 * Holds one set of per-object neuron structure statistics as an immutable record whose init-only
 * properties are each tagged with a display label, a fixed index and, for unitless values, a data
 * type. Length-type members use LengthFeatureMember, which takes only a label and an index.
 * Unitless members use UnitlessFeatureMember, which also names Integer or Float and passes false
 * as its last argument. The indices run from 000 to 052 with no gaps or repeats. Source order
 * groups each measure's Min, Max, Mean and Sum together, while all standard deviations come last
 * under indices 041 to 052.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record NeuronStructureFeature : IFeature
    {
        /// <summary>
        /// The neurite total is a whole count, so it is declared as int and tagged
        /// ValueDataType.Integer, index 000.
        /// </summary>
        [UnitlessFeatureMember("Neurite Count", 000, ValueDataType.Integer, false)]
        public int Count { get; init; }

        /// <summary>
        /// This measure has Min, Max, Mean and Sum. Path Length (005 to 007) has no Sum member.
        /// </summary>
        [LengthFeatureMember("Length (Min)", 001)]
        public double LengthMin { get; init; }
        [LengthFeatureMember("Length (Max)", 002)]
        public double LengthMax { get; init; }
        [LengthFeatureMember("Length (Mean)", 003)]
        public double LengthAvg { get; init; }
        [LengthFeatureMember("Length (Sum)", 004)]
        public double LengthTotal { get; init; }

        /// <summary>
        /// Path length has no Sum slot, so its Mean at 007 is followed directly by tortuosity at
        /// 008.
        /// </summary>
        [LengthFeatureMember("Path Length (Min)", 005)]
        public double PathLengthMin { get; init; }
        [LengthFeatureMember("Path Length (Max)", 006)]
        public double PathLengthMax { get; init; }
        [LengthFeatureMember("Path Length (Mean)", 007)]
        public double PathLengthAvg { get; init; }

        /// <summary>
        /// Tortuosity is a ratio with no unit, so it uses UnitlessFeatureMember with Float rather
        /// than LengthFeatureMember.
        /// </summary>
        [UnitlessFeatureMember("Path Tortuosity (Min)", 008, ValueDataType.Float, false)]
        public double TortuosityMin { get; init; }
        [UnitlessFeatureMember("Path Tortuosity (Max)", 009, ValueDataType.Float, false)]
        public double TortuosityMax { get; init; }
        [UnitlessFeatureMember("Path Tortuosity (Mean)", 010, ValueDataType.Float, false)]
        public double TortuosityAvg { get; init; }

        /// <summary>
        /// For count-style measures, Min, Max and Sum are int and tagged Integer, because each is
        /// one of the counts or a total of counts.
        /// </summary>
        [UnitlessFeatureMember("# Branch Points (Min)", 011, ValueDataType.Integer, false)]
        public int BranchPointsMin { get; init; }
        [UnitlessFeatureMember("# Branch Points (Max)", 012, ValueDataType.Integer, false)]
        public int BranchPointsMax { get; init; }
        /// <summary>
        /// The Mean of an integer count is double and tagged Float because it can be fractional.
        /// For example, counts of 2 and 3 give a mean of 2.5, which an Integer field could not
        /// hold.
        /// </summary>
        [UnitlessFeatureMember("# Branch Points (Mean)", 013, ValueDataType.Float, false)]
        public double BranchPointsAvg { get; init; }
        /// <summary>
        /// The Sum is int, so it uses the same type as the Min and Max counts above it.
        /// </summary>
        [UnitlessFeatureMember("# Branch Points (Sum)", 014, ValueDataType.Integer, false)]
        public int BranchPointsTotal { get; init; }

        [UnitlessFeatureMember("# Terminals (Min)", 015, ValueDataType.Integer, false)]
        public int LeavesMin { get; init; }
        [UnitlessFeatureMember("# Terminals (Max)", 016, ValueDataType.Integer, false)]
        public int LeavesMax { get; init; }
        [UnitlessFeatureMember("# Terminals (Mean)", 017, ValueDataType.Float, false)]
        public double LeavesAvg { get; init; }
        [UnitlessFeatureMember("# Terminals (Sum)", 018, ValueDataType.Integer, false)]
        public int LeavesTotal { get; init; }

        [LengthFeatureMember("Branch Length (Min)", 019)]
        public double BranchLengthMin { get; init; }
        [LengthFeatureMember("Branch Length (Max)", 020)]
        public double BranchLengthMax { get; init; }
        [LengthFeatureMember("Branch Length (Mean)", 021)]
        public double BranchLengthAvg { get; init; }

        /// <summary>
        /// Branch Level and Branch Depth (022 to 027) follow the count pattern but have no Sum
        /// member.
        /// </summary>
        [UnitlessFeatureMember("Branch Level (Min)", 022, ValueDataType.Integer, false)]
        public int BranchLevelMin { get; init; }
        [UnitlessFeatureMember("Branch Level (Max)", 023, ValueDataType.Integer, false)]
        public int BranchLevelMax { get; init; }
        [UnitlessFeatureMember("Branch Level (Mean)", 024, ValueDataType.Float, false)]
        public double BranchLevelAvg { get; init; }

        [UnitlessFeatureMember("Branch Depth (Min)", 025, ValueDataType.Integer, false)]
        public int BranchDepthMin { get; init; }
        [UnitlessFeatureMember("Branch Depth (Max)", 026, ValueDataType.Integer, false)]
        public int BranchDepthMax { get; init; }
        [UnitlessFeatureMember("Branch Depth (Mean)", 027, ValueDataType.Float, false)]
        public double BranchDepthAvg { get; init; }

        [UnitlessFeatureMember("# Sections (Min)", 028, ValueDataType.Integer, false)]
        public int SectionCountMin { get; init; }
        [UnitlessFeatureMember("# Sections (Max)", 029, ValueDataType.Integer, false)]
        public int SectionCountMax { get; init; }
        [UnitlessFeatureMember("# Sections (Mean)", 030, ValueDataType.Float, false)]
        public double SectionCountAvg { get; init; }
        [UnitlessFeatureMember("# Sections (Sum)", 031, ValueDataType.Integer, false)]
        public int SectionCountTotal { get; init; }

        [LengthFeatureMember("Section Length (Min)", 032)]
        public double SectionLengthMin { get; init; }
        [LengthFeatureMember("Section Length (Max)", 033)]
        public double SectionLengthMax { get; init; }
        [LengthFeatureMember("Section Length (Mean)", 034)]
        public double SectionLengthAvg { get; init; }

        /// <summary>
        /// Diameter uses LengthFeatureMember like the other length measures, so it takes the same
        /// label-and-index form.
        /// </summary>
        [LengthFeatureMember("Section Diameter (Min)", 035)]
        public double SectionDiameterMin { get; init; }
        [LengthFeatureMember("Section Diameter (Max)", 036)]
        public double SectionDiameterMax { get; init; }
        [LengthFeatureMember("Section Diameter (Mean)", 037)]
        public double SectionDiameterAvg { get; init; }

        [LengthFeatureMember("Terminal Section Length (Min)", 038)]
        public double TerminalSectionLengthMin { get; init; }
        [LengthFeatureMember("Terminal Section Length (Max)", 039)]
        public double TerminalSectionLengthMax { get; init; }
        [LengthFeatureMember("Terminal Section Length (Mean)", 040)]
        public double TerminalSectionLengthAvg { get; init; }

        /// <summary>
        /// The standard deviations start here at 041, continuing after the last grouped index, 040,
        /// instead of sitting beside their Min, Max and Mean. Every SD is a double, and the
        /// unitless ones are tagged Float even where the underlying measure is an integer count.
        /// </summary>
        [LengthFeatureMember("Length (SD)", 041)]
        public double LengthSD { get; init; }
        [LengthFeatureMember("Path Length (SD)", 042)]
        public double PathLengthSD { get; init; }
        /// <summary>
        /// Unitless SDs pass Float explicitly, while length SDs inherit whatever
        /// LengthFeatureMember implies.
        /// </summary>
        [UnitlessFeatureMember("Path Tortuosity (SD)", 043, ValueDataType.Float, false)]
        public double TortuositySD { get; init; }
        [UnitlessFeatureMember("# Branch Points (SD)", 044, ValueDataType.Float, false)]
        public double BranchPointsSD { get; init; }
        [UnitlessFeatureMember("# Terminals (SD)", 045, ValueDataType.Float, false)]
        public double LeavesSD { get; init; }
        [LengthFeatureMember("Branch Length (SD)", 046)]
        public double BranchLengthSD { get; init; }
        [UnitlessFeatureMember("Branch Level (SD)", 047, ValueDataType.Float, false)]
        public double BranchLevelSD { get; init; }
        [UnitlessFeatureMember("Branch Depth (SD)", 048, ValueDataType.Float, false)]
        public double BranchDepthSD { get; init; }
        [UnitlessFeatureMember("# Sections (SD)", 049, ValueDataType.Float, false)]
        public double SectionCountSD { get; init; }
        [LengthFeatureMember("Section Length (SD)", 050)]
        public double SectionLengthSD { get; init; }
        [LengthFeatureMember("Section Diameter (SD)", 051)]
        public double SectionDiameterSD { get; init; }
        /// <summary>
        /// This is the highest index, 052. A new member must use an index that is not already taken
        /// here.
        /// </summary>
        [LengthFeatureMember("Terminal Section Length (SD)", 052)]
        public double TerminalSectionLengthSD { get; init; }
    }
}
