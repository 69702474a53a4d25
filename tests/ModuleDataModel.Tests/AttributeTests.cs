/*
 * Checks attribute definitions against the database fixture that every test of the "Database"
 * collection shares. A coating override on a sheet is stored as one AttributeValues row, read back
 * after RecreateInMemory, and removed again when set back to its default. User-defined attributes
 * attach only to sheets and take only values of their default's type, and bitmask enum values map
 * to display names. The distinct "Q5…" names keep each test's rows apart in that shared store.
 */
using System;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Xunit;

namespace ModuleDataModel.Tests
{
    [Collection("Database")]
    public class AttributeTests
    {
        private readonly DatabaseFixture fixture;

        public AttributeTests(DatabaseFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Saves a material named name + "Mat" and a sheet of thickness 1 on it, so the sheet has a
        /// stored Id that ValueRows can query by.
        /// </summary>
        private ISheet AddSheet(string name)
        {
            var repository = fixture.Repository;
            var material = repository.CreateMaterial(name + "Mat");
            var sheet = repository.CreateSheet(name, 1);
            sheet.Material = material;
            repository.Add(material);
            repository.Add(sheet);
            repository.SaveChanges();
            return sheet;
        }

        private long ValueRows(ISheet sheet)
        {
            // Counts the stored override rows with raw SQL instead of through the repository, so
            // the assertions see what reached the database.
            return fixture.Count("SELECT COUNT(*) FROM AttributeValues WHERE SheetId = @p0", sheet.Id);
        }

        [Fact]
        public void SheetAttributeOverrideIsStoredUntilSetBackToTheDefault()
        {
            var repository = fixture.Repository;
            var sheet = AddSheet("Q5AttrSheet");
            var coating = repository.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating);
            Assert.Equal(Coating.None, coating.GetValue(sheet));

            // ZI differs from the default None, so after SaveChanges exactly one row holds it.
            Assert.True(coating.TrySetValue(Coating.ZI, sheet));
            repository.SaveChanges();
            Assert.Equal(1, ValueRows(sheet));
            // The sheet and the definition are fetched again after RecreateInMemory, so the
            // following reads use what was loaded, not the objects held before.
            repository.RecreateInMemory();

            sheet = repository.GetSheets("Q5AttrSheet").Single();
            coating = repository.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating);
            Assert.Equal(Coating.ZI, coating.GetValue(sheet));
            // An attribute never set on this sheet reads as its default, here false.
            Assert.Equal(false, repository.GetAttributeDefinition(MelradexAttributeDefinitionType.IsGraphicalSurfaceScratchfree).GetValue(sheet));

            // Setting the value equal to the default deletes the row instead of storing the
            // default, so the count falls from 1 to 0.
            Assert.True(coating.TrySetValue(Coating.None, sheet));
            repository.SaveChanges();
            Assert.Equal(0, ValueRows(sheet));
            repository.RecreateInMemory();
            Assert.Equal(Coating.None, repository.GetAttributeDefinition(MelradexAttributeDefinitionType.Coating).GetValue(repository.GetSheets("Q5AttrSheet").Single()));
        }

        [Fact]
        public void UserAttributesBelongToSheetsAndValuesMustHaveTheDefaultsType()
        {
            var repository = fixture.Repository;
            var sheet = AddSheet("Q5UserAttrSheet");
            var foil = repository.GetAttributeDefinition(MelradexAttributeDefinitionType.FoilType);
            // FoilType rejects both a Coating value and a plain int: TrySetValue returns false and
            // the value stays FoilType.None.
            Assert.False(foil.TrySetValue(Coating.ZE, sheet));
            Assert.False(foil.TrySetValue(1, sheet));
            Assert.Equal(FoilType.None, foil.GetValue(sheet));

            // A definition may attach only to sheets: asking for one on Material throws, while
            // Sheet gives a non-Melradex definition with default 3.
            Assert.Throws<InvalidOperationException>(() => repository.CreateAttributeDefinition("Q5MaterialAttr", 1, typeof(Material)));
            var grade = repository.CreateAttributeDefinition("Q5Grade", 3, typeof(Sheet));
            Assert.False(grade.IsMelradexAttributeDefinition);
            Assert.True(grade.IsAttachedToSheet);
            repository.Add(grade);
            Assert.True(grade.TrySetValue(5, sheet));
            repository.SaveChanges();
            repository.RecreateInMemory();

            sheet = repository.GetSheets("Q5UserAttrSheet").Single();
            // After the reload the user definition is found among the sheet's definitions by name;
            // its stored 5 and its default 3 survive, and the same list holds exactly 3 Melradex
            // definitions.
            var definitions = sheet.GetAllAttributeDefinitions();
            grade = definitions.Single(definition => definition.Name == "Q5Grade");
            Assert.Equal(5, grade.GetValue(sheet));
            Assert.Equal(3, grade.DefaultValue);
            Assert.Equal(3, definitions.Count(definition => definition.IsMelradexAttributeDefinition));
        }

        [Fact]
        public void BitmaskValuesHaveNamesAndUnknownValuesSaySo()
        {
            var query = fixture.SheetMetalInterface;
            // Enum.GetValues lists values in ascending numeric order, so each expected name lines
            // up with its value in that order.
            Assert.Equal(new[] { "Keine", "Elektrolytisch Verzinkt", "Feuerverzinkt", "Verzinkt", "Geprimert", "Verzundert" }, Enum.GetValues<Coating>().Select(value => query.GetNameForBitmaskValue(value)));
            Assert.Equal(
                new[] { "Keine", "Einseitig, Laserbar", "Beidseitig, Laserbar", "Einseitig, Abdampfen", "Beidseitig, Abdampfen", "Einseitig, Punkten", "Beidseitig, Punkten" },
                Enum.GetValues<FoilType>().Select(value => query.GetNameForBitmaskValue(value)));
            // 64 and 128 are not defined values of their enums, so the name is a message carrying
            // the number and the attribute's display name.
            Assert.Equal("Unbekannter Wert '64' für die 'Oberflächenvergütung'", query.GetNameForBitmaskValue((Coating)64));
            Assert.Equal("Unbekannter Wert '128' für die 'Folienart'", query.GetNameForBitmaskValue((FoilType)128));
        }
    }
}
