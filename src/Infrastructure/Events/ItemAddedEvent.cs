using Microsoft.Practices.Prism.PubSubEvents;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Events
{
    /// <summary>
    /// Published when an entity is added to the repository; the payload is the entity.
    /// </summary>
    public class ItemAddedEvent<T> : PubSubEvent<T>
    {
    }
}
