using Microsoft.Practices.Prism.PubSubEvents;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Events
{
    /// <summary>
    /// Published when an entity is removed from the repository; the payload is the entity.
    /// </summary>
    public class ItemDeletedEvent<T> : PubSubEvent<T>
    {
    }
}
