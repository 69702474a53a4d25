/*
 * Tests the formula entities and the formula queries against the shared database: stored texts and
 * parse errors, evaluation with the bending variables, assignment to a material, a machine and
 * material, or a tool group combination, refusal of duplicate targets by overlapping unit system,
 * the single general formula, and lookups through the sheet-metal service with their fallback to
 * the material formula. Most tests add their entities and save them, so each uses its own
 * F6-prefixed names. The lookup helper filters by those names, because rows from earlier tests
 * stay in the database. Tests that call RecreateInMemory read back what was saved. The Queries
 * property is resolved again on each use, since recreating the context replaces the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Events;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Unity;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class FormularyTests
    {
        /// <summary>
        /// The message that each TryAssign* method returns when the target already has a formula
        /// with an overlapping unit system.
        /// </summary>
        private const string Duplicate = "Diese Eingabemöglichkeit ist in der Datenbank bereits vorhanden und kann daher nicht gewählt werden.";

        private readonly DatabaseFixture fixture;

        public FormularyTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        private IRepository Repository => fixture.Repository;

        private ISheetMetalInterface Queries => fixture.SheetMetalInterface;

        /// <summary>
        /// Adds the entity and hands it back, so that a Create* call and adding it can be written
        /// as one expression.
        /// </summary>
        private T Added<T>(T entity) where T : class, ISheetMetalData
        {
            Repository.Add(entity);
            return entity;
        }

        /// <summary>
        /// Picks the one formula of the named material that also passes the filter. Single throws
        /// if earlier rows or this test leave none or more than one.
        /// </summary>
        private IFormulary Single(string materialName, Func<IFormulary, bool> filter)
        {
            return Repository.GetFormularies().Single(f => f.Material != null && f.Material.Name == materialName && filter(f));
        }

        [Fact]
        public void FormulaTextsAreStoredAndBrokenOnesReportTheEvaluatorsError()
        {
            // The evaluator's own message for the broken text is taken as the expected value, so
            // the test does not depend on its wording.
            fixture.Container.Resolve<IFormularyEvalulator>().TryParse("2 *", out var parseError);
            var formulary = Added(Repository.CreateMaterialFormulary(Added(Repository.CreateMaterial("F6Text"))));
            var errors = (IDataErrorInfo)formulary;

            formulary.KFactor = "0.5 * thickness + radius";
            // A valid formula leaves the overall Error empty.
            Assert.Equal(string.Empty, errors.Error);
            formulary.Shortening = "2 *";
            // Broken text is still stored as typed; validation only reports it.
            Assert.Equal("2 *", formulary.Shortening);
            Assert.NotEqual(string.Empty, parseError);
            Assert.Equal(parseError, errors["Shortening"]);
            // The overall Error equals the shortening's message, because that is the only broken
            // formula.
            Assert.Equal(parseError, errors.Error);
            Repository.SaveChanges();

            // After reopening, the formula comes from the database, and its error is computed
            // again from the stored text.
            Repository.RecreateInMemory();
            formulary = Single("F6Text", f => true);
            errors = (IDataErrorInfo)formulary;
            Assert.Equal("0.5 * thickness + radius", formulary.KFactor);
            Assert.Equal(parseError, errors["Shortening"]);
            // An empty text counts as valid and clears the error. Saving it keeps the database
            // free of a broken formula.
            formulary.Shortening = string.Empty;
            Assert.Equal(string.Empty, errors.Error);
            Repository.SaveChanges();
        }

        [Fact]
        public void EvaluationComputesEachFormulaFromItsArguments()
        {
            // A formula that is never added is enough to test evaluation.
            var formulary = Repository.CreateFormulary();
            // Empty formulas fail and give NaN instead of a number.
            Assert.False(formulary.TryEvalulateKFactor(1, 90, 2, out var value));
            Assert.True(double.IsNaN(value));
            Assert.False(formulary.TryEvalulateProductionRadius(90, 2, out value));
            Assert.False(formulary.TryEvalulateShortening(1, 90, 2, out value));
            Assert.False(formulary.TryEvalulateZShortening(2, 3, out value));
            Assert.True(double.IsNaN(value));

            formulary.KFactor = "0.5 * thickness + radius + inclusiveAngle / 100";
            formulary.ProductionRadius = "thickness * inclusiveAngle / 100";
            formulary.Shortening = "radius - thickness - inclusiveAngle";
            formulary.ZShortening = "offset - thickness";

            // The arguments are radius 3, angle 90 and thickness 2: 0.5 * 2 + 3 + 90 / 100 = 4.9.
            // With radius and thickness swapped the result would be 4.4.
            Assert.True(formulary.TryEvalulateKFactor(3, 90, 2, out value));
            Assert.Equal(4.9, value, 9);
            // Production radius takes only angle and thickness: 2 * 90 / 100 = 1.8.
            Assert.True(formulary.TryEvalulateProductionRadius(90, 2, out value));
            Assert.Equal(1.8, value, 9);
            // Same order as the K factor: 3 - 2 - 90 = -89.
            Assert.True(formulary.TryEvalulateShortening(3, 90, 2, out value));
            Assert.Equal(-89, value, 9);
            // The Z shortening takes thickness 2 and then offset 7: 7 - 2 = 5.
            Assert.True(formulary.TryEvalulateZShortening(2, 7, out value));
            Assert.Equal(5, value, 9);

            // A variable the formula kind does not get stays undefined.
            formulary.ProductionRadius = "radius";
            // Production radius is not given a radius, so the formula cannot be evaluated.
            Assert.False(formulary.TryEvalulateProductionRadius(90, 2, out value));
        }

        [Fact]
        public void FormulasAssignedToMaterialMachineAndToolGroupsAreSavedWithTheirShape()
        {
            var material = Added(Repository.CreateMaterial("F6Assign"));
            var machine = Added(Repository.CreateMachine("F6AssignMachine"));
            var pistonGroup = Added(Repository.CreateToolPistonGroup("F6AssignPunches"));
            var dieGroup = Added(Repository.CreateToolDieGroup("F6AssignDies"));
            // The kind of Create* call decides the Assignment value of the new formula.
            Assert.Equal(FormularyAssignment.Material, Added(Repository.CreateMaterialFormulary(material)).Assignment);
            Assert.Equal(FormularyAssignment.MachineMaterial, Added(Repository.CreateMachineFormulary(material, machine)).Assignment);
            Assert.Equal(FormularyAssignment.ToolGroupCombination, Added(Repository.CreateToolGroupCombinationFormulary(material, pistonGroup, dieGroup)).Assignment);
            // Saved and reopened, so that the assertions below check what was stored, including
            // the references.
            Repository.SaveChanges();

            Repository.RecreateInMemory();
            Func<IFormulary, bool> ofMaterial = f => f.Material != null && f.Material.Name == "F6Assign";
            Assert.Equal(FormularyAssignment.Material, Repository.GetMaterialFormularies().Single(ofMaterial).Assignment);
            Assert.Equal("F6AssignMachine", Repository.GetMachineFormularies().Single(ofMaterial).Machine.Name);
            var combination = Repository.GetToolGroupCombinationFormularies().Single(ofMaterial);
            Assert.Equal("F6AssignPunches", combination.ToolPistonGroup.Name);
            Assert.Equal("F6AssignDies", combination.ToolDieGroup.Name);
            // Exactly the three formulas created above belong to this material, one of each kind.
            Assert.Equal(3, Repository.GetFormularies().Count(ofMaterial));
        }

        [Fact]
        public void AssignmentRefusesMissingReferencesAndASecondFormulaForTheSameTarget()
        {
            // Entities that are not added stay out of the shared context.
            var material = Repository.CreateMaterial("F6Refuse");
            var machine = Repository.CreateMachine("F6RefuseMachine");
            var pistonGroup = Repository.CreateToolPistonGroup("F6RefusePunches");
            var dieGroup = Repository.CreateToolDieGroup("F6RefuseDies");
            // A plain formula starts unassigned. It is used below to test the TryAssign* methods.
            var formulary = Repository.CreateFormulary();

            // Each TryAssign* returns false with its own message when a reference is null.
            Assert.False(formulary.TryAssignToMaterial(null, UnitSystemFlags.None, out var message));
            Assert.Equal("Der Werkstoff ist nicht festgelegt", message);
            Assert.False(formulary.TryAssignToMachine(material, null, UnitSystemFlags.None, out message));
            Assert.Equal("Das Material oder die Maschine sind nicht festgelegt.", message);
            Assert.False(formulary.TryAssignToToolGroupCombination(material, pistonGroup, null, UnitSystemFlags.None, out message));
            Assert.Equal("Die Ober- und die Unterwerkzeuggruppe sind nicht festgelegt.", message);
            // The failed attempts leave the formula unassigned.
            Assert.Equal(FormularyAssignment.NotAssigned, formulary.Assignment);
            // The Create* methods throw on a missing reference instead of returning false.
            Assert.Throws<InvalidOperationException>(() => Repository.CreateMachineFormulary(material, null));

            Repository.CreateMaterialFormulary(material);
            Repository.CreateMachineFormulary(material, machine);
            Repository.CreateToolGroupCombinationFormulary(material, pistonGroup, dieGroup);
            // Each target accepts only one formula, so creating a second one throws.
            Assert.Throws<InvalidOperationException>(() => Repository.CreateMaterialFormulary(material));
            Assert.Throws<InvalidOperationException>(() => Repository.CreateMachineFormulary(material, machine));
            Assert.Throws<InvalidOperationException>(() => Repository.CreateToolGroupCombinationFormulary(material, pistonGroup, dieGroup));
            // The same clash on a TryAssign* call gives false and the Duplicate message instead of
            // an exception.
            Assert.False(formulary.TryAssignToMaterial(material, UnitSystemFlags.None, out message));
            Assert.Equal(Duplicate, message);
            Assert.False(formulary.TryAssignToMachine(material, machine, UnitSystemFlags.None, out message));
            Assert.Equal(Duplicate, message);
            Assert.False(formulary.TryAssignToToolGroupCombination(material, pistonGroup, dieGroup, UnitSystemFlags.None, out message));
            Assert.Equal(Duplicate, message);
            Assert.Equal(FormularyAssignment.NotAssigned, formulary.Assignment);

            // Sharing only one tool group is another combination; a formula may be assigned again
            // to what it already has.
            var otherDies = Repository.CreateToolDieGroup("F6RefuseOtherDies");
            Assert.True(formulary.TryAssignToToolGroupCombination(material, pistonGroup, otherDies, UnitSystemFlags.None, out message));
            // A successful assignment returns an empty message.
            Assert.Equal(string.Empty, message);
            // Repeating the assignment succeeds, so a formula does not clash with itself.
            Assert.True(formulary.TryAssignToToolGroupCombination(material, pistonGroup, otherDies, UnitSystemFlags.None, out message));
            // The three created formulas and this one; the refused ones were not attached.
            Assert.Equal(4, material.Formulas.Count);
        }

        [Fact]
        public void OnlyOverlappingUnitSystemsMakeADuplicate()
        {
            var material = Repository.CreateMaterial("F6Units");
            var existing = Repository.CreateFormulary();
            // The existing formula takes the material for both unit systems.
            Assert.True(existing.TryAssignToMaterial(material, UnitSystemFlags.Both, out _));
            var formulary = Repository.CreateFormulary();

            // An existing formula for both unit systems clashes with either one.
            Assert.False(formulary.TryAssignToMaterial(material, UnitSystemFlags.Metric, out _));
            Assert.False(formulary.TryAssignToMaterial(material, UnitSystemFlags.Inch, out _));
            // None overlaps no unit system, so it passes even against Both.
            Assert.True(formulary.TryAssignToMaterial(material, UnitSystemFlags.None, out _));

            // The existing formula may be reassigned to its own material, narrowing it to Metric.
            Assert.True(existing.TryAssignToMaterial(material, UnitSystemFlags.Metric, out _));
            // Both still overlaps Metric, but Inch is now free.
            Assert.False(formulary.TryAssignToMaterial(material, UnitSystemFlags.Both, out _));
            Assert.False(formulary.TryAssignToMaterial(material, UnitSystemFlags.Metric, out _));
            Assert.True(formulary.TryAssignToMaterial(material, UnitSystemFlags.Inch, out _));
            // A successful assignment stores the unit system it was given.
            Assert.Equal(UnitSystemFlags.Inch, formulary.AllowedUnitSystem);
        }

        [Fact]
        public void GeneralFormulaIsSingleCannotBeAssignedAndIsNotRemoved()
        {
            // Returns the general formula already in the database if there is one, otherwise a new
            // formula with Id 0.
            var general = Repository.CreateGeneralFormulary();
            Assert.Equal(FormularyAssignment.General, general.Assignment);
            if (general.Id == 0)
            {
                // No general formula yet in this database.
                Added(general).KFactor = "0.4";
                Repository.SaveChanges();
            }

            // Once saved, the same instance is returned on every call.
            Assert.Same(general, Repository.CreateGeneralFormulary());
            var material = Repository.CreateMaterial("F6General");
            // The general formula refuses each kind of assignment with a message of its own.
            Assert.False(general.TryAssignToMaterial(material, UnitSystemFlags.None, out var message));
            Assert.Equal("Der Werkstoff kann dieser Formel nicht zugewiesen werden.", message);
            Assert.False(general.TryAssignToMachine(material, Repository.CreateMachine("F6GeneralMachine"), UnitSystemFlags.None, out message));
            Assert.Equal("Das Material und die Maschine können dieser Formel nicht zugewiesen werden. ", message);
            Assert.False(general.TryAssignToToolGroupCombination(material, Repository.CreateToolPistonGroup("F6GeneralPunches"), Repository.CreateToolDieGroup("F6GeneralDies"), UnitSystemFlags.None, out message));
            Assert.Equal("Die Ober- und die Unterwerkzeuggruppe können dieser Formel nicht zugewiesen werden.", message);
            Assert.Equal(FormularyAssignment.General, general.Assignment);
            var deleted = new List<IFormulary>();
            // Deleted formulas are collected so the test can show that Remove throws before any
            // deletion event is published.
            fixture.Events.GetEvent<ItemDeletedEvent<IFormulary>>().Subscribe(deleted.Add);
            Assert.Equal("The general formula cannot be removed!", Assert.Throws<InvalidOperationException>(() => Repository.Remove(general)).Message);
            Repository.SaveChanges();
            // Even after saving, no deletion took place.
            Assert.Empty(deleted);

            Repository.RecreateInMemory();
            var reopened = Repository.CreateGeneralFormulary();
            // After reopening, the same row is found again and still counts as the general
            // formula.
            Assert.Equal(general.Id, reopened.Id);
            Assert.Equal(FormularyAssignment.General, reopened.Assignment);
            // With exactly one general formula, the service reports no error.
            Assert.Equal(string.Empty, Queries.Error);

            // A database holding two general formulas: the first is returned, the count reported.
            fixture.Scalar("INSERT INTO Formularies (Id, AllowedUnitSystem, IsGeneralFormulary) SELECT MAX(Id) + @p0, @p1, @p2 FROM Formularies", 100000, 0, true);
            try
            {
                Repository.RecreateInMemory();
                // The repository still returns a general formula, and the service reports that
                // there are two.
                Assert.Equal(FormularyAssignment.General, Repository.CreateGeneralFormulary().Assignment);
                Assert.Contains("Es existieren 2 allgemeine Formeln", Queries.Error);
            }
            finally
            {
                // The inserted row has the largest Id, so this removes it again. Reopening then
                // drops it from the context.
                fixture.Scalar("DELETE FROM Formularies WHERE Id = (SELECT MAX(Id) FROM Formularies)");
                Repository.RecreateInMemory();
            }
        }

        [Fact]
        public void FormulasOfAMachineFallBackToTheMaterialFormulaPerKindAndUnitSystem()
        {
            var material = Added(Repository.CreateMaterial("F6Lookup"));
            var machine = Added(Repository.CreateMachine("F6LookupMachine"));
            Added(Repository.CreateMachine("F6LookupBare"));
            var materialFormulary = Added(Repository.CreateFormulary());
            Assert.True(materialFormulary.TryAssignToMaterial(material, UnitSystemFlags.Both, out _));
            // The chained assignment sets all four texts to "1", so this material formula can
            // answer every kind.
            materialFormulary.KFactor = materialFormulary.ProductionRadius = materialFormulary.Shortening = materialFormulary.ZShortening = "1";
            var machineFormulary = Added(Repository.CreateFormulary());
            Assert.True(machineFormulary.TryAssignToMachine(material, machine, UnitSystemFlags.Metric, out _));
            // The machine formula, for Metric only, defines just K factor and production radius.
            // Shortening and Z shortening stay empty.
            machineFormulary.KFactor = machineFormulary.ProductionRadius = "2";
            Repository.SaveChanges();
            Repository.RecreateInMemory();

            var machineFormulas = new[] { Single("F6Lookup", f => f.Machine != null) };
            var materialFormulas = new[] { Single("F6Lookup", f => f.Machine == null) };
            // For the kinds the machine formula defines, it is returned instead of the material
            // formula.
            Assert.Equal(machineFormulas, Queries.GetKFormulas("F6Lookup", "F6LookupMachine", UnitSystemFlags.Metric));
            Assert.Equal(machineFormulas, Queries.GetProductionRadiusFormulas("F6Lookup", "F6LookupMachine", UnitSystemFlags.Metric));
            // For the kinds it leaves empty, the lookup falls back to the material formula.
            Assert.Equal(materialFormulas, Queries.GetShorteningFormulas("F6Lookup", "F6LookupMachine", UnitSystemFlags.Metric));
            Assert.Equal(materialFormulas, Queries.GetZShorteningFormulas("F6Lookup", "F6LookupMachine", UnitSystemFlags.Metric));
            // A machine without a formula also falls back to the material formula.
            Assert.Equal(materialFormulas, Queries.GetKFormulas("F6Lookup", "F6LookupBare", UnitSystemFlags.Metric));
            // The machine formula covers only Metric, so an Inch lookup gets the material formula,
            // which covers Both.
            Assert.Equal(materialFormulas, Queries.GetKFormulas("F6Lookup", "F6LookupMachine", UnitSystemFlags.Inch));
            // An unknown material finds nothing.
            Assert.Empty(Queries.GetKFormulas("F6LookupNone", "F6LookupMachine", UnitSystemFlags.Metric));
        }

        [Fact]
        public void FormulasOfToolGroupsAreFoundByGroupOrToolName()
        {
            var material = Added(Repository.CreateMaterial("F6Tools"));
            var pistonGroup = Added(Repository.CreateToolPistonGroup("F6ToolsPunches"));
            var dieGroup = Added(Repository.CreateToolDieGroup("F6ToolsDies"));
            Added(Repository.CreateToolPiston("F6ToolsPunch")).ToolPistonGroup = pistonGroup;
            Added(Repository.CreateToolDie("F6ToolsDie")).ToolDieGroup = dieGroup;
            var materialFormulary = Added(Repository.CreateMaterialFormulary(material));
            // The material formula defines all four kinds.
            materialFormulary.KFactor = materialFormulary.ProductionRadius = materialFormulary.Shortening = materialFormulary.ZShortening = "1";
            var combination = Added(Repository.CreateFormulary());
            Assert.True(combination.TryAssignToToolGroupCombination(material, pistonGroup, dieGroup, UnitSystemFlags.Metric, out _));
            // The combination formula, for Metric only, defines just K factor and Z shortening.
            combination.KFactor = combination.ZShortening = "2";

            var combinations = new[] { combination };
            // With true, the names are read as tool group names. These queries run before
            // SaveChanges and still find the added formula.
            Assert.Equal(combinations, Queries.GetKFormulas("F6Tools", "F6ToolsPunches", "F6ToolsDies", true, UnitSystemFlags.Metric));
            Assert.Equal(combinations, Queries.GetZShorteningFormulas("F6Tools", "F6ToolsPunches", "F6ToolsDies", true, UnitSystemFlags.Metric));
            Assert.Empty(Queries.GetKFormulas("F6Tools", "F6ToolsPunches", "F6ToolsDies", true, UnitSystemFlags.Inch));
            // With false, the names are tool names and lead to the same combination through their
            // groups.
            Assert.Equal(combinations, Queries.GetKFormulas("F6Tools", "F6ToolsPunch", "F6ToolsDie", false, UnitSystemFlags.Metric));
            // For kinds the combination leaves empty, the lookup by tool names returns the
            // material formula.
            Assert.Equal(new[] { materialFormulary }, Queries.GetShorteningFormulas("F6Tools", "F6ToolsPunch", "F6ToolsDie", false, UnitSystemFlags.Metric));
            Assert.Equal(new[] { materialFormulary }, Queries.GetProductionRadiusFormulas("F6Tools", "F6ToolsPunch", "F6ToolsDie", false, UnitSystemFlags.Metric));
            Assert.Equal(new[] { materialFormulary }, Queries.GetKFormulas("F6Tools", "F6ToolsPunch", "F6ToolsDie", false, UnitSystemFlags.Inch));
            Repository.SaveChanges();
        }

        [Fact]
        public void BestProductionRadiusFormulasAreTheClosestToTheTarget()
        {
            var material = Added(Repository.CreateMaterial("F6Best"));
            // Creates a machine with the given name and assigns a machine formula with that
            // production radius text for this material.
            IFormulary MachineFormula(string name, string productionRadius)
            {
                var formulary = Added(Repository.CreateMachineFormulary(material, Added(Repository.CreateMachine(name))));
                formulary.ProductionRadius = productionRadius;
                return formulary;
            }

            MachineFormula("F6BestFar", "thickness");
            var near = MachineFormula("F6BestNear", "thickness * 1.5 + 0.15");
            var best = MachineFormula("F6BestExact", "thickness * inclusiveAngle / 60");
            // The production radius gets no radius variable, so this formula fails to evaluate, as
            // tested above.
            MachineFormula("F6BestFails", "radius");
            var combination = Added(Repository.CreateToolGroupCombinationFormulary(material, Added(Repository.CreateToolPistonGroup("F6BestPunches")), Added(Repository.CreateToolDieGroup("F6BestDies"))));
            combination.ProductionRadius = "thickness * 1.5 + 0.3";
            // The material formula gives exactly 3 but is not among the results below.
            Added(Repository.CreateMaterialFormulary(material)).ProductionRadius = "3";
            Repository.SaveChanges();

            // The exact one, within eps of the near one, lowers the deviation, so the combination
            // (0.3 off) is no longer within eps of the best.
            var found = Queries.GetBestProductionRadiusFormulas("F6Best", 2, 90, 3, 0.2, UnitSystemFlags.Metric, out var deviation);

            // With thickness 2 and angle 90, the machine formulas give 2, 3.15, 3 and no value,
            // and the combination gives 3.3. Against the target 3 the exact formula is off by 0,
            // the near one by 0.15, which is within eps 0.2 of it, and the combination by 0.3,
            // which is not.
            Assert.Equal(new[] { near, best }, found);
            // The reported deviation is that of the best formula.
            Assert.Equal(0, deviation, 9);
        }
    }
}
