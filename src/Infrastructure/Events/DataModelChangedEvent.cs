using System;
using Microsoft.Practices.Prism.PubSubEvents;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Events
{
    /// <summary>
    /// Published after changes to the data model were saved.
    /// </summary>
    public class DataModelChangedEvent : PubSubEvent<EventArgs>
    {
    }
}
