using System.Collections.Generic;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// An entity that can hold values of user-defined attributes (see <see
    /// cref="IAttributeDefinition"/>).
    /// </summary>
    public interface IHasAttributes
    {
        /// <summary>
        /// Gets the attribute definitions that apply to this kind of entity, as a new list.
        /// </summary>
        ICollection<IAttributeDefinition> GetAllAttributeDefinitions();
    }
}
