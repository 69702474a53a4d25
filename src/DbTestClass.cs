/*
 * Fills a BaseDbContext with fixed sample data for debugging. Each CreateDebugDummy method matches
 * the CreateDbEntities delegate and only creates and adds entities; CreateDebugDummyEntityData
 * runs one of them and then calls SaveChanges. The context is passed by ref through every call, so
 * all methods act on the caller's variable. Some methods build everything from scratch. The sheet,
 * machine bending and tool group bending methods instead read existing materials, sheets, machines
 * or groups back through the context's Get methods, so their result depends on what those methods
 * return at that point.
 */
using System;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel
{
    /// <summary>
    /// Holds only static members; every data method shares the CreateDbEntities signature so it can
    /// be handed to CreateDebugDummyEntityData.
    /// </summary>
    class DbTestClass
    {
        /// <summary>
        /// Because the context is passed by ref, a callback may reassign it, and the caller's
        /// variable then refers to the new context.
        /// </summary>
        internal delegate void CreateDbEntities(ref BaseDbContext repository) ;

        /// <summary>
        /// Runs one data-creation callback and then persists whatever it added in a single
        /// SaveChanges call.
        /// </summary>
        internal static void CreateDebugDummyEntityData(ref BaseDbContext repository, CreateDbEntities createDbEntities)
        {
            // Checked before anything runs, so a null callback adds and saves nothing.
            if(createDbEntities == null) throw new ArgumentNullException(nameof(createDbEntities));

            // The callback runs first, and SaveChanges then acts on the context as it stands
            // afterwards, including a reassigned one. If the callback throws, SaveChanges is not
            // reached.
            createDbEntities(ref repository);

            // Save data
            repository.SaveChanges();
        }

        internal static void CreateDebugDummyMaterialData(ref BaseDbContext repository)
        {

            // Add some material definitions
            var numberOfMaterialDefinitions = 20;
            // Creates twenty materials named Material0 to Material19.
            var materials = new IMaterial[numberOfMaterialDefinitions];
            for (var i = 0; i < materials.Length; i++)
            {
                var name = $"Material{i}";
                materials[i] = repository.CreateMaterial(name);
                // Density rises by 0.001 per index, so Material19 gets 1.0 + 19 * 0.001 = 1.019.
                materials[i].Density = 1.0 + (i * 0.001);
                repository.Add<IMaterial>(materials[i]);
                // The name already passed to CreateMaterial is set once more after Add, with the
                // same value.
                materials[i].Name = name;
            }
        }
       
        internal static void CreateDebugDummySheetData(ref BaseDbContext repository)
        {

            // Add some Sheets defintions
            var numberOfSheetDefinitions = 10;
            var sheets = new ISheet[numberOfSheetDefinitions];
            var i = 0;
            // Only the first material is reached before the loop, so sheets 0 to 3 all share it.
            var enumMaterial = repository.GetMaterials().GetEnumerator();
            enumMaterial.MoveNext();
            for (i = 0; i < sheets.Length; i++)
            {
                // The second argument rises by 0.001 per index, from 1.0 for Sheet0 to 1.009 for
                // Sheet9.
                sheets[i] = repository.CreateSheet($"Sheet{i}", 1.0 + i * 0.001);
                // Indices 4, 5 and 6 each advance the enumerator first, giving them the second,
                // third and fourth material; indices 7 to 9 keep the fourth. Which materials these
                // are follows the order GetMaterials yields.
                if (i >= 4 && i <= 6) { enumMaterial.MoveNext(); sheets[i].Material = enumMaterial.Current; }
                else sheets[i].Material = enumMaterial.Current;
                // With i % 4, indices 0, 4 and 8 allow only Inch, indices 1, 5 and 9 allow only
                // Metric, and 2, 3, 6 and 7 allow both, so every filtering combination
                // appears.
                switch (i % 4)
                {
                    case 0:
                        sheets[i].AllowedUnitSystem = UnitSystemFlags.Inch;
                        break;
                    case 1:
                        sheets[i].AllowedUnitSystem = UnitSystemFlags.Metric;
                        break;
                    default:
                        sheets[i].AllowedUnitSystem = UnitSystemFlags.Both;
                        break;
                }
                // Each sheet is added only after its material and unit system are set.
                repository.Add<ISheet>(sheets[i]);
            }
        }

        internal static void CreateDebugDummyToolData(ref BaseDbContext repository)
        {
            // Add some tool groups
            var toolPistonGroup1 = repository.CreateToolPistonGroup("ToolPistonGroup1");
            var toolPistonGroup2 = repository.CreateToolPistonGroup("ToolPistonGroup2");
            var toolPistonGroup3 = repository.CreateToolPistonGroup("ToolPistonGroup3");
            // Three piston groups and three die groups are created and added before any tool
            // exists.
            repository.Add(toolPistonGroup1);
            repository.Add(toolPistonGroup2);
            repository.Add(toolPistonGroup3);
            var toolDieGroup1 = repository.CreateToolDieGroup("ToolDieGroup1");
            var toolDieGroup2 = repository.CreateToolDieGroup("ToolDieGroup2");
            var toolDieGroup3 = repository.CreateToolDieGroup("ToolDieGroup3");
            repository.Add(toolDieGroup1);
            repository.Add(toolDieGroup2);
            repository.Add(toolDieGroup3);

            // Create Tools
            var toolPiston1 = repository.CreateToolPiston("ToolPiston1");
            var toolPiston2 = repository.CreateToolPiston("ToolPiston2");
            var toolPiston3 = repository.CreateToolPiston("ToolPiston3");
            var toolPiston4 = repository.CreateToolPiston("ToolPiston4");
            // Pistons are linked by setting their ToolPistonGroup, while dies are linked below by
            // adding them to the group's ToolDies collection. In both cases tool 4 goes to group 2
            // and tool 5 to group 1, tools 1 to 3 stay ungrouped, and group 3 gets no tools.
            toolPiston4.ToolPistonGroup = toolPistonGroup2;
            var toolPiston5 = repository.CreateToolPiston("ToolPiston5");
            toolPiston5.ToolPistonGroup = toolPistonGroup1;
            // A piston and a die with the same number get the same BendToolType: 1 gets Type4, 2
            // gets Type1, 3 gets Type6, 4 gets Type3 and 5 gets Type5.
            toolPiston1.ToolType = BendToolType.Type4;
            toolPiston2.ToolType = BendToolType.Type1;
            toolPiston3.ToolType = BendToolType.Type6;
            toolPiston4.ToolType = BendToolType.Type3;
            toolPiston5.ToolType = BendToolType.Type5;
            repository.Add(toolPiston1);
            repository.Add(toolPiston2);
            repository.Add(toolPiston3);
            repository.Add(toolPiston4);
            repository.Add(toolPiston5);

            var toolDie1 = repository.CreateToolDie("ToolDie1");
            var toolDie2 = repository.CreateToolDie("ToolDie2");
            var toolDie3 = repository.CreateToolDie("ToolDie3");
            var toolDie4 = repository.CreateToolDie("ToolDie4");
            // The die is put into the group's collection right after creation and before it is
            // added to the context itself.
            toolDieGroup2.ToolDies.Add(toolDie4);
            var toolDie5 = repository.CreateToolDie("ToolDie5");
            toolDieGroup1.ToolDies.Add(toolDie5);
            toolDie1.ToolType = BendToolType.Type4;
            toolDie2.ToolType = BendToolType.Type1;
            toolDie3.ToolType = BendToolType.Type6;
            toolDie4.ToolType = BendToolType.Type3;
            toolDie5.ToolType = BendToolType.Type5;
            repository.Add(toolDie1);
            repository.Add(toolDie2);
            repository.Add(toolDie3);
            repository.Add(toolDie4);
            repository.Add(toolDie5);
        }

        internal static void CreateDebugDummyMachineData(ref BaseDbContext repository)
        {
            // Create Machines
            var machine1 = repository.CreateMachine("Maschine1");
            // Three machines named Maschine1 to Maschine3, each added right after it is created.
            repository.Add(machine1);
            var machine2 = repository.CreateMachine("Maschine2");
            repository.Add(machine2);
            var machine3 = repository.CreateMachine("Maschine3");
            repository.Add(machine3);
        }

        internal static void CreateDebugDummyFormularyData(ref BaseDbContext repository)
        {
            // Loops over every declared flag value except None, so a new member added to
            // UnitSystemFlags automatically gets its own material, machine, groups and
            // formularies. A combined member, if one is declared, is visited as well.
            foreach (UnitSystemFlags unitSystem in Enum.GetValues(typeof(UnitSystemFlags)))
            {
                // None is skipped, so only the named unit systems get entities.
                if (unitSystem == UnitSystemFlags.None)
                    continue;

                // The note receives each Try call's message in turn, and the entity is added
                // afterwards whatever the call reports.
                var note = String.Empty;

                // Create Material
                var materialName = $"Material{unitSystem.ToString()}";
                // Names are a prefix plus the enum member name; for Metric they become
                // MaterialMetric, MachineMetric, ToolPistonGroupMetric and ToolDieGroupMetric.
                var material = repository.CreateMaterial(materialName);
                repository.Add(material);

                // Create Machine
                var machineName = $"Machine{unitSystem.ToString()}";
                var machine = repository.CreateMachine(machineName);
                repository.Add(machine);

                // Create ToolGroupPiston
                var toolPistonGroupName = $"ToolPistonGroup{unitSystem.ToString()}";
                var toolPistonGroup = repository.CreateToolPistonGroup(toolPistonGroupName);
                repository.Add(toolPistonGroup);

                // Create ToolGroupDie
                var toolDieGroupName = $"ToolDieGroup{unitSystem.ToString()}";
                var toolDieGroup = repository.CreateToolDieGroup(toolDieGroupName);
                repository.Add(toolDieGroup);

                // Create Material Formulary
                var materialFormulary = repository.CreateMaterialFormulary(material);
                // Each formulary is created for its entities and then assigned with those same
                // entities and the current unit system. Every unit system therefore gets one
                // material, one machine and one tool group combination formulary.
                materialFormulary.TryAssignToMaterial(material, unitSystem, out note);
                repository.Add(materialFormulary);

                // Create Machine Formulary
                var machineFormulary = repository.CreateMachineFormulary(material, machine);
                machineFormulary.TryAssignToMachine(material, machine, unitSystem, out note);
                repository.Add(machineFormulary);

                // Create ToolCombinationFormulary
                var toolCombinationFormulary =
                    repository.CreateToolGroupCombinationFormulary(material, toolPistonGroup, toolDieGroup);
                toolCombinationFormulary.TryAssignToToolGroupCombination(material, toolPistonGroup,
                    toolDieGroup, unitSystem, out note);
                repository.Add(toolCombinationFormulary);
            }
        }

        internal static void CreateDebugDummyMachineBendingData(ref BaseDbContext repository)
        {
            // Get required enitites
            var enumSheet = repository.GetSheets().GetEnumerator();
            // Only the first sheet and the first machine returned by the context are used, so the
            // result depends on their enumeration order.
            enumSheet.MoveNext();
            var enumMachine = repository.GetMachines().GetEnumerator();
            enumMachine.MoveNext();

            // Create MachineBending
            var machineBending = repository.CreateMachineBending(enumMachine.Current, enumSheet.Current);
            var angleUnitSys = PhysicalUnit.SystemAngleUnit;
            // If the system angle unit prints exactly as the degree sign, angles stay in degrees;
            // otherwise they are scaled to radians, so 10 becomes 10 * π / 180 ≈ 0.1745.
            double angleConversionFactor = (string.Compare(angleUnitSys.ToString(), "°", StringComparison.Ordinal) == 0) ? 1 : (Math.PI/180);
            // Three shortening rows at 10, 20 and 30 degrees, converted as above, all attached to
            // the same machine bending.
            var machineBendingShorteningData1 = repository.CreateMachineBendingShortening(machineBending, 10.0 * angleConversionFactor, 1.0, -0.75);
            var machineBendingShorteningData2 = repository.CreateMachineBendingShortening(machineBending, 20.0 * angleConversionFactor, 0.25, 0.8);
            var machineBendingShorteningData3 = repository.CreateMachineBendingShortening(machineBending, 30.0 * angleConversionFactor, 2.0, 1.25);
            repository.Add(machineBendingShorteningData1);
            repository.Add(machineBendingShorteningData2);
            repository.Add(machineBendingShorteningData3);
            // The child rows are added before their parent machine bending, and all four end up in
            // the context.
            repository.Add(machineBending);
        }

        internal static void CreateDebugDummyToolGroupBendingData(ref BaseDbContext repository)
        {
            // Get required enitites
            var enumSheet = repository.GetSheets().GetEnumerator();
            enumSheet.MoveNext();
            var enumToolGroupPiston = repository.GetToolPistonGroups().GetEnumerator();
            enumToolGroupPiston.MoveNext();
            var enumToolGroupDie = repository.GetToolDieGroups().GetEnumerator();
            // Takes the first sheet, first piston group and first die group as returned by the
            // context.
            enumToolGroupDie.MoveNext();

            // Create ToolGroupBending
            var toolGroupBending = repository.CreateToolGroupBending(enumToolGroupDie.Current, enumToolGroupPiston.Current, enumSheet.Current);
            var angleUnitSys = PhysicalUnit.SystemAngleUnit;
            // Same degree-or-radian switch as in CreateDebugDummyMachineBendingData, so 20 becomes
            // about 0.3491 when radians are used.
            double angleConversionFactor = (string.Compare(angleUnitSys.ToString(), "°", StringComparison.Ordinal) == 0) ? 1 : (Math.PI/180);
            var toolGroupBendingMeasurementsData1 = repository.CreateToolGroupBendingMeasurements(toolGroupBending, 10.0  * angleConversionFactor, 1.0, -0.3);
            var toolGroupBendingMeasurementsData2 = repository.CreateToolGroupBendingMeasurements(toolGroupBending, 20.0 * angleConversionFactor, 0.5, 0.8);
            var toolGroupBendingMeasurementsData3 = repository.CreateToolGroupBendingMeasurements(toolGroupBending, 30.0 * angleConversionFactor, 2.0, 1.2);
            repository.Add(toolGroupBendingMeasurementsData1);
            repository.Add(toolGroupBendingMeasurementsData2);
            repository.Add(toolGroupBendingMeasurementsData3);
            // As with machine bending, the three measurement rows are added before the parent they
            // reference.
            repository.Add(toolGroupBending);
        }

        /// <summary>
        /// Empty body; passed to CreateDebugDummyEntityData it adds nothing, and only SaveChanges
        /// runs.
        /// </summary>
        internal static void CreateDebugDummyAttributeData(ref BaseDbContext repository)
        {}

        /// <summary>
        /// Also empty, so the context receives no new entities before the save.
        /// </summary>
        internal static void CreateDebugDummyEmptyDataDb(ref BaseDbContext repository)
        {}

        internal static void CreateDebugDummyDataForSorting(ref BaseDbContext repository)
        {

            // The names mix dots, commas, hyphens, colons and quote marks. They include leading
            // dots and spaces, doubled and trailing separators, and text before or after digits.
            // "12.345" appears twice, so two entities of each kind share that name.
            var names = new[]
            {
                "123,457,39.45345.38.38,28.End",
                "123,457,39.End",
                "123.458,357",
                "123.458.379.33,38",
                ".123",
                " 123.458.379,45",
                "123.458,379,388.349",
                "123.458.379.388,388",
                "143-80",
                "143-180",
                "143.191",
                "143.180",
                "143,180",
                "143,192",
                "143.33.Cu.Al.Mg,Legierung,33.44",
                "143.33.Cu.Al.Mg,Legierung,33.464",
                "143.33.Cu.Al.Mg,Legierung,33.454",
                "12'3''",
                "12:3",
                 "123,457,388.Mat",
                "123,457,390.Mat",
                "Mat",
                "Maz",
                "12.345,38Mat",
                "12,345.38Mat",
                "12.345,38,Mat",
                "12,345.38.Mat",
                "123,457.388,Mat",
                "123.457,388,Mat",
                "Mat,123",
                "Mat.123",
                "12.345",
                "12.345",
                "12.3.",
                "12,3,",
                "12.3,4,",
                "12,3.4.",
                "12..3",
                "12,,3"
                
            };

            // Shared by every Try call below; each call overwrites the previous message.
            var note = string.Empty;
            // Each name yields one material, sheet, piston, die, piston group, die group, default
            // tool pair, machine, two bending records and three formularies. Every entity name is
            // a prefix joined to the raw name with no separator, so ".123" gives "Material.123"
            // and "Sheet.123".
            foreach (var name in names)
            {
                // Create Material
                var material = repository.CreateMaterial("Material" + name);
                repository.Add(material);

                // Create sheet
                var sheet = repository.CreateSheet("Sheet" + name, 1.0);
                sheet.Material = material;
                // Every sheet here allows both unit systems, unlike the Inch/Metric split in
                // CreateDebugDummySheetData.
                sheet.AllowedUnitSystem = UnitSystemFlags.Both;
                repository.Add(sheet);

                // Create tools
                var piston = repository.CreateToolPiston("ToolPiston" + name);
                repository.Add(piston);
                var die = repository.CreateToolDie("ToolDie" + name);
                repository.Add(die);

                // Create Groups
                var toolPistonGroup = repository.CreateToolPistonGroup("ToolPistonGroup" + name);
                repository.Add(toolPistonGroup);
                var toolDieGroup = repository.CreateToolDieGroup("ToolDieGroup" + name);
                repository.Add(toolDieGroup);

                // Create DefaultTool paiorng
                var defaultToolPair = repository.CreateDefaultToolPair(die, piston, sheet);
                repository.Add(defaultToolPair);

                // Create Machine
                var machine = repository.CreateMachine("Machine" + name);
                repository.Add(machine);

                // Create ToolGroupBending data
                var toolGroupBending = repository.CreateToolGroupBending(toolDieGroup, toolPistonGroup, sheet);
                repository.Add(toolGroupBending);

                // Create MachineBending data
                var machineBending = repository.CreateMachineBending(machine, sheet);
                repository.Add(machineBending);

                // Create formalus
                var formulaMaterial = repository.CreateMaterialFormulary(material);
                // The three formularies are assigned with UnitSystemFlags.Both, linking them to
                // this name's material, machine and group pair.
                formulaMaterial.TryAssignToMaterial(material, UnitSystemFlags.Both, out note);
                repository.Add(formulaMaterial);
                var formulaMachine = repository.CreateMachineFormulary(material, machine);
                formulaMachine.TryAssignToMachine(material, machine, UnitSystemFlags.Both, out note);
                repository.Add(formulaMachine);
                var formulaToolCombination = repository.CreateToolGroupCombinationFormulary(material, toolPistonGroup, toolDieGroup);
                formulaToolCombination.TryAssignToToolGroupCombination(material, toolPistonGroup, toolDieGroup,
                    UnitSystemFlags.Both, out note);
                repository.Add(formulaToolCombination);
            }
        }

    }
}
