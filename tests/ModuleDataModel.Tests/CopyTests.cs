/*
 * Tests that Copy() on materials, sheets, tools, tool groups, machines, formulas and bending
 * tables takes over the values and the parent references, but not the Id, the child collections or
 * the assignment. Both tests use the one repository shared by the "Database" collection. They
 * never save. Each test ends by recreating the in-memory context in a finally block, so the
 * entities created here and those attached by the copies do not reach later tests.
 */
using System.ComponentModel;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Xunit;

namespace ModuleDataModel.Tests
{
    /// <summary>
    /// Copy() of the entities, on entities that are not added to the repository; the context is
    /// reopened afterwards, since a machine's copy adds its new tool list.
    /// </summary>
    [Collection("Database")]
    public class CopyTests
    {
        /// <summary>
        /// One fixture instance for the whole collection, so every test here works on the same
        /// repository and database.
        /// </summary>
        private readonly DatabaseFixture fixture;

        public CopyTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void CopiesOfMaterialSheetMachineToolsAndGroupsTakeTheirValuesButNoIdOrChildren()
        {
            // The entities below are created but not added to the repository; only the machine
            // copy brings something into the context.
            var repository = fixture.Repository;
            try
            {
                var material = repository.CreateMaterial("C1Material");
                material.Density = 7.85;
                material.CadMaterialNames = new[] { "C1Cad" };
                // The Id is set by hand so that a copy with Id 0 shows the Id is not carried over.
                material.Id = 41;
                var sheet = repository.CreateSheet("C1Sheet", 2);
                sheet.Material = material;
                sheet.ImportedOldMelradexMaterialName = "C1Old";
                sheet.AllowedUnitSystem = UnitSystemFlags.Inch;

                var materialCopy = material.Copy();
                // The tuple compares name, density and Id at once. The copy keeps 7.85 and gets Id
                // 0, not 41.
                Assert.Equal(("C1Material", 7.85, 0), (materialCopy.Name, materialCopy.Density.Value, materialCopy.Id));
                Assert.Equal(new[] { "C1Cad" }, materialCopy.CadMaterialNames);
                // The original material already holds the sheet, yet the copy starts with no
                // sheets.
                Assert.Empty(materialCopy.Sheets);

                var sheetCopy = sheet.Copy();
                Assert.Equal(("C1Sheet", 2.0, "C1Old", UnitSystemFlags.Inch), (sheetCopy.Name, sheetCopy.Thickness, sheetCopy.ImportedOldMelradexMaterialName, sheetCopy.AllowedUnitSystem));
                // The copy refers to the same material instance rather than a copied one.
                Assert.Same(material, sheetCopy.Material);
                // Assigning that material attaches the copy to its Sheets, so the material now
                // holds two sheets: the original and the copy.
                Assert.Equal(2, material.Sheets.Count);

                var dieGroup = repository.CreateToolDieGroup("C1DieGroup");
                var pistonGroup = repository.CreateToolPistonGroup("C1PistonGroup");
                var die = repository.CreateToolDie("C1Die");
                die.ToolDieGroup = dieGroup;
                die.ToolType = BendToolType.Type3;
                var piston = repository.CreateToolPiston("C1Piston");
                piston.ToolPistonGroup = pistonGroup;
                piston.ToolType = BendToolType.Type4;
                var machine = repository.CreateMachine("C1Machine");
                machine.ToolList.ToolDies.Add(die);

                var dieCopy = die.Copy();
                Assert.Equal(("C1Die", BendToolType.Type3), (dieCopy.Name, dieCopy.ToolType));
                Assert.Same(dieGroup, dieCopy.ToolDieGroup);
                // As with the material, the copy is attached to the shared die group, which now
                // holds the die and its copy.
                Assert.Equal(2, dieGroup.ToolDies.Count);
                Assert.Empty(dieCopy.ToolLists);
                var pistonCopy = piston.Copy();
                Assert.Equal(("C1Piston", BendToolType.Type4), (pistonCopy.Name, pistonCopy.ToolType));
                Assert.Same(pistonGroup, pistonCopy.ToolPistonGroup);
                // The piston copy likewise joins the original piston group, giving two pistons.
                Assert.Equal(2, pistonGroup.ToolPistons.Count);

                var dieGroupCopy = dieGroup.Copy();
                Assert.Equal("C1DieGroup", dieGroupCopy.Name);
                // A copied group has no tools, although the original group now holds two.
                Assert.Empty(dieGroupCopy.ToolDies);
                var pistonGroupCopy = pistonGroup.Copy();
                Assert.Equal("C1PistonGroup", pistonGroupCopy.Name);
                Assert.Empty(pistonGroupCopy.ToolPistons);

                var machineCopy = machine.Copy();
                Assert.Equal("C1Machine", machineCopy.Name);
                // The copy is not given the original tool list. It gets a new one whose name is
                // built from the machine name.
                Assert.Equal("Werkzeugliste von Kopie von C1Machine", machineCopy.ToolList.Name);
                Assert.NotSame(machine.ToolList, machineCopy.ToolList);
                // The new list starts empty, although the original list holds the die.
                Assert.Empty(machineCopy.ToolList.ToolDies);
                // The machine copy adds its new list to the repository, which is why the finally
                // block has to recreate the context.
                Assert.Contains(machineCopy.ToolList, repository.GetToolLists());
            }
            finally
            {
                // Runs even if an assertion fails, so a failed test leaves no entities behind for
                // later tests.
                repository.RecreateInMemory();
            }
        }

        [Fact]
        public void CopiesOfFormulasAndBendingTablesCopyTheTextsAndRowsButNoAssignmentOrSheet()
        {
            var repository = fixture.Repository;
            try
            {
                var material = repository.CreateMaterial("C2Material");
                var sheet = repository.CreateSheet("C2Sheet", 1);
                sheet.Material = material;
                var machine = repository.CreateMachine("C2Machine");
                // A formula created this way is assigned to the material, which makes the cleared
                // assignment of the copy visible below.
                var formula = repository.CreateMaterialFormulary(material);
                formula.KFactor = "0.4";
                formula.ProductionRadius = "thickness";
                formula.Shortening = "2 * thickness";
                formula.ZShortening = "offset";

                var formulaCopy = formula.Copy();
                // All four formula texts are copied unchanged, in the order KFactor,
                // ProductionRadius, Shortening, ZShortening.
                Assert.Equal(new[] { "0.4", "thickness", "2 * thickness", "offset" }, new[] { formulaCopy.KFactor, formulaCopy.ProductionRadius, formulaCopy.Shortening, formulaCopy.ZShortening });
                Assert.Null(formulaCopy.Material);
                // A copied formula is detached from its material and left unassigned, so it has to
                // be assigned again before use.
                Assert.Equal(FormularyAssignment.NotAssigned, formulaCopy.Assignment);

                var bending = repository.CreateMachineBending(machine, sheet);
                repository.CreateMachineBendingShortening(bending, 90, 1, 2.5);
                repository.CreateMachineBendingZShortening(bending, 3, 1.5);
                repository.CreateMachineBendingProductionRadius(bending, 90, 1.2);
                var bendingCopy = bending.Copy();
                Assert.Null(bendingCopy.Sheet);
                // With no sheet, the copy reports a non-empty validation error for "Sheet" through
                // IDataErrorInfo.
                Assert.NotEmpty(((IDataErrorInfo)bendingCopy)["Sheet"]);
                Assert.Same(machine, bendingCopy.Machine);
                var shortening = bendingCopy.MachineBendingShortenings.Single();
                Assert.Equal((90.0, 1.0, 2.5), (shortening.InclusiveAngle, shortening.Radius, shortening.Shortening.Value));
                // The rows are new objects holding the same values, not shared with the original.
                Assert.NotSame(bending.MachineBendingShortenings.Single(), shortening);
                var zShortening = bendingCopy.MachineBendingZShortenings.Single();
                Assert.Equal((3.0, 1.5), (zShortening.Offset, zShortening.ZShortening));
                var productionRadius = bendingCopy.MachineBendingProductionRadii.Single();
                Assert.Equal((90.0, 1.2), (productionRadius.InclusiveAngle, productionRadius.ProductionRadius));
                // The original still has exactly one shortening row, so copying neither moved nor
                // duplicated its rows.
                Assert.Single(bending.MachineBendingShortenings);

                var dieGroup = repository.CreateToolDieGroup("C2DieGroup");
                var pistonGroup = repository.CreateToolPistonGroup("C2PistonGroup");
                var groupBending = repository.CreateToolGroupBending(dieGroup, pistonGroup, sheet);
                repository.CreateToolGroupBendingMeasurements(groupBending, 90, 1.1, 2.2);
                var groupBendingCopy = groupBending.Copy();
                Assert.Null(groupBendingCopy.Sheet);
                Assert.Same(dieGroup, groupBendingCopy.ToolDieGroup);
                Assert.Same(pistonGroup, groupBendingCopy.ToolPistonGroup);
                var measurement = groupBendingCopy.ToolGroupBendingMeasurements.Single();
                Assert.Equal((90.0, 1.1, 2.2), (measurement.InclusiveAngle, measurement.ProductionRadius, measurement.Shortening));
                // Each copied measurement points back to the copied group bending, not to the
                // original.
                Assert.Same(groupBendingCopy, measurement.ToolGroupBending);
                Assert.Single(groupBending.ToolGroupBendingMeasurements);
            }
            finally
            {
                // Resets the context for later tests, as in the first test.
                repository.RecreateInMemory();
            }
        }
    }
}
