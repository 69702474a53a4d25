/*
 * Models a named group that owns tool pistons, tool-group bendings and formulas. Each relation is
 * held twice: a concrete collection exposed to Entity Framework through a protected internal
 * virtual property, and an interface-typed collection exposed through the explicit
 * IToolPistonGroup members. A SyncObservableCollectionListener pairs each two collections, and its
 * add and remove actions set or clear the child's back reference to this group. Copy carries over
 * only the name.
 */
using System.Collections.ObjectModel;
using System.Data.Entity;
using System;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolPistonGroup : SheetMetalData, IToolPistonGroup
    {
        #region Fields
        private string name;

        private ObservableCollection<ToolPiston> toolPistons;
        private ObservableCollection<IToolPiston> iToolPistons;
        /// <summary>
        /// For each relation the add action points the child at this group and the remove action
        /// sets that reference to null.
        /// </summary>
        private SyncObservableCollectionListener<IToolPiston, ToolPiston> toolPistonCollectionListener;
        private Action<IToolPiston> addToolPistonAction;
        private Action<IToolPiston> removeToolPistonAction;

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
        public ToolPistonGroup()
        {
            toolPistons = new ObservableCollection<ToolPiston>();
            iToolPistons = new ObservableCollection<IToolPiston>();

            toolGroupBendings = new ObservableCollection<ToolGroupBending>();
            iToolGroupBendings = new ObservableCollection<IToolGroupBending>();

            formulas = new ObservableCollection<Formulary>();
            iFormulas = new ObservableCollection<IFormulary>();

            // Registers the interface-side properties, by expression, with DataErrorInfoBehavior;
            // the cast reaches the explicitly implemented collections.
            DataErrorInfoBehavior.Add(() => ((IToolPistonGroup)this).Formulas);
            DataErrorInfoBehavior.Add(() => ((IToolPistonGroup)this).Name);
            DataErrorInfoBehavior.Add(() => ((IToolPistonGroup)this).ToolPistons);
            DataErrorInfoBehavior.Add(() => ((IToolPistonGroup)this).ToolGroupBendings);

            // The formula and bending actions cast to the concrete classes, which throws
            // InvalidCastException for any other IFormulary or IToolGroupBending implementation.
            addFormularyAction = formulary => ((Formulary)formulary).ToolPistonGroup = this;
            removeFormularyAction = formulary => ((Formulary)formulary).ToolPistonGroup = null;
            formulaCollectionListener = new SyncObservableCollectionListener<IFormulary, Formulary>(addFormularyAction, removeFormularyAction);
            formulaCollectionListener.Subscribe(iFormulas, formulas);

            addToolGroupBendingAction = toolGroupBending => ((ToolGroupBending)toolGroupBending).ToolPistonGroup = this;
            removeToolGroupBendingAction = toolGroupBending => ((ToolGroupBending)toolGroupBending).ToolPistonGroup = null;
            toolGroupBendingCollectionListener = new SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending>(addToolGroupBendingAction, removeToolGroupBendingAction);
            toolGroupBendingCollectionListener.Subscribe(iToolGroupBendings, toolGroupBendings);

            // No cast is needed because IToolPiston exposes ToolPistonGroup; that setter casts
            // this back to ToolPistonGroup and runs ToolPiston's setter, which adds the piston to
            // toolPistons unless it is already contained there.
            addToolPistonAction = tool => tool.ToolPistonGroup = this;
            removeToolPistonAction = tool => tool.ToolPistonGroup = null;
            toolPistonCollectionListener = new SyncObservableCollectionListener<IToolPiston, ToolPiston>(addToolPistonAction, removeToolPistonAction);
            toolPistonCollectionListener.Subscribe(iToolPistons, toolPistons);

        }
        #endregion Constructors

        #region ToolPistonGroup Members
        public string Name
        {
            get { return name; }
            set
            {
                // Same rule as ToolPiston.Name: ordinal comparison, with null stored as an empty
                // string, so setting null twice raises PropertyChanged twice once a name exists.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0)
                {
                    name = value ?? string.Empty;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        #endregion ToolPistonGroup Members

        #region IToolPistonGroupMembers

        ObservableCollection<IFormulary> IToolPistonGroup.Formulas
        {
            get { return iFormulas; }
        }

        ObservableCollection<IToolPiston> IToolPistonGroup.ToolPistons
        {
            get { return iToolPistons; }
        }

        ObservableCollection<IToolGroupBending> IToolPistonGroup.ToolGroupBendings
        {
            get { return iToolGroupBendings; }
        }

        #endregion IToolPistonGroupMembers
        #region DatabaseMembers
        public override int Id { get; set; }

        #region EntityFramework Properties

        protected internal virtual ObservableCollection<Formulary> Formulas
        {
            get
            {
                return formulas;
            }
        }

        /// <summary>
        /// Concrete collection that ToolPiston's group setter edits directly when a piston joins or
        /// leaves this group.
        /// </summary>
        protected internal virtual ObservableCollection<ToolPiston> ToolPistons
        {
            get
            {
                return toolPistons;
            }
        }

        protected internal virtual ObservableCollection<ToolGroupBending> ToolGroupBendings
        {
            get
            {
                return toolGroupBendings;
            }
        }

        #endregion EntityFramework Properties
        #endregion DatabaseMembers

        #region Methods
        /// <summary>
        /// Returns null when Name was never set, because the field starts null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only Name is copied; the new group starts with empty piston, bending and formula
        /// collections, and Id keeps its default of zero.
        /// </summary>
        public IToolPistonGroup Copy()
        {
            IToolPistonGroup toolGroup = new ToolPistonGroup();
            toolGroup.Name = Name;
            return toolGroup;
        }

        #endregion Methods
    }
}
