/*
 * Pairs a die group with a piston group and gives the pair value equality based on which two group
 * objects it refers to, so pairs can be compared or used as hash keys.
 */
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolGroupPair : IToolGroupPair
    {
        public ToolGroupPair() { }

        public IToolDieGroup ToolDieGroup { get; set; }
        public IToolPistonGroup ToolPistonGroup { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var p = obj as ToolGroupPair;
            if (p == null)
                return false;

            // Interfaces cannot overload ==, so both members are compared by reference: pairs are
            // equal only when they point at the same group objects.
            return ToolPistonGroup == p.ToolPistonGroup && ToolDieGroup == p.ToolDieGroup;
        }

        public bool Equals(ToolGroupPair p)
        {
            if (p == null)
                return false;

            return ToolPistonGroup == p.ToolPistonGroup && ToolDieGroup == p.ToolDieGroup;
        }

        public override int GetHashCode()
        {
            // A null member hashes as 1, so a pair with both groups null gets 1 ^ 1 = 0; changing
            // either property after use as a key changes this value.
            return (ToolDieGroup == null ? 1 : ToolDieGroup.GetHashCode()) ^ (ToolPistonGroup == null ? 1 : ToolPistonGroup.GetHashCode());
        }
    }
}
