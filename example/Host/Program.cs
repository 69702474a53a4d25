/*
 * Console entry point that starts the host on a database folder and resolves the repository
 * registered under the name LocalContext. It then prints whether the options use a password, each
 * attribute definition with its default, the material, sheet and machine names, and the number of
 * formulas.
 */
using System;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Unity;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Starts the module on the database in the folder given as first argument (default ./data)
    /// and prints what the database holds.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var container = HostBootstrapper.Start(args.Length > 0 ? args[0] : "data");
            // The named registration must exist in the container once Initialize has run,
            // otherwise Resolve throws.
            var repository = container.Resolve<IRepository>("LocalContext");

            Console.WriteLine("Options: password {0}", repository.GetOptions().UsingPassword ? "set" : "not set");
            foreach (var definition in repository.GetAttributeDefinitions())
            {
                Console.WriteLine("Attribute definition: {0} (default {1})", definition.Name, definition.DefaultValue);
            }

            // An empty list prints nothing after the label.
            Console.WriteLine("Materials: {0}", string.Join(", ", repository.GetMaterials().Select(item => item.Name)));
            Console.WriteLine("Sheets: {0}", string.Join(", ", repository.GetSheets().Select(item => item.Name)));
            Console.WriteLine("Machines: {0}", string.Join(", ", repository.GetMachines().Select(item => item.Name)));
            Console.WriteLine("Formulas: {0}", repository.GetFormularies().Count);
        }
    }
}
