/*
 * Exercises the repository's write side against the shared test database. It covers per-type ID
 * counters, the added, deleted and model-changed events, validation errors that block SaveChanges,
 * cascading removal, a single default material and machine, link rows between tools and tool
 * lists, change tracking, transactions, unit-system filtering and password options. Entities come
 * from helper methods with R1 to R6 name prefixes so that tests in the "Database" collection do
 * not collide. Results are checked both through the repository and through raw SQL counts and
 * scalars on the fixture. RecreateInMemory drops the tracked objects and reloads them from the
 * database, which shows what was actually stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Events;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class RepositoryTests
    {
        /// <summary>
        /// The exact message of the InvalidOperationException that SaveChanges throws while a
        /// tracked entity reports a validation error.
        /// </summary>
        private const string SaveRefused = "Elements with errors! Saving aborted.";

        private readonly DatabaseFixture fixture;

        public RepositoryTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        private IRepository Repository => fixture.Repository;

        /// <summary>
        /// Reads the stored ID counter of one entity type; after a save it equals the highest Id
        /// handed out for that type, as the first test checks.
        /// </summary>
        private long Counter(string typeName) => fixture.Count("SELECT Counter FROM IDCounters WHERE TypeName = @p0", typeName);

        /// <summary>
        /// IDataErrorInfo.Error holds the entity-level message; an empty string means no error.
        /// </summary>
        private static string Error(object entity) => ((IDataErrorInfo)entity).Error;

        private static IEnumerable<int> Ids(IEnumerable<ISheetMetalData> entities) => entities.Select(entity => entity.Id);

        /// <summary>
        /// Adds the entity and returns it, so creating and adding fit in one expression.
        /// </summary>
        private static T Added<T>(IRepository repository, T entity) where T : class, ISheetMetalData
        {
            repository.Add(entity);
            return entity;
        }

        private IMaterial NewMaterial(string name)
        {
            var material = Repository.CreateMaterial(name);
            // A non-zero density is set because a density of 0 makes the material report an error,
            // which would refuse every save.
            material.Density = 7.85;
            return Added(Repository, material);
        }

        private ISheet NewSheet(string name, IMaterial material, UnitSystemFlags unitSystem = UnitSystemFlags.Both)
        {
            // Thickness 2 is valid; the sheet also needs its Material, otherwise it reports an
            // error.
            var sheet = Repository.CreateSheet(name, 2);
            sheet.Material = material;
            sheet.AllowedUnitSystem = unitSystem;
            return Added(Repository, sheet);
        }

        [Fact]
        public void AddAndSaveCountsIdsPerTypePublishesEventsAndKeepsLinksAfterReopen()
        {
            var repository = Repository;
            var addedMaterials = new List<IMaterial>();
            var addedSheets = new List<ISheet>();
            var changes = 0;
            // The handlers collect the published items; the assertions filter by name because the
            // same fixture events can also carry other tests' entities.
            fixture.Events.GetEvent<ItemAddedEvent<IMaterial>>().Subscribe(addedMaterials.Add);
            fixture.Events.GetEvent<ItemAddedEvent<ISheet>>().Subscribe(addedSheets.Add);
            fixture.Events.GetEvent<DataModelChangedEvent>().Subscribe(args => changes++);

            var material = NewMaterial("R1Material");
            var sheet = NewSheet("R1Sheet", material);
            var dieGroup = Added(repository, repository.CreateToolDieGroup("R1DieGroup"));
            var pistonGroup = Added(repository, repository.CreateToolPistonGroup("R1PistonGroup"));
            var die = repository.CreateToolDie("R1Die");
            die.ToolDieGroup = dieGroup;
            repository.Add(die);
            var piston = repository.CreateToolPiston("R1Piston");
            piston.ToolPistonGroup = pistonGroup;
            repository.Add(piston);
            var machine = Added(repository, repository.CreateMachine("R1Machine"));
            var toolList = Added(repository, repository.CreateToolList("R1ToolList"));
            var second = NewMaterial("R1Material2");

            Assert.Equal(new[] { material, second }, addedMaterials.Where(m => m.Name.StartsWith("R1")));
            Assert.Equal(new[] { sheet }, addedSheets.Where(s => s.Name == "R1Sheet"));
            // Ids are counted per type: the second material gets the Id right after the first,
            // regardless of the sheets and tools created in between.
            Assert.Equal(material.Id + 1, second.Id);
            // Adding alone publishes no DataModelChangedEvent; exactly one follows SaveChanges.
            Assert.Equal(0, changes);
            repository.SaveChanges();
            Assert.Equal(1, changes);
            Assert.Equal(second.Id, Counter("Material"));
            Assert.Equal(sheet.Id, Counter("Sheet"));
            // Creating a machine also creates its own tool list, which takes the tool-list Id just
            // before the explicitly created one.
            Assert.Equal(machine.ToolList.Id + 1, toolList.Id);
            Assert.Equal(toolList.Id, Counter("ToolList"));
            // The options entity exists once, with Id 1.
            Assert.Equal(1, repository.GetOptions().Id);

            // After the reopen, the next material continues from the stored counter instead of
            // starting again.
            repository.RecreateInMemory();
            var third = NewMaterial("R1Material3");
            Assert.Equal(second.Id + 1, third.Id);
            repository.SaveChanges();

            var loadedSheet = repository.GetSheets("R1Sheet").Single();
            Assert.Equal(sheet.Id, loadedSheet.Id);
            Assert.Equal("R1Material", loadedSheet.Material.Name);
            Assert.Contains(loadedSheet, loadedSheet.Material.Sheets);
            Assert.Equal("R1DieGroup", repository.GetToolDies("R1Die").Single().ToolDieGroup.Name);
            Assert.Equal("R1PistonGroup", repository.GetToolPistons("R1Piston").Single().ToolPistonGroup.Name);
            // The machine's tool list is named after the machine.
            Assert.Equal("Werkzeugliste von R1Machine", repository.GetMachines("R1Machine").Single().ToolList.Name);
            Assert.Single(repository.GetToolLists(), list => list.Name == "R1ToolList");
        }

        [Fact]
        public void SaveIsRefusedWhileAnEntityHasAnErrorAndWritesNothing()
        {
            var repository = Repository;
            var changes = 0;
            fixture.Events.GetEvent<DataModelChangedEvent>().Subscribe(args => changes++);
            try
            {
                var material = NewMaterial("R2Material");
                // Thickness 0 and no material give the sheet two errors, so the save below must be
                // refused.
                var sheet = Repository.CreateSheet("R2Sheet", 0);
                repository.Add(sheet);
                Assert.Equal("Werkstoffverweis darf nicht leer sein!", ((IDataErrorInfo)sheet)["Material"]);
                Assert.Equal("Der Wert muss größer als 0 sein.", ((IDataErrorInfo)sheet)["Thickness"]);

                var refused = Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());
                Assert.Equal(SaveRefused, refused.Message);
                // A refused save writes nothing, not even the valid material added before the
                // invalid sheet.
                Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM Materials WHERE Name = @p0", "R2Material"));

                sheet.Material = material;
                // Fixing one of the two errors is not enough.
                Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());
                sheet.Thickness = 1;
                Assert.Equal(string.Empty, Error(sheet));
                // A negative thickness is an error just like zero.
                sheet.Thickness = -1;
                Assert.NotEmpty(((IDataErrorInfo)sheet)["Thickness"]);
                Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());

                sheet.Thickness = 1.5;
                // An error on another entity, the material, also blocks saving the now valid
                // sheet.
                material.Density = 0;
                Assert.NotEmpty(((IDataErrorInfo)material)["Density"]);
                // With one failing property, Error equals that property's message.
                Assert.Equal(((IDataErrorInfo)material)["Density"], Error(material));
                Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());
                Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM Sheets WHERE Name = @p0", "R2Sheet"));

                material.Density = 2.7;
                Assert.Equal(string.Empty, Error(material));
                var machine = Added(repository, repository.CreateMachine("R2Machine"));
                var toolList = machine.ToolList;
                // A machine without a tool list is invalid; the original list is kept so it can be
                // put back.
                machine.ToolList = null;
                Assert.Equal("Die Werkzeugliste der Maschine 'R2Machine' muss vorhanden sein.", Error(machine));
                Assert.Throws<InvalidOperationException>(() => repository.SaveChanges());
                // None of the refused saves published a change event.
                Assert.Equal(0, changes);

                machine.ToolList = toolList;
                Assert.Equal(string.Empty, Error(machine));
                repository.SaveChanges();
                Assert.Equal(1, changes);
                // Only now are the sheet, with its last thickness of 1.5, and the machine stored.
                Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Sheets WHERE Name = @p0 AND Thickness = @p1", "R2Sheet", 1.5));
                Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Machines WHERE Name = @p0 AND ToolListId = @p1", "R2Machine", toolList.Id));
                repository.RecreateInMemory();
                Assert.Equal(string.Empty, Error(repository.GetSheets("R2Sheet").Single()));
            }
            finally
            {
                // Reloading discards any unsaved invalid entity left behind by a failed assertion,
                // so it cannot block the saves of later tests.
                repository.RecreateInMemory();
            }
        }

        [Fact]
        public void RemoveDeletesWithTheModelsCascades()
        {
            var repository = Repository;
            var deleted = new List<IMaterial>();
            fixture.Events.GetEvent<ItemDeletedEvent<IMaterial>>().Subscribe(deleted.Add);
            var material = NewMaterial("R3Material");
            var sheet = NewSheet("R3Sheet", material);
            var machine = Added(repository, repository.CreateMachine("R3Machine"));
            // A machine bending with its shortening, and a tool group bending, all hang off the
            // sheet, so removing the material must reach them too.
            var machineBending = Added(repository, repository.CreateMachineBending(machine, sheet));
            Added(repository, repository.CreateMachineBendingShortening(machineBending, 90, 1, 2));
            var dieGroup = Added(repository, repository.CreateToolDieGroup("R3DieGroup"));
            var pistonGroup = Added(repository, repository.CreateToolPistonGroup("R3PistonGroup"));
            var groupBending = Added(repository, repository.CreateToolGroupBending(dieGroup, pistonGroup, sheet));
            var die = Added(repository, repository.CreateToolDie("R3Die"));
            // Putting the die in the machine's tool list creates a combination row, which removing
            // the die must delete.
            machine.ToolList.ToolDies.Add(die);
            repository.SaveChanges();

            repository.Remove(material);
            repository.Remove(die);
            // The deleted event is published on Remove, before SaveChanges.
            Assert.Equal(new[] { material }, deleted);
            repository.SaveChanges();

            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM Materials WHERE Id = @p0", material.Id));
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM Sheets WHERE Id = @p0", sheet.Id));
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM MachineBendings WHERE Id = @p0", machineBending.Id));
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM MachineBendingShortenings WHERE MachineBendingId = @p0", machineBending.Id));
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM ToolGroupBendings WHERE Id = @p0", groupBending.Id));
            Assert.Empty(repository.GetSheets("R3Sheet"));
            // The in-memory machine's bendings are emptied as well, while the machine itself
            // stays.
            Assert.Empty(machine.MachineBendings);
            Assert.Single(repository.GetMachines("R3Machine"));
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM ToolDieToolListCombinations WHERE ToolDieId = @p0", die.Id));
            Assert.Empty(machine.ToolList.ToolDies);
            // With the die gone the tool list is empty, and the bend type is Type2, the value an
            // empty list gives.
            Assert.Equal(MachineBendType.Type2, machine.MachineBendType);
        }

        [Fact]
        public void SettingTheDefaultMaterialOrMachineClearsTheFormerDefault()
        {
            var repository = Repository;
            // The current defaults are remembered so the finally block can restore them.
            var formerMaterial = repository.GetMaterials().FirstOrDefault(m => m.IsDefaultMaterial);
            var formerMachine = repository.GetMachines().FirstOrDefault(m => m.IsDefaultMachine);
            var first = NewMaterial("R4Material1");
            var second = NewMaterial("R4Material2");
            var firstMachine = Added(repository, repository.CreateMachine("R4Machine1"));
            var secondMachine = Added(repository, repository.CreateMachine("R4Machine2"));
            try
            {
                first.IsDefaultMaterial = true;
                // Marking a second default clears the first at once, without a save.
                second.IsDefaultMaterial = true;
                firstMachine.IsDefaultMachine = true;
                secondMachine.IsDefaultMachine = true;

                Assert.False(first.IsDefaultMaterial);
                Assert.True(second.IsDefaultMaterial);
                Assert.False(firstMachine.IsDefaultMachine);
                Assert.True(secondMachine.IsDefaultMachine);
                Assert.Single(repository.GetMaterials(), m => m.IsDefaultMaterial);
                Assert.Single(repository.GetMachines(), m => m.IsDefaultMachine);
            }
            finally
            {
                // The test's defaults are cleared before the former ones are restored, so exactly
                // the old state remains.
                second.IsDefaultMaterial = false;
                secondMachine.IsDefaultMachine = false;
                if (formerMaterial != null)
                {
                    formerMaterial.IsDefaultMaterial = true;
                }

                if (formerMachine != null)
                {
                    formerMachine.IsDefaultMachine = true;
                }

                repository.SaveChanges();
            }
        }

        [Fact]
        public void ToolsInAMachinesToolListAreStoredAsCombinationsAndSetItsBendType()
        {
            var repository = Repository;
            var machine = Added(repository, repository.CreateMachine("R5Machine"));
            var die = Added(repository, repository.CreateToolDie("R5Die"));
            var piston = Added(repository, repository.CreateToolPiston("R5Piston"));
            // A new machine with an empty tool list starts as Type2.
            Assert.Equal(MachineBendType.Type2, machine.MachineBendType);

            machine.ToolList.ToolDies.Add(die);
            machine.ToolList.ToolPistons.Add(piston);
            // With tools in the list, the bend type becomes Type1.
            Assert.Equal(MachineBendType.Type1, machine.MachineBendType);
            // The link is two-sided: the die's ToolLists contains the list it was added to.
            Assert.Contains(machine.ToolList, die.ToolLists);
            repository.SaveChanges();
            var listId = machine.ToolList.Id;
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM ToolDieToolListCombinations WHERE ToolDieId = @p0 AND ToolListId = @p1", die.Id, listId));
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM ToolPistonToolListCombinations WHERE ToolPistonId = @p0 AND ToolListId = @p1", piston.Id, listId));

            repository.RecreateInMemory();
            machine = repository.GetMachines("R5Machine").Single();
            Assert.Equal(new[] { "R5Die" }, machine.ToolList.ToolDies.Select(d => d.Name));
            Assert.Equal(new[] { "R5Piston" }, machine.ToolList.ToolPistons.Select(p => p.Name));
            Assert.Equal(MachineBendType.Type1, machine.MachineBendType);

            machine.ToolList.ToolDies.Remove(machine.ToolList.ToolDies.Single());
            repository.SaveChanges();
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM ToolDieToolListCombinations WHERE ToolListId = @p0", listId));
            // While the piston is still listed, the type stays Type1; it returns to Type2 only
            // once the list is empty.
            Assert.Equal(MachineBendType.Type1, machine.MachineBendType);
            machine.ToolList.ToolPistons.Remove(machine.ToolList.ToolPistons.Single());
            repository.SaveChanges();
            Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM ToolPistonToolListCombinations WHERE ToolListId = @p0", listId));
            Assert.Equal(MachineBendType.Type2, machine.MachineBendType);
            // Removing a die from a list deletes only the link, not the die.
            Assert.Single(repository.GetToolDies("R5Die"));
        }

        [Fact]
        public void ToolsOrToolListsClearedOrReplacedByIndexLeaveNoCombinationsBehind()
        {
            var repository = Repository;
            var list = Added(repository, repository.CreateToolList("R5List"));
            var secondList = Added(repository, repository.CreateToolList("R5SecondList"));
            var dies = new[] { Added(repository, repository.CreateToolDie("R5FirstDie")), Added(repository, repository.CreateToolDie("R5OtherDie")) };
            var pistons = new[] { Added(repository, repository.CreateToolPiston("R5FirstPiston")), Added(repository, repository.CreateToolPiston("R5OtherPiston")) };
            list.ToolDies.Add(dies[0]);
            list.ToolPistons.Add(pistons[0]);
            repository.SaveChanges();
            // GROUP_CONCAT joins the linked tool Ids with commas and IFNULL turns no rows into an
            // empty string, so one string comparison checks which links exist and how many.
            string DieLinks(int listId) => fixture.Scalar("SELECT IFNULL(GROUP_CONCAT(ToolDieId), '') FROM ToolDieToolListCombinations WHERE ToolListId = @p0", listId).ToString();
            string PistonLinks(int listId) => fixture.Scalar("SELECT IFNULL(GROUP_CONCAT(ToolPistonId), '') FROM ToolPistonToolListCombinations WHERE ToolListId = @p0", listId).ToString();

            // Replacing by index must remove the old link row and add one for the new tool.
            list.ToolDies[0] = dies[1];
            list.ToolPistons[0] = pistons[1];
            repository.SaveChanges();
            Assert.Equal(dies[1].Id.ToString(), DieLinks(list.Id));
            Assert.Equal(pistons[1].Id.ToString(), PistonLinks(list.Id));
            // The replaced die loses its back-reference to the list as well.
            Assert.Empty(dies[0].ToolLists);
            Assert.Equal(new[] { list }, pistons[1].ToolLists);

            list.ToolDies.Clear();
            list.ToolPistons.Clear();
            repository.SaveChanges();
            Assert.Equal(string.Empty, DieLinks(list.Id) + PistonLinks(list.Id));
            Assert.Empty(dies[1].ToolLists);

            // The same from the tools' side.
            dies[0].ToolLists.Add(list);
            pistons[0].ToolLists.Add(list);
            // Replacing by index on the tool side moves the link from the first list to the
            // second.
            dies[0].ToolLists[0] = secondList;
            pistons[0].ToolLists[0] = secondList;
            repository.SaveChanges();
            Assert.Equal(string.Empty, DieLinks(list.Id) + PistonLinks(list.Id));
            // Both link strings are joined with a slash so one assertion covers both tables.
            Assert.Equal(dies[0].Id + "/" + pistons[0].Id, DieLinks(secondList.Id) + "/" + PistonLinks(secondList.Id));
            Assert.Empty(list.ToolDies);

            dies[0].ToolLists.Clear();
            pistons[0].ToolLists.Clear();
            repository.SaveChanges();
            Assert.Equal(string.Empty, DieLinks(secondList.Id) + PistonLinks(secondList.Id));
            Assert.Empty(secondList.ToolPistons);

            // A machine added through a list's Machines after a garbage collection still gets that list.
            var thirdList = Added(repository, repository.CreateToolList("R5ThirdList"));
            var machine = Added(repository, repository.CreateMachine("R5ListMachine"));
            GC.Collect();
            GC.WaitForPendingFinalizers();
            thirdList.Machines.Add(machine);
            Assert.Same(thirdList, machine.ToolList);
        }

        [Fact]
        public void HasChangesAndLoadEntityFollowTheTrackedState()
        {
            var repository = Repository;
            var material = repository.CreateMaterial("R6Material");
            // A created entity counts as changed even before it is added.
            Assert.True(repository.HasChanges(material));
            repository.Add(material);
            Assert.True(repository.HasChanges(material));
            repository.SaveChanges();
            // Saving clears the changed state; editing a property sets it again.
            Assert.False(repository.HasChanges(material));
            material.Density = 1;
            Assert.True(repository.HasChanges(material));
            repository.SaveChanges();

            // With automatic detection off, HasChanges does not see the property change, yet the
            // save below is still expected to write it, as the Density check shows.
            repository.AutoDetectChangesEnabled = false;
            try
            {
                material.Density = 2;
                Assert.False(repository.HasChanges(material));
                repository.SaveChanges();
            }
            finally
            {
                repository.AutoDetectChangesEnabled = true;
            }

            // The stored density comes back from the scalar query as a long, 2L, not a double.
            Assert.Equal(2L, fixture.Scalar("SELECT Density FROM Materials WHERE Id = @p0", material.Id));
            repository.RecreateInMemory();
            // LoadEntity maps a stale object to the instance tracked after the reopen; an entity
            // that was never saved makes it throw ApplicationException.
            var loaded = repository.LoadEntity(material);
            Assert.NotSame(material, loaded);
            Assert.Same(repository.GetMaterials("R6Material").Single(), loaded);
            Assert.Throws<ApplicationException>(() => repository.LoadEntity(repository.CreateMaterial("R6Unsaved")));
        }

        [Fact]
        public void DoTransactionSavesOnTrueAndRollsBackOnFalseOrAnException()
        {
            var repository = Repository;
            try
            {
                // Returning true commits: the material is stored and no longer has pending
                // changes.
                Assert.True(repository.DoTransaction(() => { NewMaterial("R6Committed"); return true; }));
                Assert.False(repository.HasChanges(repository.GetMaterials("R6Committed").Single()));
                Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Materials WHERE Name = @p0", "R6Committed"));

                // Returning false rolls back even a SaveChanges made inside the delegate, and
                // DoTransaction returns false.
                Assert.False(repository.DoTransaction(() => { NewMaterial("R6False"); repository.SaveChanges(); return false; }));
                // An exception in the delegate is not rethrown; the work is rolled back and false
                // is returned.
                Assert.False(repository.DoTransaction(() => { NewMaterial("R6Thrown"); repository.SaveChanges(); throw new InvalidOperationException(); }));
                // A sheet without a material is invalid, so the delegate's true still gives false.
                Assert.False(repository.DoTransaction(() => { repository.Add(repository.CreateSheet("R6Invalid", 1)); return true; }));
                Assert.Equal(0, fixture.Count("SELECT COUNT(*) FROM Materials WHERE Name IN (@p0, @p1)", "R6False", "R6Thrown"));
            }
            finally
            {
                // Reloading drops the invalid sheet and the rolled-back materials still held in
                // memory.
                repository.RecreateInMemory();
            }
        }

        [Fact]
        public void AllowedUnitSystemFiltersSheetsFormulasAndBendings()
        {
            var repository = Repository;
            var former = repository.AllowedUnitSystem;
            var material = NewMaterial("R6UnitMaterial");
            var machine = Added(repository, repository.CreateMachine("R6UnitMachine"));
            // One sheet for each unit-system setting, all of the same material.
            var metric = NewSheet("R6Metric", material, UnitSystemFlags.Metric);
            var inch = NewSheet("R6Inch", material, UnitSystemFlags.Inch);
            var both = NewSheet("R6Both", material, UnitSystemFlags.Both);
            var metricBending = Added(repository, repository.CreateMachineBending(machine, metric));
            var inchBending = Added(repository, repository.CreateMachineBending(machine, inch));
            var inchGroupBending = Added(repository, repository.CreateToolGroupBending(null, null, inch));
            var metricFormula = repository.CreateFormulary();
            // Each formulary is tied to the material for one unit system; the out value is
            // discarded.
            metricFormula.TryAssignToMaterial(material, UnitSystemFlags.Metric, out _);
            repository.Add(metricFormula);
            var inchFormula = repository.CreateFormulary();
            inchFormula.TryAssignToMaterial(material, UnitSystemFlags.Inch, out _);
            repository.Add(inchFormula);
            repository.SaveChanges();
            try
            {
                // Metric hides inch-only sheets, formularies and bendings, but keeps sheets
                // allowed for both systems.
                repository.AllowedUnitSystem = UnitSystemFlags.Metric;
                Assert.Contains(metric, repository.GetSheets());
                Assert.Contains(both, repository.GetSheets());
                Assert.DoesNotContain(inch, repository.GetSheets());
                Assert.Contains(metricFormula.Id, Ids(repository.GetFormularies()));
                Assert.DoesNotContain(inchFormula.Id, Ids(repository.GetMaterialFormularies()));
                Assert.Contains(metricBending.Id, Ids(repository.GetMachineBendings()));
                Assert.DoesNotContain(inchBending.Id, Ids(repository.GetMachineBendings()));
                Assert.DoesNotContain(inchGroupBending.Id, Ids(repository.GetToolGroupBendings()));
                // A new sheet takes the repository's current unit system.
                Assert.Equal(UnitSystemFlags.Metric, repository.CreateSheet("R6New", 1).AllowedUnitSystem);

                // The setting is stored, so it survives the reopen.
                repository.RecreateInMemory();
                Assert.Equal(UnitSystemFlags.Metric, repository.AllowedUnitSystem);
                Assert.DoesNotContain(inch.Id, Ids(repository.GetSheets()));

                repository.AllowedUnitSystem = UnitSystemFlags.Both;
                Assert.Contains(inch, repository.GetSheets());
                Assert.Contains(inchFormula.Id, Ids(repository.GetFormularies()));
                Assert.Contains(inchGroupBending.Id, Ids(repository.GetToolGroupBendings()));
            }
            finally
            {
                // Restores the shared setting for later tests in the collection.
                repository.AllowedUnitSystem = former;
            }
        }

        [Fact]
        public void PasswordOptionsAreStoredEncryptedAndReadBackAfterReopen()
        {
            var repository = Repository;
            try
            {
                // TryAssignPasswordOptions returns true when it accepts the settings.
                Assert.True(repository.GetOptions().TryAssignPasswordOptions(true, "secret"));
                repository.SaveChanges();
                // The stored value must be non-empty and must not contain the plain password.
                var stored = (string)fixture.Scalar("SELECT Password FROM Options");
                Assert.False(string.IsNullOrEmpty(stored));
                Assert.DoesNotContain("secret", stored);

                repository.RecreateInMemory();
                var options = repository.GetOptions();
                Assert.Equal("secret", options.Password);
                Assert.True(options.UsingPassword);
                // Turning the password on with an empty password is refused and leaves the
                // previous settings as they were.
                Assert.False(options.TryAssignPasswordOptions(true, string.Empty));
                Assert.Equal("secret", options.Password);
                Assert.True(options.UsingPassword);

                var second = new Options();
                repository.Add(second);
                // Two options entities make GetOptions throw; removing the extra one brings back
                // the single instance.
                Assert.Throws<ApplicationException>(() => repository.GetOptions());
                repository.Remove(second);
                Assert.Same(options, repository.GetOptions());
            }
            finally
            {
                // Turning the password off clears the stored password and UsingPassword, as the
                // checks after the block show.
                Assert.True(repository.GetOptions().TryAssignPasswordOptions(false, "other"));
                repository.SaveChanges();
            }

            Assert.Equal(string.Empty, repository.GetOptions().Password);
            Assert.False(repository.GetOptions().UsingPassword);
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Options WHERE UsingPassword = @p0", false));
        }
    }
}
