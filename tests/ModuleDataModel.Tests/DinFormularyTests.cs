using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Xunit;

namespace ModuleDataModel.Tests
{
    public class DinFormularyTests
    {
        [Fact]
        public void DinShorteningCoversTheThreeAngleRanges()
        {
            // Up to 90 degrees: (pi - a)(r + t/2 K) - 2(r + t), K = 0.65 for r/t = 1.
            Assert.Equal(-3.837, Formulary.GetShorteningByDinFormulary(90, 2, 2), 3);
            // 90 to 165 degrees: the leg setback uses tan of half the bend.
            Assert.Equal(-1.8437, Formulary.GetShorteningByDinFormulary(120, 2, 2), 3);
            // From 165 degrees up the shortening is 0.
            Assert.Equal(0, Formulary.GetShorteningByDinFormulary(170, 2, 2));
            // A radius above five times the thickness keeps K = 1.
            Assert.Equal(-7.5796, Formulary.GetShorteningByDinFormulary(90, 12, 2), 3);
        }
    }
}
