/*
 * Exercises the bending tables of the data model through the repository of the shared "Database"
 * fixture: machine bendings with shortening, z-shortening and production-radius rows, tool group
 * bendings with measurements, and the lookups by which a sheet and the sheet metal interface
 * choose among them by machine, tool, thickness and best production radius. The static helpers
 * build materials, sheets, tool groups and rows. Tests of persistence add and save these objects
 * and read them back after RecreateInMemory, while tests of the lookup rules work on objects that
 * are only created. Expected numbers follow from the rows by linear interpolation, clamping or the
 * DIN formula, as traced beside each assert.
 */
using System;
using System.IO;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class BendingTests
    {
        private readonly DatabaseFixture fixture;

        public BendingTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        private IRepository Repository => fixture.Repository;

        /// <summary>
        /// A material with one added sheet per thickness, named prefix + index.
        /// </summary>
        internal static ISheet[] AddSheets(IRepository repository, string prefix, params double[] thicknesses)
        {
            // The material is added once and shared by every sheet; the sheets are added but
            // nothing is saved, so each caller chooses when to call SaveChanges. With prefix
            // "Q7Job2" and thicknesses 1, 2 and 3, the sheets are Q7Job2Sheet0 to Q7Job2Sheet2,
            // all on Q7Job2Mat.
            var material = repository.CreateMaterial(prefix + "Mat");
            repository.Add(material);
            return thicknesses.Select((thickness, index) =>
            {
                var sheet = repository.CreateSheet(prefix + "Sheet" + index, thickness);
                sheet.Material = material;
                repository.Add(sheet);
                return sheet;
            }).ToArray();
        }

        /// <summary>
        /// A piston group and a die group, each holding one tool, named prefix + Piston/Die(Group).
        /// </summary>
        internal static (IToolPistonGroup piston, IToolDieGroup die) AddGroups(IRepository repository, string prefix)
        {
            // The groups are returned, not the tools, because CreateToolGroupBending takes groups.
            // The tools, named prefix + "Piston" and prefix + "Die", are what name lookups with
            // false match, and the groups are what lookups with true match.
            var pistonGroup = repository.CreateToolPistonGroup(prefix + "PistonGroup");
            var dieGroup = repository.CreateToolDieGroup(prefix + "DieGroup");
            var piston = repository.CreateToolPiston(prefix + "Piston");
            var die = repository.CreateToolDie(prefix + "Die");
            piston.ToolPistonGroup = pistonGroup;
            die.ToolDieGroup = dieGroup;
            repository.Add(pistonGroup);
            repository.Add(dieGroup);
            repository.Add(piston);
            repository.Add(die);
            return (pistonGroup, dieGroup);
        }

        /// <summary>
        /// Measurements as rows of angle, production radius, shortening.
        /// </summary>
        internal static IToolGroupBending AddToolGroupBending(IRepository repository, IToolPistonGroup piston, IToolDieGroup die, ISheet sheet, params double[][] measurements)
        {
            // Each row becomes one added measurement of the new bending; a row at angle 0 serves
            // as the hem measurement in the tests below. Nothing is saved here.
            var bending = repository.CreateToolGroupBending(die, piston, sheet);
            repository.Add(bending);
            foreach (var row in measurements)
            {
                repository.Add(repository.CreateToolGroupBendingMeasurements(bending, row[0], row[1], row[2]));
            }

            return bending;
        }

        private static double Shortening(IMachineBending bending, double angle, double radius, out double usedRadius, out bool usedNeutralAxis)
        {
            // Fails the test when no shortening is found, so callers can assert on the value
            // alone; of the extra outputs, only the radius used and whether the neutral-axis
            // fallback applied are handed back.
            Assert.True(bending.TryGetShortening(angle, radius, null, null, out var shortening, out usedRadius, out _, out _, out _, out _, out usedNeutralAxis));
            return shortening;
        }

        private static double Formulary(double angle, double radius, double thickness)
        {
            // The model's own DIN shortening, used as the expected value wherever a lookup falls
            // back to the formula.
            return Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model.Formulary.GetShorteningByDinFormulary(angle, radius, thickness);
        }

        [Fact]
        public void MachineBendingTablesAreSavedAndAnswerAfterReopen()
        {
            var sheet = AddSheets(Repository, "Q7Job1", 2)[0];
            var machine = Repository.CreateMachine("Q7Job1Machine");
            Repository.Add(machine);
            var bending = Repository.CreateMachineBending(machine, sheet);
            Repository.Add(bending);
            // Two angles at radius 2 and one at radius 4, so the angle list becomes 90, 120 and
            // the radius list 2, 4.
            foreach (var row in new[] { new[] { 90, 2, -4.0 }, new[] { 120, 2, -2.0 }, new[] { 90, 4, -5.0 } })
            {
                Repository.Add(Repository.CreateMachineBendingShortening(bending, row[0], row[1], row[2]));
            }

            // The z rows map offset 2 to 1 and offset 4 to 3.
            Repository.Add(Repository.CreateMachineBendingZShortening(bending, 2, 1));
            Repository.Add(Repository.CreateMachineBendingZShortening(bending, 4, 3));
            Repository.Add(Repository.CreateMachineBendingProductionRadius(bending, 90, 2.5));
            Repository.SaveChanges();

            // The sheet and its bending are fetched again by name after RecreateInMemory, so the
            // asserts read the saved rows, not the objects built above.
            Repository.RecreateInMemory();

            var loaded = Repository.GetSheets("Q7Job1Sheet0").Single().GetMachineBendings("Q7Job1Machine").Single();
            Assert.True(loaded.HasShorteningTable && loaded.HasZShorteningTable && loaded.HasProductionRadiusTable);
            Assert.Equal(new[] { 90.0, 120.0 }, loaded.GetInclusiveAnglesList());
            Assert.Equal(new[] { 2.0, 4.0 }, loaded.GetRadiiList());
            // At radius 2, angle 105 lies halfway between 90 (-4) and 120 (-2), giving -3; the
            // radius-2 rows are used as they stand.
            Assert.Equal(-3, Shortening(loaded, 105, 2, out var usedRadius, out _), 6);
            Assert.Equal(2, usedRadius);
            // Offset 3 lies halfway between the rows at 2 (value 1) and 4 (value 3), giving 2.
            Assert.True(loaded.TryGetZShortening(3, out var z));
            Assert.Equal(2, z, 6);
            Assert.True(loaded.TryGetProductionRadius(90, null, out var productionRadius));
            Assert.Equal(2.5, productionRadius);
        }

        [Fact]
        public void ShorteningPicksRowInterpolatesClampsAndFallsBackToTheNeutralAxis()
        {
            // Thickness 2 sets the limit of five times the thickness, 10, used below. Neither the
            // sheet nor the rows are added or saved, yet the bending still sees the created rows.
            var sheet = Repository.CreateSheet("Q7RulesSheet", 2);
            var bending = Repository.CreateMachineBending(null, sheet);
            // Radius 1 has rows at 60, 90 and 120, created out of order; radius 4 has rows at 90
            // and 120.
            foreach (var row in new[] { new[] { 90, 1, -3.0 }, new[] { 120, 1, -1.5 }, new[] { 60, 1, -6.0 }, new[] { 90, 4, -5.0 }, new[] { 120, 4, -3.0 } })
            {
                Repository.CreateMachineBendingShortening(bending, row[0], row[1], row[2]);
            }

            // The exact row, and between the two nearest angles of the radius.
            Assert.True(bending.TryGetShortening(90, 1, null, null, out var shortening, out var usedRadius, out var lower, out var greater, out _, out _, out var neutral));
            // An exact hit reports 90 as both the lower and the greater angle, without the
            // neutral-axis fallback.
            Assert.Equal((-3.0, 1.0, 90.0, 90.0, false), (shortening, usedRadius, lower, greater, neutral));
            // 100 is a third of the way from 90 (-3) to 120 (-1.5): -3 + 1.5 / 3 = -2.5.
            Assert.Equal(-2.5, Shortening(bending, 100, 1, out _, out _), 6);
            // Below the smallest radius: clamped to it; between radii: the next smaller one.
            Assert.Equal(-3, Shortening(bending, 90, 0.5, out usedRadius, out _), 6);
            Assert.Equal(1, usedRadius);
            // Radius 3 lies between radii 1 and 4, so radius 1 is used, not the nearer 4.
            Assert.Equal(-3, Shortening(bending, 90, 3, out usedRadius, out _), 6);
            Assert.Equal(1, usedRadius);
            // Above the largest radius but not more than five times the thickness: clamped to it.
            Assert.Equal(-5, Shortening(bending, 90, 10, out usedRadius, out neutral), 6);
            // Radius 10 is exactly five times the thickness 2, still within the limit, so radius 4
            // and its row at 90 (-5) are used, without the neutral-axis fallback.
            Assert.Equal((4.0, false), (usedRadius, neutral));
            // Above both: the DIN shortening with K = 1 (r/t = 6), up to its last angle of 165 degrees.
            foreach (var angle in new[] { 90.0, 165.0 })
            {
                // Radius 12 exceeds both the largest radius 4 and the limit 10, so the value
                // equals the formula's for radius 12 and thickness 2, and the neutral-axis flag is
                // set.
                Assert.Equal(Formulary(angle, 12, 2), Shortening(bending, angle, 12, out _, out neutral), 6);
                Assert.True(neutral);
            }
        }

        [Fact]
        public void AngleAndRadiusListsMergeValuesWithinThePrecision()
        {
            var bending = Repository.CreateMachineBending(null, Repository.CreateSheet("Q7ListSheet", 2));
            var toolBending = Repository.CreateToolGroupBending(null, null, Repository.CreateSheet("Q7ListToolSheet", 2));
            // 60.0000005 and 60 differ by 5e-7, and their radii, value / 30, by about 1.7e-8, so
            // each pair ends up as one entry. 120 is created first yet listed last, so both lists
            // come sorted ascending. Machine and tool group bendings get the same rows.
            foreach (var value in new[] { 120, 60.0000005, 60 })
            {
                Repository.CreateMachineBendingShortening(bending, value, value / 30, -4);
                Repository.CreateToolGroupBendingMeasurements(toolBending, value, value / 30, -4);
            }

            // Rounding to 4 places keeps the check independent of which of the two near values the
            // merged entry holds.
            Assert.Equal(new[] { 60.0, 120.0 }, bending.GetInclusiveAnglesList().Select(item => Math.Round(item, 4)));
            Assert.Equal(new[] { 2.0, 4.0 }, bending.GetRadiiList().Select(item => Math.Round(item, 4)));
            Assert.Equal(new[] { 60.0, 120.0 }, toolBending.GetInclusiveAnglesList().Select(item => Math.Round(item, 4)));
            Assert.Equal(new[] { 2.0, 4.0 }, toolBending.GetRadiiList().Select(item => Math.Round(item, 4)));
        }

        [Fact]
        public void SingleShorteningRowDrawsALineToZeroAt180AndEmptyTablesGiveFalse()
        {
            var bending = Repository.CreateMachineBending(null, Repository.CreateSheet("Q7SingleSheet", 2));
            // Console.Error is redirected to capture the message an empty table writes, and it is
            // restored in finally so a failing assert does not leave it redirected for later
            // tests.
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                Assert.False(bending.TryGetShortening(90, 1, null, null, out _, out _, out _, out _, out _, out _, out _));
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.Contains("At least one radius has to exist.", log.ToString());
            // With no rows, every table lookup gives false and every Has flag is false.
            Assert.False(bending.TryGetProductionRadius(90, null, out _));
            Assert.False(bending.TryGetZShortening(1, out _));
            Assert.False(bending.HasShorteningTable || bending.HasZShorteningTable || bending.HasProductionRadiusTable);

            // A single row at 90 with shortening 4 becomes a line to 0 at 180 degrees, so 135,
            // halfway, gives 2.
            Repository.CreateMachineBendingShortening(bending, 90, 1, 4);
            Assert.Equal(4, Shortening(bending, 90, 1, out _, out _), 6);
            Assert.Equal(2, Shortening(bending, 135, 1, out _, out _), 6);

            var at180 = Repository.CreateMachineBending(null, Repository.CreateSheet("Q7SingleSheet180", 2));
            // A single row that is already at 180 leaves no line to draw, so angle 90 gives false.
            Repository.CreateMachineBendingShortening(at180, 180, 1, 4);
            Assert.False(at180.TryGetShortening(90, 1, null, null, out _, out _, out _, out _, out _, out _, out _));
        }

        [Fact]
        public void ProductionRadiusAndZShorteningRows()
        {
            var bending = Repository.CreateMachineBending(null, Repository.CreateSheet("Q7RadiusSheet", 2));
            // The rows are created out of angle order: 60 gives 1, 120 gives 3, 90 gives 2.
            Repository.CreateMachineBendingProductionRadius(bending, 60, 1);
            Repository.CreateMachineBendingProductionRadius(bending, 120, 3);
            Repository.CreateMachineBendingProductionRadius(bending, 90, 2);
            // An exact angle, else the row with the smallest angle above the request, none above: false.
            Assert.True(bending.TryGetProductionRadius(90, null, out var radius));
            Assert.Equal(2, radius);
            // 70 has no exact row; the smallest angle above it is 90, so the result is 2, not an
            // interpolated value.
            Assert.True(bending.TryGetProductionRadius(70, null, out radius));
            Assert.Equal(2, radius);
            // No row lies above 130, so the result is false even though 120 lies below it.
            Assert.False(bending.TryGetProductionRadius(130, null, out _));

            // A single z row is a line through the origin; a row at offset 0 gives none.
            Repository.CreateMachineBendingZShortening(bending, 2, 1);
            // The single row (2, 1) gives a slope of 0.5, so offset 3 yields 1.5.
            Assert.True(bending.TryGetZShortening(3, out var z));
            Assert.Equal(1.5, z, 6);
            var zero = Repository.CreateMachineBending(null, Repository.CreateSheet("Q7RadiusSheet0", 2));
            Repository.CreateMachineBendingZShortening(zero, 0, 1);
            // A row at offset 0 defines no slope through the origin, so the lookup gives false.
            Assert.False(zero.TryGetZShortening(3, out _));
        }

        [Fact]
        public void SheetsAnswerZShorteningAndMachinesAfterReopen()
        {
            // Sheets Q7Job2Sheet0 to Q7Job2Sheet2 have thicknesses 1, 2 and 3; only Sheet0 and
            // Sheet2 get bendings on Q7Job2Machine below, with z rows (1, 1) and (1, 3).
            var sheets = AddSheets(Repository, "Q7Job2", 1, 2, 3);
            var machine = Repository.CreateMachine("Q7Job2Machine");
            var formulaMachine = Repository.CreateMachine("Q7Job2FormulaMachine");
            Repository.Add(machine);
            Repository.Add(formulaMachine);
            // The formula machine is tied to the material, not to a sheet, so GetMachines lists it
            // for thickness 1 and 2 alike.
            Repository.Add(Repository.CreateMachineFormulary(sheets[0].Material, formulaMachine));
            foreach (var (sheet, z) in new[] { (sheets[0], 1.0), (sheets[2], 3.0) })
            {
                var bending = Repository.CreateMachineBending(machine, sheet);
                Repository.Add(bending);
                Repository.Add(Repository.CreateMachineBendingZShortening(bending, 1, z));
            }

            Repository.SaveChanges();
            Repository.RecreateInMemory();

            var data = fixture.SheetMetalInterface;
            // The nearest sheet thickness is used; its name is reported only outside the deviation.
            Assert.True(data.TryGetZShortening("Q7Job2Mat", "Q7Job2Machine", 1.1, 0.2, null, null, null, 2, UnitSystemFlags.Both, out var zShortening, out var usedSheetName));
            // 1.1 is 0.1 from Sheet0, within the deviation 0.2, so its z row (1, 1) with slope 1
            // turns offset 2 into 2, and no sheet name is reported.
            Assert.Equal((2.0, string.Empty), (zShortening, usedSheetName));
            // 2.8 is nearest Sheet2 at thickness 3, but 0.2 off exceeds the deviation 0.1, so its
            // name is reported; its row (1, 3) turns offset 2 into 6.
            Assert.True(data.TryGetZShortening("Q7Job2Mat", "Q7Job2Machine", 2.8, 0.1, null, null, null, 2, UnitSystemFlags.Both, out zShortening, out usedSheetName));
            Assert.Equal((6.0, "Q7Job2Sheet2"), (zShortening, usedSheetName));
            // A machine without bendings gives false.
            Assert.False(data.TryGetZShortening("Q7Job2Mat", "Q7Job2Other", 1, 0.1, null, null, null, 2, UnitSystemFlags.Both, out _, out _));
            // Machines of the thickness: those of the matching sheet's bendings and of the machine formulas.
            Assert.Equal(new[] { "Q7Job2FormulaMachine", "Q7Job2Machine" }, data.GetMachines("Q7Job2Mat", 1, 0.01, null, null, null, UnitSystemFlags.Both).Select(item => item.Name).OrderBy(name => name));
            // Thickness 2 matches Sheet1, which has no bendings, so only the material's formula
            // machine is listed.
            Assert.Equal(new[] { "Q7Job2FormulaMachine" }, data.GetMachines("Q7Job2Mat", 2, 0.01, null, null, null, UnitSystemFlags.Both).Select(item => item.Name));
        }

        [Fact]
        public void ZShorteningOverSheetsGivesUpWhenTheTableIsAmbiguous()
        {
            // Two sheets of thickness 1 and one of thickness 2, each with one bending on the same
            // machine and a z row (1, 1).
            var sheets = AddSheets(Repository, "Q7Ambiguous", 1, 1, 2);
            var machine = Repository.CreateMachine("Q7AmbiguousMachine");
            Repository.Add(machine);
            foreach (var sheet in sheets)
            {
                var bending = Repository.CreateMachineBending(machine, sheet);
                Repository.Add(bending);
                Repository.Add(Repository.CreateMachineBendingZShortening(bending, 1, 1));
            }

            var data = fixture.SheetMetalInterface;
            // Two sheets of one thickness.
            Assert.False(data.TryGetZShortening("Q7AmbiguousMat", "Q7AmbiguousMachine", 2, 0.1, null, null, null, 1, UnitSystemFlags.Both, out _, out _));
            // The request asks for thickness 2, yet the duplicate thickness 1 alone made it fail;
            // giving the second sheet thickness 3, without saving, lets it succeed.
            sheets[1].Thickness = 3;
            Assert.True(data.TryGetZShortening("Q7AmbiguousMat", "Q7AmbiguousMachine", 2, 0.1, null, null, null, 1, UnitSystemFlags.Both, out _, out _));
            // Two tables of one machine on one sheet.
            var second = Repository.CreateMachineBending(machine, sheets[2]);
            // A second bending of the same machine on the thickness-2 sheet gives that sheet two z
            // tables, and the lookup fails again.
            Repository.Add(second);
            Repository.Add(Repository.CreateMachineBendingZShortening(second, 1, 1));
            Assert.Equal(2, sheets[2].GetMachineZShorteningTables("Q7AmbiguousMachine").Count);
            Assert.False(data.TryGetZShortening("Q7AmbiguousMat", "Q7AmbiguousMachine", 2, 0.1, null, null, null, 1, UnitSystemFlags.Both, out _, out _));
            Repository.SaveChanges();
        }

        [Fact]
        public void SheetSelectsMachineTablesByMachineAndBestProductionRadius()
        {
            // One sheet carries bendings for machines A, B and C: only A has a shortening row and
            // only B a z row, while all three have a production radius at 90 (3, 2.05 and 2).
            var sheet = AddSheets(Repository, "Q7Tables", 2)[0];
            var bendings = new[] { "A", "B", "C" }.Select(name =>
            {
                var machine = Repository.CreateMachine("Q7Tables" + name);
                Repository.Add(machine);
                var bending = Repository.CreateMachineBending(machine, sheet);
                Repository.Add(bending);
                return bending;
            }).ToArray();
            Repository.Add(Repository.CreateMachineBendingShortening(bendings[0], 90, 1, -3));
            Repository.Add(Repository.CreateMachineBendingZShortening(bendings[1], 1, 1));
            Repository.Add(Repository.CreateMachineBendingProductionRadius(bendings[0], 90, 3));
            Repository.Add(Repository.CreateMachineBendingProductionRadius(bendings[1], 90, 2.05));
            Repository.Add(Repository.CreateMachineBendingProductionRadius(bendings[2], 90, 2));

            Assert.Same(bendings[1], sheet.GetMachineBendings("Q7TablesB").Single());
            // An empty machine name, like null below, does not filter by machine, so all three
            // bendings come back.
            Assert.Equal(3, sheet.GetMachineBendings(string.Empty).Count);
            // The table getters also keep only bendings that have rows of that kind: A alone has
            // shortening rows, so B has none.
            Assert.Same(bendings[0], sheet.GetMachineShorteningTables(null).Single());
            Assert.Empty(sheet.GetMachineShorteningTables("Q7TablesB"));
            Assert.Same(bendings[1], sheet.GetMachineZShorteningTables("Q7TablesB").Single());
            Assert.Equal(3, sheet.GetMachineProductionRadiusTables(null).Count);

            // A deviation clearly better than the best so far replaces the set, one within eps joins it.
            var best = sheet.GetBestMachineBendings(90, 2, 0.1, out var deviation);
            // Traced in order A, B, C against radius 2: A's 3 is off by 1 and starts the set. B's
            // 2.05 is off by 0.05, better by more than 0.1, so it replaces A. C's exact 2 is
            // better by only 0.05, within eps, so it joins while the reported deviation stays
            // 0.05.
            Assert.Equal(new[] { bendings[1], bendings[2] }, best);
            Assert.Equal(0.05, deviation, 6);
            Assert.Empty(sheet.GetBestMachineBendings(120, 2, 0.1, out deviation));
            // No bending has a row at 120, so the set is empty and the deviation stays at
            // double.MaxValue.
            Assert.Equal(double.MaxValue, deviation);
            Repository.SaveChanges();
        }

        [Fact]
        public void ToolGroupBendingIsFoundThroughItsToolsAfterReopen()
        {
            var sheet = AddSheets(Repository, "Q7Job3", 2)[0];
            var (piston, die) = AddGroups(Repository, "Q7Job3");
            // Two measured angles, 90 and 120, plus a hem row at angle 0 with radius 1.
            AddToolGroupBending(Repository, piston, die, sheet, new[] { 90, 2, -4.0 }, new[] { 120, 3, -2.0 }, new[] { 0, 1, -6.0 });
            Repository.SaveChanges();
            Repository.RecreateInMemory();

            sheet = Repository.GetSheets("Q7Job3Sheet0").Single();
            // The same bending is found by tool names with false and by group names with true.
            var loaded = sheet.GetToolGroupBendings("Q7Job3Piston", "Q7Job3Die", false).Single();
            Assert.Same(loaded, sheet.GetToolGroupBendings("Q7Job3PistonGroup", "Q7Job3DieGroup", true).Single());
            Assert.True(loaded.HasMeasurements);
            // 100 is a third of the way from 90 to 120, so the shortening is -4 + 2 / 3 = -3.3333
            // and the radius 2 + 1 / 3 = 2.3333, interpolated together; -1 leaves the pre-bend
            // angle unset.
            Assert.True(loaded.TryGetShorteningAndProductionRadius(100, 2, 1, -1, null, out var shortening, out var radius, out var lower, out var greater, out var din));
            Assert.Equal((-3.3333, 2.3333, 90.0, 120.0, false), (Math.Round(shortening, 4), Math.Round(radius, 4), lower, greater, din));
            // Asked for a hem radius of 0.8, the lookup returns the hem row's radius 1.
            Assert.True(loaded.TryGetBestProductionRadiusForHem(0.8, out radius));
            Assert.Equal(1, radius);
            Assert.Same(loaded, sheet.GetBestToolGroupBendings(110, 2.5, 0.1, out _).Single());
        }

        [Fact]
        public void ToolGroupShorteningUsesNeighboursHemAnd180Degrees()
        {
            var sheet = Repository.CreateSheet("Q7ToolRulesSheet", 2);
            var bending = Repository.CreateToolGroupBending(null, null, sheet);
            // With no measurements, every lookup gives false.
            Assert.False(bending.TryGetShortening(90, 2, null, out _));
            Assert.False(bending.TryGetShorteningAndProductionRadius(90, 2, 1, -1, null, out _, out _, out _, out _, out _));
            Assert.False(bending.TryGetProductionRadius(90, null, out _));
            Assert.False(bending.TryGetBestProductionRadiusForHem(1, out _));
            Repository.CreateToolGroupBendingMeasurements(bending, 0, 1, -6);
            // A hem row at angle 0 alone does not count as a measurement; HasMeasurements turns
            // true only once the rows at 90 and 120 exist.
            Assert.False(bending.HasMeasurements);
            Repository.CreateToolGroupBendingMeasurements(bending, 90, 2, -4);
            Repository.CreateToolGroupBendingMeasurements(bending, 120, 3, -2);
            Assert.True(bending.HasMeasurements);

            Assert.True(bending.TryGetShortening(90, 2, null, out var shortening));
            Assert.Equal(-4, shortening);
            Assert.True(bending.TryGetShortening(100, 2, null, out shortening));
            // 100 lies between 90 (-4) and 120 (-2): -4 + 2 / 3 = -3.3333.
            Assert.Equal(-3.3333, shortening, 4);
            // Above the last angle the line runs to 0 at 180 degrees; below the first it starts at the hem.
            Assert.True(bending.TryGetShortening(150, 2, null, out shortening));
            // 150 is past the last angle 120, so the line from -2 at 120 to 0 at 180 gives -2 + 2
            // * 30 / 60 = -1.
            Assert.Equal(-1, shortening, 6);
            // 60 is below the first angle 90, so the hem row at 0 becomes the lower end: the
            // shortening is -6 + 2 * 60 / 90 = -4.6667 and the radius 1 + 60 / 90 = 1.6667.
            Assert.True(bending.TryGetShorteningAndProductionRadius(60, 2, 1, -1, null, out shortening, out var radius, out var lower, out var greater, out _));
            Assert.Equal((-4.6667, 1.6667, 0.0, 90.0), (Math.Round(shortening, 4), Math.Round(radius, 4), lower, greater));
            // The production radius: interpolated, the nearest side alone outside the table.
            Assert.True(bending.TryGetProductionRadius(105, null, out radius));
            // 105 lies between 90 (radius 2) and 120 (radius 3), giving 2.5.
            Assert.Equal(2.5, radius, 6);
            Assert.True(bending.TryGetProductionRadius(130, null, out radius));
            // 130 is past 120, so that row's 3 is used.
            Assert.Equal(3, radius);
            Assert.True(bending.TryGetProductionRadius(60, null, out radius));
            // 60 is below 90 and gives that row's 2, so unlike the shortening above, this lookup
            // does not interpolate toward the hem row.
            Assert.Equal(2, radius);
        }

        [Fact]
        public void WithoutHemMeasurementsAnAngleBelowTheTableFallsBackToDin()
        {
            var bending = Repository.CreateToolGroupBending(null, null, Repository.CreateSheet("Q7DinSheet", 2));
            // Only the row at 90 exists, with no hem row at angle 0.
            Repository.CreateToolGroupBendingMeasurements(bending, 90, 2, -4);

            // 60 is below the only angle, and with no hem row the shortening comes from the DIN
            // formula at the requested radius 2.
            Assert.True(bending.TryGetShorteningAndProductionRadius(60, 2, 1, -1, null, out var shortening, out var radius, out _, out _, out var din));
            Assert.True(din);
            Assert.Equal((Formulary(60, 2, 2), 2.0), (shortening, radius));
            // A hem takes the radius nearer the target of the minimum hem radius and half the
            // thickness, and the pre-bend angle when it is given.
            Assert.True(bending.TryGetShorteningAndProductionRadius(0, 0.6, 0.5, 30, null, out shortening, out radius, out _, out _, out din));
            // The target 0.6 is 0.1 from the minimum hem radius 0.5 and 0.4 from half the
            // thickness, 1, so 0.5 is taken; the given pre-bend angle 30 replaces the angle 0 in
            // the formula.
            Assert.Equal((Formulary(30, 0.5, 2), 0.5, true), (shortening, radius, din));
            Assert.True(bending.TryGetShorteningAndProductionRadius(0, 0.9, 0.5, -1, null, out shortening, out radius, out _, out _, out _));
            // The target 0.9 is nearer 1 than 0.5, so the radius is 1; with no pre-bend angle
            // (-1), the formula uses angle 0.
            Assert.Equal((Formulary(0, 1, 2), 1.0), (shortening, radius));
        }

        [Fact]
        public void SheetSelectsMeasuredToolGroupBendingsByGroupsToolsAndBestRadius()
        {
            // Bending a uses group pair A and b uses pair B; the third mixes piston group A with
            // die group B and has only a hem row, so it counts as unmeasured.
            var sheet = AddSheets(Repository, "Q7TgSelect", 2)[0];
            var (pistonA, dieA) = AddGroups(Repository, "Q7TgSelectA");
            var (pistonB, dieB) = AddGroups(Repository, "Q7TgSelectB");
            var a = AddToolGroupBending(Repository, pistonA, dieA, sheet, new[] { 90, 2.0, -4 }, new[] { 0, 0.5, -6.0 });
            var b = AddToolGroupBending(Repository, pistonB, dieB, sheet, new[] { 90, 2.05, -4 }, new[] { 0, 1.0, -6.0 });
            var unmeasured = AddToolGroupBending(Repository, pistonA, dieB, sheet, new[] { 0, 0.55, -6.0 });

            // With the piston name null, both measured bendings come back, a among them although
            // its die group is A; the unmeasured one is left out.
            Assert.Equal(new[] { a, b }, sheet.GetToolGroupBendings(null, "Q7TgSelectBDieGroup", true));
            Assert.Same(b, sheet.GetToolGroupBendings("Q7TgSelectBPistonGroup", "Q7TgSelectBDieGroup", true).Single());
            // Empty, although the unmeasured bending has exactly these groups.
            Assert.Empty(sheet.GetToolGroupBendings("Q7TgSelectAPistonGroup", "Q7TgSelectBDieGroup", true));
            // Group names with false, which matches tool names, find nothing.
            Assert.Empty(sheet.GetToolGroupBendings("Q7TgSelectAPistonGroup", "Q7TgSelectADieGroup", false));
            Assert.Same(a, sheet.GetToolGroupBendings("Q7TgSelectAPiston", "Q7TgSelectADie", false).Single());

            // At 90 and radius 2, a is exact and b's 2.05 is within eps 0.1, so both count as best
            // with deviation 0.
            Assert.Equal(new[] { a, b }, sheet.GetBestToolGroupBendings(90, 2, 0.1, out var deviation));
            Assert.Equal(0, deviation, 6);
            // A hem (angle 0) ranks the tables by their hem measurement nearest the target radius.
            Assert.Equal(new[] { a, unmeasured }, sheet.GetBestToolGroupBendings(0, 0.5, 0.1, out deviation));
            // For angle 0 the hem rows decide: a's 0.5 is exact and the unmeasured 0.55 is within
            // eps, while b's 1.0 is 0.5 off and drops out, so the unmeasured bending takes part
            // here.
            Assert.Equal(0, deviation, 6);
            Repository.SaveChanges();
        }
    }
}
