/*
 * Checks the query side of the sheet-metal data model against a shared database fixture. Sheets,
 * thickness lists, materials, machines and tools are looked up by name, thickness, tolerance,
 * attribute and unit system. Each test seeds its own entities through AddMaterial with its own
 * prefix (Q5A, Q5B, ...) so that tests sharing one database do not see each other's rows. Results
 * are compared as name lists sorted by Names. A test that changes the default material, the
 * default machine or the allowed unit system puts them back in a finally block and saves, because
 * later tests in the "Database" collection reuse the same repository.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Xunit;

namespace ModuleDataModel.Tests
{
    /// <summary>
    /// Being in the "Database" collection makes xUnit run these tests one after another with the
    /// same DatabaseFixture instance, so rows added here stay in the database for other test
    /// classes as well.
    /// </summary>
    [Collection("Database")]
    public class QueryTests
    {
        /// <summary>
        /// Supplies the repository and the query interface; xUnit injects the collection's single
        /// instance through the constructor.
        /// </summary>
        private readonly DatabaseFixture fixture;

        public QueryTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Adds a material with sheets of the given thicknesses, named prefix + "Sheet" + thickness, and saves.
        /// </summary>
        private IMaterial AddMaterial(string prefix, params double[] thicknesses)
        {
            var repository = fixture.Repository;
            var material = repository.CreateMaterial(prefix + "Mat");
            repository.Add(material);
            foreach (var thickness in thicknesses)
            {
                // InvariantCulture keeps the decimal point, so 1.5 gives "Q5ASheet1.5" on any
                // machine culture; the assertions rely on those exact names.
                var sheet = repository.CreateSheet(prefix + "Sheet" + thickness.ToString(CultureInfo.InvariantCulture), thickness);
                sheet.Material = material;
                repository.Add(sheet);
            }

            // A single save writes the material and all its sheets together; later tests read the
            // sheets back through material.Sheets.
            repository.SaveChanges();
            return material;
        }

        private static string[] Names(IEnumerable<ISheet> sheets)
        {
            // Ordinal sorting makes the comparison independent of the order the query returns,
            // e.g. "Q5ASheet1.5" < "Q5ASheet2.5" < "Q5ASheet4".
            return sheets.Select(sheet => sheet.Name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void GetSheetsFiltersAndKeepsTheClosestThinnerSheet()
        {
            var query = fixture.SheetMetalInterface;
            AddMaterial("Q5A", 1.5, 2.5, 4);

            // 1.5 and 2.5 are equally close: the thinner one is kept.
            Assert.Equal(new[] { "Q5ASheet1.5" }, Names(query.GetSheets("Q5AMat", 2.0, 1, null, null, null, UnitSystemFlags.None)));
            // All three are within 2 of 2.2; the closest is thicker and still kept.
            Assert.Equal(new[] { "Q5ASheet2.5" }, Names(query.GetSheets("Q5AMat", 2.2, 2, null, null, null, UnitSystemFlags.None)));
            // With thickness 4 and no tolerance, the 4 sheet alone is returned.
            Assert.Equal(new[] { "Q5ASheet4" }, Names(query.GetSheets("Q5AMat", 4, null, null, null, null, UnitSystemFlags.None)));
            // With no thickness given, every sheet of the material comes back.
            Assert.Equal(new[] { "Q5ASheet1.5", "Q5ASheet2.5", "Q5ASheet4" }, Names(query.GetSheets("Q5AMat", null, null, null, null, null, UnitSystemFlags.None)));
            // Nothing lies within 0.5 of 3.25: both 2.5 and 4 are 0.75 away, so the result is
            // empty.
            Assert.Empty(query.GetSheets("Q5AMat", 3.25, 0.5, null, null, null, UnitSystemFlags.None));
        }

        [Fact]
        public void GetSheetsFiltersByAttributesAndUnitSystem()
        {
            var repository = fixture.Repository;
            var query = fixture.SheetMetalInterface;
            var material = AddMaterial("Q5B", 1, 2, 3, 4);
            // Sorting by thickness makes sheets[0..3] the sheets of 1, 2, 3 and 4, so each can be
            // given one distinct attribute below.
            var sheets = material.Sheets.OrderBy(sheet => sheet.Thickness).ToList();
            // TrySetValue reports whether the attribute definition accepted the value for that
            // sheet; asserting it guards the set-up itself.
            Assert.True(repository.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating).TrySetValue(Coating.ZF, sheets[0]));
            Assert.True(repository.GetAttributeDefinition(MelradexAttributeDefinitionType.FoilType).TrySetValue(FoilType.BothSided, sheets[1]));
            Assert.True(repository.GetAttributeDefinition(MelradexAttributeDefinitionType.IsGraphicalSurfaceScratchfree).TrySetValue(true, sheets[2]));
            // A sheet made while the repository allows no particular unit system fits every one.
            sheets[2].AllowedUnitSystem = UnitSystemFlags.Metric;
            sheets[3].AllowedUnitSystem = UnitSystemFlags.Inch;
            repository.SaveChanges();

            // Coating ZF is set on sheet 1 only, so only that sheet matches.
            Assert.Equal(new[] { "Q5BSheet1" }, Names(query.GetSheets("Q5BMat", null, null, Coating.ZF, null, null, UnitSystemFlags.None)));
            // Coating.None matches the three sheets that were never given a coating, so an unset
            // coating counts as None.
            Assert.Equal(new[] { "Q5BSheet2", "Q5BSheet3", "Q5BSheet4" }, Names(query.GetSheets("Q5BMat", null, null, Coating.None, null, null, UnitSystemFlags.None)));
            Assert.Equal(new[] { "Q5BSheet2" }, Names(query.GetSheets("Q5BMat", null, null, null, FoilType.BothSided, null, UnitSystemFlags.None)));
            Assert.Equal(new[] { "Q5BSheet3" }, Names(query.GetSheets("Q5BMat", null, null, null, null, true, UnitSystemFlags.None)));
            // Inch drops only sheet 3, which is metric-only; sheets 1 and 2, which have no
            // particular unit system, pass, as does sheet 4, which is set to Inch.
            Assert.Equal(new[] { "Q5BSheet1", "Q5BSheet2", "Q5BSheet4" }, Names(query.GetSheets("Q5BMat", null, null, null, null, null, UnitSystemFlags.Inch)));
            Assert.Equal(new[] { "Q5BSheet1", "Q5BSheet2", "Q5BSheet3" }, Names(query.GetSheets("Q5BMat", null, null, null, null, null, UnitSystemFlags.Metric)));
            // Thickness 1 with tolerance 0.1 leaves only sheet 1, and its coating is ZF, not ZE,
            // so nothing remains.
            Assert.Empty(query.GetSheets("Q5BMat", 1, 0.1, Coating.ZE, null, null, UnitSystemFlags.None));
        }

        [Fact]
        public void ByNameLookupsAndDefaultsFindTheirEntitiesAfterAReopen()
        {
            var repository = fixture.Repository;
            var material = AddMaterial("Q5C", 1, 2);
            // Sheet 2 is made inch-only so that the unit-system check at the end can tell it apart
            // from sheet 1.
            material.Sheets.Single(sheet => sheet.Thickness == 2).AllowedUnitSystem = UnitSystemFlags.Inch;
            var machine = repository.CreateMachine("Q5CMachine");
            repository.Add(machine);
            var dieGroup = repository.CreateToolDieGroup("Q5CDieGroup");
            var die = repository.CreateToolDie("Q5CDie");
            var looseDie = repository.CreateToolDie("Q5CLooseDie");
            dieGroup.ToolDies.Add(looseDie);
            // The loose die is first added and then replaced at index 0 by the real die, so the
            // group holds only Q5CDie and Q5CLooseDie stays ungrouped, which the group lookups
            // below rely on.
            dieGroup.ToolDies[0] = die;
            repository.Add(dieGroup);
            repository.Add(die);
            var pistonGroup = repository.CreateToolPistonGroup("Q5CPistonGroup");
            var piston = repository.CreateToolPiston("Q5CPiston");
            pistonGroup.ToolPistons.Add(piston);
            repository.Add(pistonGroup);
            repository.Add(piston);
            // The loose tools are added to the repository without any group.
            repository.Add(looseDie);
            repository.Add(repository.CreateToolPiston("Q5CLoosePiston"));
            // The current unit system and defaults are captured before they change so the finally
            // block can restore them for other tests.
            var formerUnitSystem = repository.AllowedUnitSystem;
            var formerMaterial = fixture.SheetMetalInterface.GetDefaultMaterial();
            var formerMachine = fixture.SheetMetalInterface.GetDefaultMachine();
            material.IsDefaultMaterial = true;
            machine.IsDefaultMachine = true;
            repository.SaveChanges();
            // Saving and then recreating the in-memory model makes the lookups below read what was
            // stored, not the objects built above.
            repository.RecreateInMemory();

            var query = fixture.SheetMetalInterface;
            try
            {
                Assert.Equal("Q5CMat", query.GetDefaultMaterial().Name);
                Assert.Equal("Q5CMachine", query.GetDefaultMachine().Name);
                // With UnitSystemFlags.None passed, the inch-only sheet 2 is kept as well, so both
                // sheets count.
                Assert.Equal(2, query.GetSheets("Q5CMat", null, null, null, null, null, UnitSystemFlags.None).Count);
                Assert.Single(query.GetSheets("Q5CSheet2"));
                Assert.Single(query.GetMaterials("Q5CMat"));
                // Name lookups are case-sensitive: the lower-case name finds nothing.
                Assert.Empty(query.GetMaterials("q5cmat"));
                // An empty name is expected to match the new material among the others.
                Assert.Contains(query.GetMaterials(string.Empty), item => item.Name == "Q5CMat");
                Assert.Single(query.GetMachines("Q5CMachine"));
                var tools = repository.GetTools().Select(tool => tool.Name).ToList();
                Assert.Contains("Q5CPiston", tools);
                Assert.Contains("Q5CDie", tools);
                Assert.Equal("Q5CDieGroup", query.GetToolDies("Q5CDie").Single().ToolDieGroup.Name);
                Assert.Equal("Q5CPistonGroup", query.GetToolPistons("Q5CPiston").Single().ToolPistonGroup.Name);
                Assert.Single(query.GetToolDieGroups("Q5CDieGroup"));
                Assert.Single(query.GetToolPistonGroups("Q5CPistonGroup"));
                // Passing false finds the group through the name of a die it holds; the same call
                // with true finds none.
                Assert.Equal("Q5CDieGroup", query.GetToolDieGroups("Q5CDie", false).Single().Name);
                Assert.Equal("Q5CPistonGroup", query.GetToolPistonGroups("Q5CPiston", false).Single().Name);
                Assert.Empty(query.GetToolDieGroups("Q5CDie", true));
                // A tool without a group has no group to find.
                Assert.Empty(query.GetToolDieGroups("Q5CLooseDie", false));
                Assert.Empty(query.GetToolPistonGroups("Q5CLoosePiston", false));

                // GetSheets() keeps only the sheets of the unit system the repository allows.
                repository.AllowedUnitSystem = UnitSystemFlags.Metric;
                Assert.Contains(query.GetSheets(), sheet => sheet.Name == "Q5CSheet1");
                Assert.DoesNotContain(query.GetSheets(), sheet => sheet.Name == "Q5CSheet2");
            }
            finally
            {
                repository.AllowedUnitSystem = formerUnitSystem;
                if (formerMaterial != null)
                {
                    // The former default is looked up again by name because RecreateInMemory
                    // replaced the objects captured before it.
                    query.GetMaterials(formerMaterial.Name).Single().IsDefaultMaterial = true;
                }
                else
                {
                    // Without a former default, the test's own default is cleared so that no
                    // default remains.
                    query.GetDefaultMaterial().IsDefaultMaterial = false;
                }

                if (formerMachine != null)
                {
                    query.GetMachines(formerMachine.Name).Single().IsDefaultMachine = true;
                }
                else
                {
                    query.GetDefaultMachine().IsDefaultMachine = false;
                }

                repository.SaveChanges();
            }
        }

        [Fact]
        public void GetThicknessListSortsAndMergesCloseThicknesses()
        {
            // Thicknesses are added out of order to show that the list comes back sorted.
            AddMaterial("Q5D", 2, 1.25, 1, 1.2, 1.05);
            var query = fixture.SheetMetalInterface;

            // Tolerance 0.1 merges close values: 1.05 folds into 1 and 1.25 into 1.2 (0.05 apart),
            // while 1.2 stays separate from 1 (0.2 apart), leaving 1, 1.2 and 2.
            Assert.Equal(new[] { 1, 1.2, 2 }, query.GetThicknessList("Q5DMat", 0.1, null, null, null, UnitSystemFlags.None));
            // Without a tolerance, every distinct thickness stays.
            Assert.Equal(new[] { 1, 1.05, 1.2, 1.25, 2 }, query.GetThicknessList("Q5DMat", null, null, null, null, UnitSystemFlags.None));
            // No sheet of the material has coating ZE, so the list is empty.
            Assert.Empty(query.GetThicknessList("Q5DMat", 0.1, Coating.ZE, null, null, UnitSystemFlags.None));
        }

        [Fact]
        public void SheetsAreFoundByCadAndImportedMaterialNamesAfterAReopen()
        {
            var repository = fixture.Repository;
            var first = AddMaterial("Q5E", 1, 2);
            var second = AddMaterial("Q5F", 1.5);
            first.CadMaterialNames = new[] { "Q5ECad", "Q5Shared" };
            // Assigning a filtered LINQ sequence back shows the property accepts a lazy sequence;
            // both names are still read back after the reopen.
            first.CadMaterialNames = first.CadMaterialNames.Where(name => name.StartsWith("Q5"));
            // Q5Shared is given to both materials so that a search by it spans them.
            second.CadMaterialNames = new[] { "Q5Shared" };
            first.Sheets.Single(sheet => sheet.Thickness == 2).ImportedOldMelradexMaterialName = "Q5EOld";
            foreach (var sheet in AddMaterial("Q5H", 1.25, 2).Sheets)
            {
                sheet.ImportedOldMelradexMaterialName = "Q5HOld";
            }

            repository.SaveChanges();
            // Reloading from the database makes the lookups below depend on the stored names.
            repository.RecreateInMemory();

            var query = fixture.SheetMetalInterface;
            Assert.Equal(new[] { "Q5ECad", "Q5Shared" }, query.GetMaterials("Q5EMat").Single().CadMaterialNames.OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal(new[] { "Q5ESheet1", "Q5ESheet2" }, Names(query.GetSheetsByCadMaterialName("Q5ECad", null, null, UnitSystemFlags.None)));
            // Thickness 1.2 with tolerance 1 keeps Q5ESheet1 (0.2 away, nearer than Q5ESheet2 at
            // 0.8) and Q5FSheet1.5 (0.3 away), so one closest sheet of each material is returned.
            Assert.Equal(new[] { "Q5ESheet1", "Q5FSheet1.5" }, Names(query.GetSheetsByCadMaterialName("Q5Shared", 1.2, 1, UnitSystemFlags.None)));
            Assert.Equal(new[] { "Q5ESheet2" }, Names(query.GetSheetsByImportedOldMelradexMaterialName("Q5EOld", null, null, UnitSystemFlags.None)));
            // Only the 2 sheet carries Q5EOld, and it is 1 away from 1, beyond the tolerance of
            // 0.5.
            Assert.Empty(query.GetSheetsByImportedOldMelradexMaterialName("Q5EOld", 1, 0.5, UnitSystemFlags.None));
            // The closest of the sheets with that name, though Q5FSheet1.5 of another name is closer.
            Assert.Equal(new[] { "Q5HSheet1.25" }, Names(query.GetSheetsByImportedOldMelradexMaterialName("Q5HOld", 1.4, 0.5, UnitSystemFlags.None)));
            // Q5HSheet2 matches 2.0 exactly and is chosen over Q5HSheet1.25.
            Assert.Equal(new[] { "Q5HSheet2" }, Names(query.GetSheetsByImportedOldMelradexMaterialName("Q5HOld", 2.0, 0.5, UnitSystemFlags.None)));
        }

        [Fact]
        public void EntitiesSortByTheirNamesInNaturalOrder()
        {
            // Thicknesses 10, 2 and 1.5 are chosen so that plain ordinal name order would put
            // Sheet10 before Sheet2.
            var sheets = AddMaterial("Q5G", 10, 2, 1.5).Sheets.ToList();
            // List.Sort uses the sheets' own IComparable, which orders digit runs in names by
            // value.
            sheets.Sort();
            Assert.Equal(new[] { "Q5GSheet1.5", "Q5GSheet2", "Q5GSheet10" }, sheets.Select(sheet => sheet.Name));
            Assert.True(((IComparable)sheets[1]).CompareTo(sheets[2]) < 0);
            Assert.True(((IComparable)sheets[2]).CompareTo(sheets[1]) > 0);

            var repository = fixture.Repository;
            // Materials are only created, not added, so sorting needs no repository state; 10a2
            // comes before 10a10 because 2 < 10, and the bare Q5Mat comes first.
            var materials = new[] { "Q5Mat10b", "Q5Mat10", "Q5Mat9", "Q5Mat", "Q5Mat10a2", "Q5Mat10a10" }.Select(repository.CreateMaterial).ToList();
            materials.Sort();
            Assert.Equal(new[] { "Q5Mat", "Q5Mat9", "Q5Mat10", "Q5Mat10a2", "Q5Mat10a10", "Q5Mat10b" }, materials.Select(material => material.Name));
        }
    }
}
