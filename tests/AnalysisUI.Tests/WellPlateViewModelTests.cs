using calnera.analysisui.multiRunPanel;
using calnera.analysisui.Resources;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The status line the multi-run panel shows for a whole well plate.
    /// </summary>
    public class WellPlateViewModelTests
    {
        [Fact]
        public void AFailedPlateWithErrorsShowsTheFailedText()
        {
            var plate = new WellPlateViewModel { NumberOfErrors = 1 };

            plate.State = MultiRunItemState.Failed;

            Assert.Equal(string.Format(ResourceStrings.MultiRunPanel_Base_FailedLabel, plate.RunTimeAsString()), plate.StatusText);
        }
    }
}
