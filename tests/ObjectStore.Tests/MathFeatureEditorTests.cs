using System.Linq;
using calnera.objectstoreui;
using calnera.objectstoreui.featureeditors;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Custom Features → math feature editor: the formula typed is checked and its variables listed.</summary>
    [Collection("Documents")]
    public class MathFeatureEditorTests
    {
        public MathFeatureEditorTests()
        {
            FeatureTests.Registry(); // the editor checks the feature name against the registry's features
        }

        [Fact]
        public void FormulaListsItsVariablesAndAsksForTheirFeatures()
        {
            var model = new MathFeatureEditorDialogModel();

            model.Formula = "Sqrt(X * X + Y * Y)";

            Assert.False(model.HasFormulaError);
            Assert.Equal(new[] { "X", "Y" }, model.Parameters.Select(p => p.Parameter).OrderBy(p => p).ToArray());
            Assert.True(model.HasParametersError); // no feature bound to X and Y yet
        }

        [Fact]
        public void TruncateTakesOneNumberAndInGivesACondition()
        {
            var model = new MathFeatureEditorDialogModel();

            model.Formula = "Truncate(A / 2)";
            Assert.False(model.HasFormulaError);

            model.Formula = "if(in(A, 1, 2), 1, 0)";
            Assert.False(model.HasFormulaError);
        }

        [Fact]
        public void UnknownFunctionIsNamedAndUnparsableTextIsInvalid()
        {
            var model = new MathFeatureEditorDialogModel();

            model.Formula = "Frobnicate(A) + 1";
            Assert.True(model.HasFormulaError);
            Assert.StartsWith(ResourceStrings.MathFeatureEditor_FormulaMissingFunctions, model.FormulaError);
            Assert.Contains("Frobnicate", model.FormulaError);

            model.Formula = "A + * )";
            Assert.Equal(ResourceStrings.MathFeatureEditor_InvalidFormula, model.FormulaError);

            model.Formula = "A + 1";
            Assert.False(model.HasFormulaError);
        }
    }
}
