/*
 * Represents a named group of tool dies that also owns formulas and tool group bendings. It
 * exposes each child list twice: a concrete ObservableCollection for the persistent properties and
 * an interface-typed one for IToolDieGroup callers. The constructor pairs each two lists through a
 * SyncObservableCollectionListener. It hands each listener add and remove actions that set or
 * clear the child's ToolDieGroup back-reference to this group. Name and the three lists are
 * registered with DataErrorInfoBehavior.
 */
using System;
using System.Collections.ObjectModel;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolDieGroup : SheetMetalData, IToolDieGroup, IHasName
    {
        #region Fields
        private string name;

        /// <summary>
        /// Each child type has five fields: the concrete list, the interface-typed list returned
        /// through IToolDieGroup, the listener joining the two, and the add and remove actions,
        /// which stay referenced for the object's lifetime.
        /// </summary>
        private ObservableCollection<ToolDie> toolDies;
        private ObservableCollection<IToolDie> iToolDies;
        private SyncObservableCollectionListener<IToolDie, ToolDie> toolDieCollectionListener;
        private Action<IToolDie> addToolDieAction;
        private Action<IToolDie> removeToolDieAction;

        private ObservableCollection<ToolGroupBending> toolGroupBendings;
        private ObservableCollection<IToolGroupBending> iToolGroupBendings;
        private SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending> toolGroupBendingCollectionListener;
        private Action<IToolGroupBending> addToolGroupBendingAction;
        private Action<IToolGroupBending> removeToolGroupBendingAction;

        private ObservableCollection<Formulary> formulas;
        private ObservableCollection<IFormulary> iFormulas;
        private SyncObservableCollectionListener<IFormulary, Formulary> formulaCollectionListener;
        private Action<IFormulary> addFormularyAction;
        private Action<IFormulary> removeFormularyAction;
        #endregion Fields

        #region Constructors
        public ToolDieGroup()
        {
            toolDies = new ObservableCollection<ToolDie>();
            iToolDies = new ObservableCollection<IToolDie>();

            toolGroupBendings = new ObservableCollection<ToolGroupBending>();
            iToolGroupBendings = new ObservableCollection<IToolGroupBending>();

            formulas = new ObservableCollection<Formulary>();
            iFormulas = new ObservableCollection<IFormulary>();

            // The cast to IToolDieGroup makes the list expressions resolve to the explicit
            // interface members, not to the protected concrete properties of the same name.
            DataErrorInfoBehavior.Add(() => ((IToolDieGroup) this).Formulas);
            DataErrorInfoBehavior.Add(() => ((IToolDieGroup) this).Name);
            DataErrorInfoBehavior.Add(() => ((IToolDieGroup) this).ToolDies);
            DataErrorInfoBehavior.Add(() => ((IToolDieGroup) this).ToolGroupBendings);

            // The cast means each formula passed to these actions must be a Formulary, or the
            // action throws InvalidCastException. Removing sets the back-reference to null,
            // leaving the formula detached from any group.
            addFormularyAction = formulary => { ((Formulary) formulary).ToolDieGroup = this; };
            removeFormularyAction = formulary => { ((Formulary) formulary).ToolDieGroup = null; };
            formulaCollectionListener = new SyncObservableCollectionListener<IFormulary, Formulary>(addFormularyAction, removeFormularyAction);
            formulaCollectionListener.Subscribe(iFormulas, formulas);

            addToolGroupBendingAction = toolGroupBending => { ((ToolGroupBending) toolGroupBending).ToolDieGroup = this; };
            removeToolGroupBendingAction = toolGroupBending => { ((ToolGroupBending) toolGroupBending).ToolDieGroup = null; };
            toolGroupBendingCollectionListener =
                new SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending>(addToolGroupBendingAction, removeToolGroupBendingAction);
            toolGroupBendingCollectionListener.Subscribe(iToolGroupBendings, toolGroupBendings);

            // No cast is needed here because IToolDie exposes ToolDieGroup itself, so any IToolDie
            // implementation is accepted.
            addToolDieAction = tool => { tool.ToolDieGroup = this; };
            removeToolDieAction = tool => { tool.ToolDieGroup = null; };
            toolDieCollectionListener =
                new SyncObservableCollectionListener<IToolDie, ToolDie>(addToolDieAction, removeToolDieAction);
            toolDieCollectionListener.Subscribe(iToolDies, toolDies);
        }
        #endregion Constructors

        #region Properties
        public string Name
        {
            get { return name; }
            set
            {
                // The comparison is ordinal, so a change only in letter case, such as "die" to
                // "Die", still counts as a change and raises PropertyChanged.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0)
                {
                    // Null is stored as an empty string, so after any assignment the getter
                    // returns a non-null value; before the first assignment the field is still
                    // null.
                    if (value == null)
                        name = string.Empty;
                    else
                        name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// These are explicit interface implementations, so callers must hold an IToolDieGroup to
        /// see these lists; through the class type the same names reach the protected concrete
        /// lists.
        /// </summary>
        ObservableCollection<IFormulary> IToolDieGroup.Formulas { get { return iFormulas; } }

        ObservableCollection<IToolDie> IToolDieGroup.ToolDies { get { return iToolDies; } }

        ObservableCollection<IToolGroupBending> IToolDieGroup.ToolGroupBendings { get { return iToolGroupBendings; } }
        #endregion Properties

        #region Persistent Properties
        public override int Id { get; set; }

        protected internal virtual ObservableCollection<Formulary> Formulas { get { return formulas; } }

        protected internal virtual ObservableCollection<ToolDie> ToolDies { get { return toolDies; } }

        protected internal virtual ObservableCollection<ToolGroupBending> ToolGroupBendings { get { return toolGroupBendings; } }
        #endregion Persistent Properties

        #region Methods
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only Name is carried over. The new group starts with empty lists and the default Id, so
        /// it shares no children or back-references with the source.
        /// </summary>
        public IToolDieGroup Copy()
        {
            IToolDieGroup toolGroup = new ToolDieGroup();
            toolGroup.Name = Name;
            return toolGroup;
        }
        #endregion Methods
    }
}
