/*
 * Stores a type name paired with an integer counter as bindable properties; each setter writes its
 * field and raises a change notification only when the value actually differs, so bindings see no
 * redundant events.
 */
using Microsoft.Practices.Prism.Mvvm;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Zähler für die Nummern eines Typs
    /// </summary>
    public class IDCounter : BindableBase
    {
        private string typeName;
        private int counter;

        /// <summary>
        /// Neue Instanz
        /// </summary>
        public IDCounter()
        {
        }

        /// <summary>
        /// Der Namen des Typs
        /// </summary>
        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                // Compares strings by value, so assigning equal text, or null again, raises no
                // notification.
                if (typeName != value)
                {
                    typeName = value;
                    OnPropertyChanged(() => TypeName);
                }
            }
        }

        /// <summary>
        /// Der Zähler
        /// </summary>
        public int Counter
        {
            get
            {
                return counter;
            }
            set
            {
                if (counter != value)
                {
                    // No range check is made; negative or decreasing values are stored as given.
                    counter = value;
                    OnPropertyChanged(() => Counter);
                }
            }
        }
    }
}
