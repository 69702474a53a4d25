/*
 * These tests cover tool group pairs and default tool pairs, building their data with the helpers
 * in BendingTests. Queries run after SaveChanges and RecreateInMemory, so the results come from
 * stored data rather than from objects still held in memory. Default tool pairs are also checked
 * through IDataErrorInfo, which gives one validation message per property and a combined message
 * in Error.
 */
using System.ComponentModel;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class ToolPairTests
    {
        private readonly DatabaseFixture fixture;

        public ToolPairTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        private IRepository Repository => fixture.Repository;

        /// <summary>
        /// Joins the piston and die group names with "/" so that whole pairs can be compared as
        /// sorted strings.
        /// </summary>
        private static string Names(IToolGroupPair pair) => pair.ToolPistonGroup.Name + "/" + pair.ToolDieGroup.Name;

        [Fact]
        public void ToolGroupPairsComeFromFormulasAndMeasuredBendingsOnceEach()
        {
            var sheets = BendingTests.AddSheets(Repository, "Q7Job4", 2, 3);
            // Four group sets are set up. A gets both a formula and a measured bending on
            // sheets[0], B only a measured bending on sheets[0], C only the hem measurement on
            // sheets[0], and D a measured bending on sheets[1].
            var groups = new[] { "A", "B", "C", "D" }.Select(name => BendingTests.AddGroups(Repository, "Q7Job4" + name)).ToArray();
            var measured = new[] { 90, 2, -4.0 };
            Repository.Add(Repository.CreateToolGroupCombinationFormulary(sheets[0].Material, groups[0].piston, groups[0].die));
            BendingTests.AddToolGroupBending(Repository, groups[0].piston, groups[0].die, sheets[0], measured);
            BendingTests.AddToolGroupBending(Repository, groups[1].piston, groups[1].die, sheets[0], measured);
            // Only a hem measurement, and a bending of the other thickness: no pair.
            BendingTests.AddToolGroupBending(Repository, groups[2].piston, groups[2].die, sheets[0], new[] { 0, 1, -6.0 });
            BendingTests.AddToolGroupBending(Repository, groups[3].piston, groups[3].die, sheets[1], measured);
            Repository.SaveChanges();
            Repository.RecreateInMemory();

            var pairs = Repository.GetToolGroupPairs("Q7Job4Mat", 2, 0.01, null, null, null, UnitSystemFlags.Both);
            // A appears only once even though it has both a formula and a bending. C has no pair
            // at all, and D is left out because its sheet does not match the thickness filter.
            Assert.Equal(new[] { "Q7Job4APistonGroup/Q7Job4ADieGroup", "Q7Job4BPistonGroup/Q7Job4BDieGroup" }, pairs.Select(Names).OrderBy(name => name));
            // Without a thickness every sheet of the material counts.
            pairs = fixture.SheetMetalInterface.GetToolGroupPairs("Q7Job4Mat", null, null, null, null, null, UnitSystemFlags.Both);
            // This query goes through SheetMetalInterface with no thickness, so D's group is added
            // to the result. C's group is still missing, and only die group names are compared
            // here.
            Assert.Equal(new[] { "Q7Job4ADieGroup", "Q7Job4BDieGroup", "Q7Job4DDieGroup" }, pairs.Select(pair => pair.ToolDieGroup.Name).OrderBy(name => name));
        }

        [Fact]
        public void DefaultToolPairsAreSavedAndFoundBySheetAndMachine()
        {
            var sheet = BendingTests.AddSheets(Repository, "Q7Job5", 2)[0];
            var machine = Repository.CreateMachine("Q7Job5Machine");
            Repository.Add(machine);
            foreach (var name in new[] { "Any", "Machine" })
            {
                var die = Repository.CreateToolDie("Q7Job5Die" + name);
                var piston = Repository.CreateToolPiston("Q7Job5Piston" + name);
                Repository.Add(die);
                Repository.Add(piston);
                var pair = Repository.CreateDefaultToolPair(die, piston, sheet);
                // This gives two default pairs for the same sheet: one without a machine and one
                // bound to the machine.
                pair.Machine = name == "Machine" ? machine : null;
                // An empty Error shows that the pair passes validation before it is added.
                Assert.Equal(string.Empty, ((IDataErrorInfo)pair).Error);
                Repository.Add(pair);
            }

            Repository.SaveChanges();
            Repository.RecreateInMemory();

            sheet = Repository.GetSheets("Q7Job5Sheet0").Single();
            machine = Repository.GetMachines("Q7Job5Machine").Single();
            var pairs = Repository.GetDefaultToolPairs().Where(pair => pair.Sheet == sheet).ToList();
            Assert.Equal(2, pairs.Count);
            // With a null machine name, both default pairs of the sheet are returned. With the
            // machine's name, only the pair bound to it is returned.
            Assert.Equal(new[] { "Q7Job5DieAny", "Q7Job5DieMachine" }, sheet.GetDefaultTools(null).Select(pair => pair.ToolDie.Name).OrderBy(name => name));
            Assert.Equal("Q7Job5PistonMachine", sheet.GetDefaultTools("Q7Job5Machine").Single().ToolPiston.Name);
            // The same pairs[0] returns the machine pair for the machine and the machine-less pair
            // for null, so the lookup is chosen by its arguments and not by which pair it is
            // called on.
            Assert.Equal("Q7Job5PistonMachine", pairs[0].GetToolPair(sheet, machine).ToolPiston.Name);
            Assert.Equal("Q7Job5DieAny", pairs[0].GetToolPair(sheet, null).ToolDie.Name);
        }

        [Fact]
        public void DefaultToolPairReportsMissingPartsAndNoPairForAmbiguousOrUnknownSheets()
        {
            // With all references null, each of the three required references reports its own
            // message. Machine is optional and reports an empty string.
            var pair = Repository.CreateDefaultToolPair(null, null, null);
            var errors = (IDataErrorInfo)pair;
            Assert.Equal("Blechverweis darf nicht leer sein!", errors["Sheet"]);
            Assert.Equal("Verweis auf das Unterwerkzeug darf nicht leer sein!", errors["ToolDie"]);
            Assert.Equal("Verweis auf das Oberwerkzeug darf nicht leer sein!", errors["ToolPiston"]);
            Assert.Equal(string.Empty, errors["Machine"]);
            // Error combines the messages of the individual properties, so it contains the piston
            // message.
            Assert.Contains("Oberwerkzeug", errors.Error);

            var sheet = BendingTests.AddSheets(Repository, "Q7Ambiguous5", 2)[0];
            var die = Repository.CreateToolDie("Q7Ambiguous5Die");
            var piston = Repository.CreateToolPiston("Q7Ambiguous5Piston");
            Repository.Add(die);
            Repository.Add(piston);
            pair.ToolDie = die;
            pair.ToolPiston = piston;
            pair.Sheet = sheet;
            // Once die, piston and sheet are set, the combined Error is empty.
            Assert.Equal(string.Empty, errors.Error);
            Repository.Add(pair);
            Assert.Same(die, pair.GetToolPair(sheet, null).ToolDie);
            // A null sheet gives no pair at all.
            Assert.Null(pair.GetToolPair(null, null));
            // A second default pair with the same die, piston and sheet makes the lookup
            // ambiguous, so the same call that succeeded above now returns null.
            Repository.Add(Repository.CreateDefaultToolPair(die, piston, sheet));
            Assert.Null(pair.GetToolPair(sheet, null));
            Repository.SaveChanges();
        }
    }
}
