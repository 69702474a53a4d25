/*
 * A mutable holder pairing one tool die with one tool piston; with no Equals override, pairs
 * compare by reference.
 */
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolPair : IToolPair
    {
        public ToolPair() { }

        public IToolDie ToolDie { get; set; }
        public IToolPiston ToolPiston { get; set; }
    }
}
