/*
 * These tests check how a database-backed repository starts, reopens and rebuilds. The repository
 * comes from a DatabaseFixture that every class in the "Database" xUnit collection shares. Results
 * are read back through the repository, through fixture.SheetMetalInterface and through raw SQL
 * counts from fixture.Count, so both the in-memory view and the stored rows are checked. Each test
 * uses its own "Start…" material names so that data left by other tests does not change its
 * counts.
 */
using System.IO;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class StartTests
    {
        private readonly DatabaseFixture fixture;

        public StartTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void FirstStartCreatesFolderAndDatabaseWithOptionsAndBuiltInAttributes()
        {
            Assert.True(File.Exists(fixture.DatabaseFile));
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Options"));
            // The values 1, 2 and 3 bind in order to @p0, @p1 and @p2, so the query counts every
            // attribute definition that has one of those three type codes.
            Assert.Equal(3, fixture.Count("SELECT COUNT(*) FROM AttributeDefinitions WHERE MelradexAttributeDefinitionType IN (@p0, @p1, @p2)", 1, 2, 3));
            Assert.NotNull(fixture.Repository.GetOptions());
            foreach (var type in new[] { MelradexAttributeDefinitionType.Coating, MelradexAttributeDefinitionType.FoilType, MelradexAttributeDefinitionType.IsGraphicalSurfaceScratchfree })
            {
                Assert.True(fixture.Repository.GetAttributeDefinition(type).IsMelradexAttributeDefinition);
            }
        }

        [Fact]
        public void ReopenKeepsSavedDataAndDropsUnsavedChanges()
        {
            var repository = fixture.Repository;
            var saved = repository.CreateMaterial("StartSaved");
            repository.Add(saved);
            repository.SaveChanges();
            // The migration history count is taken after the save, so the check after reopening
            // shows that the reopen added no migration rows.
            var history = fixture.Count("SELECT COUNT(*) FROM __MigrationHistory");

            repository.Add(repository.CreateMaterial("StartUnsaved"));
            // This material was added but never saved, so it must be gone after the in-memory
            // reload, while the saved one is found through both access paths.
            repository.RecreateInMemory();

            Assert.Single(repository.GetMaterials("StartSaved"));
            Assert.Single(fixture.SheetMetalInterface.GetMaterials("StartSaved"));
            Assert.Empty(repository.GetMaterials("StartUnsaved"));
            Assert.Equal(history, fixture.Count("SELECT COUNT(*) FROM __MigrationHistory"));
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Options"));
        }

        [Fact]
        public void RecreateAfterDisposeRestoresTheRepository()
        {
            var repository = fixture.Repository;
            repository.Add(repository.CreateMaterial("StartBeforeDispose"));
            repository.SaveChanges();

            // Disposing first shows that RecreateInMemory can still bring the repository back to a
            // working state.
            repository.Dispose();
            repository.RecreateInMemory();
            Assert.Single(repository.GetMaterials("StartBeforeDispose"));
            Assert.Single(fixture.SheetMetalInterface.GetMaterials("StartBeforeDispose"));

            repository.Dispose();
            // RecreateRepository wipes stored materials, but a single Options row must remain
            // afterwards.
            repository.RecreateRepository();
            Assert.Empty(repository.GetMaterials("StartBeforeDispose"));
            Assert.NotNull(repository.GetOptions());
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Options"));
        }

        [Fact]
        public void RecreateRepositoryRebuildsTheDatabaseAndKeepsTheOptions()
        {
            var repository = fixture.Repository;
            // The password options must survive the rebuild below, while the material saved with
            // them is discarded.
            Assert.True(repository.GetOptions().TryAssignPasswordOptions(true, "secret"));
            repository.Add(repository.CreateMaterial("StartBeforeRebuild"));
            repository.SaveChanges();

            repository.RecreateRepository();

            Assert.Empty(repository.GetMaterials("StartBeforeRebuild"));
            Assert.Equal("secret", repository.GetOptions().Password);
            Assert.True(repository.GetOptions().UsingPassword);
            Assert.Equal(1, fixture.Count("SELECT COUNT(*) FROM Options"));
            Assert.NotNull(repository.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating));
            // The password is cleared and saved again so that later tests on the shared fixture
            // start without one.
            Assert.True(fixture.Repository.GetOptions().TryAssignPasswordOptions(false, string.Empty));
            repository.SaveChanges();
        }
    }
}
