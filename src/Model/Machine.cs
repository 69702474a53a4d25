/*
 * Machine is a sheet-metal data entity that serves one object through two views: the IMachine
 * interface and the persistence-layer navigation members. Its bendings, formulas and default tool
 * pairs each live in two collections, one typed to the model class and one to the interface. A
 * SyncObservableCollectionListener mirrors adds, removes, replaces and resets between the two, and
 * sets or clears each child's back-reference to this machine. The tool list link is two-way: the
 * ToolList setter also updates the list's Machines collection. Tool list validation errors are
 * recorded through DataErrorInfoBehavior.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class Machine : SheetMetalData, IMachine
    {
        private string name;
        private bool isDefaultMachine;
        private ToolList toolList;
        /// <summary>
        /// The model-side collection; iMachineBendings below holds the same items, and the listener
        /// keeps the two in step.
        /// </summary>
        private ObservableCollection<MachineBending> machineBendings;
        private ObservableCollection<IMachineBending> iMachineBendings;
        private SyncObservableCollectionListener<IMachineBending, MachineBending> machineBendingCollectionListener;
        private Action<IMachineBending> addMachineBendingAction;
        private Action<IMachineBending> removeMachineBendingAction;
        private ObservableCollection<Formulary> formulas;
        private ObservableCollection<IFormulary> iFormulas;
        private SyncObservableCollectionListener<IFormulary, Formulary> formulaCollectionListener;
        private Action<IFormulary> addFormularyAction;
        private Action<IFormulary> removeFormularyAction;
        private ObservableCollection<DefaultToolPair> defaultToolPairs;
        private ObservableCollection<IDefaultToolPair> iDefaultToolPairs;
        private SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair> defaultToolPairCollectionListener;
        private Action<IDefaultToolPair> addDefaultToolPairAction;
        private Action<IDefaultToolPair> removeDefaultToolPairAction;

        public Machine()
        {
            // Both collections of each pair must exist before Subscribe is called further down,
            // because the listener attaches to both.
            this.machineBendings = new ObservableCollection<MachineBending>();
            this.iMachineBendings = new ObservableCollection<IMachineBending>();
            this.formulas = new ObservableCollection<Formulary>();
            this.iFormulas = new ObservableCollection<IFormulary>();
            defaultToolPairs = new ObservableCollection<DefaultToolPair>();
            iDefaultToolPairs = new ObservableCollection<IDefaultToolPair>();
            // The link-back actions run only for items added or removed through a synced
            // collection, on whichever side the change started.
            // The listener holds its actions only through weak references, so these fields keep
            // them alive as long as the machine lives. Without the fields the delegates could be
            // collected and items would stop being linked back.
            addMachineBendingAction = machineBending =>
                {
                    machineBending.Machine = this;
                };
            removeMachineBendingAction = machineBending =>
                {
                    machineBending.Machine = null;
                };
            // The listener calls the add action on each mirrored item after inserting it, and the
            // remove action on each item it removes or clears.
            machineBendingCollectionListener = new SyncObservableCollectionListener<IMachineBending, MachineBending>(addMachineBendingAction, removeMachineBendingAction);
            machineBendingCollectionListener.Subscribe(this.iMachineBendings, this.machineBendings);
            addFormularyAction = formulary =>
            {
                ((Formulary)formulary).Machine = this;
            };
            removeFormularyAction = formulary =>
            {
                ((Formulary)formulary).Machine = null;
            };
            formulaCollectionListener = new SyncObservableCollectionListener<IFormulary, Formulary>(addFormularyAction, removeFormularyAction);
            formulaCollectionListener.Subscribe(this.iFormulas, this.formulas);
            addDefaultToolPairAction = defaultToolPair =>
            {
                ((DefaultToolPair)defaultToolPair).Machine = this;
            };
            removeDefaultToolPairAction = defaultToolPair =>
            {
                ((DefaultToolPair)defaultToolPair).Machine = null;
            };
            defaultToolPairCollectionListener = new SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair>(addDefaultToolPairAction, removeDefaultToolPairAction);
            defaultToolPairCollectionListener.Subscribe(this.iDefaultToolPairs, this.defaultToolPairs);
            // Each IMachine property is registered by expression; the SetError calls in the
            // ToolList accessors address the error for ToolList through this same expression.
            DataErrorInfoBehavior.Add(() => ((IMachine)this).DefaultToolPairs);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).Formulas);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).MachineBendings);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).MachineBendType);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).Name);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).IsDefaultMachine);
            DataErrorInfoBehavior.Add(() => ((IMachine)this).ToolList);
        }

        #region IMachine properties

        public string Name
        {
            get { return name; }
            set 
            {
                // The comparison is ordinal and null-aware. With name "" and value null,
                // Compare("", null) is nonzero, so the branch runs: name stays "" but
                // PropertyChanged is still raised.
                if(string.Compare(name,value,StringComparison.Ordinal)!=0)
                {
                    //When empty string is imported from a mtt file,
                    //NULL value is assigned to Name property.
                    //This check prevents this behaviour.
                    if(value==null)
                    {
                        name=string.Empty;
                    }
                    else
                    {
                        name=value;
                    }

                    OnPropertyChanged(()=>Name);
                }
            }
        }

        MachineBendType IMachine.MachineBendType 
        {
            get 
            {
                // This reads the protected ToolList, not the IMachine one, so computing the bend
                // type never records a missing-list error.
                IToolList toolList = ToolList;
                // Example: a tool list with 0 pistons and 2 dies gives Type1. No tool list, or a
                // list with 0 pistons and 0 dies, gives Type2.
                if (toolList != null && (toolList.ToolPistons.Count > 0 || toolList.ToolDies.Count > 0))
                {
                    return MachineBendType.Type1;
                }
                else
                {
                    return MachineBendType.Type2;
                }
            } 

        }
        bool IMachine.IsDefaultMachine
        {
            get
            {
                return IsDefaultMachine;
            }
            set
            {
                // The guard stops the repository search from running when the value is unchanged,
                // including when this machine is already the default.
                if (IsDefaultMachine != value)
                {
                    if (value == true)
                    {
                        //Change the current default machine into a no default machine
                        IMachine defaultMachine = Repository.GetMachines().Where(item => item.IsDefaultMachine).FirstOrDefault();
                        if (defaultMachine != null)
                        {
                            defaultMachine.IsDefaultMachine = false;
                        }
                    }
                    // The internal setter stores the flag and raises PropertyChanged; it does not
                    // touch other machines.
                    IsDefaultMachine = value;
                }
            }
        }
        IToolList IMachine.ToolList 
        {
            get 
            {
                // Reading a missing tool list records a validation error as a side effect of the
                // getter. Assigning a tool list through the setter clears it again.
                if (ToolList == null)
                {
                    DataErrorInfoBehavior.SetError(() => ((IMachine)this).ToolList, LocalizationProvider.Current.GetLocalizedMelradexMessage(60550, "Die Werkzeugliste der Maschine '{0}' ist nicht vorhanden.", new object[] { Name }));
                }
                return ToolList; 
            }
            set 
            { 
                // The cast lets null through but throws InvalidCastException for an IToolList that
                // is not a ToolList.
                ToolList = (ToolList)value;
                if (ToolList == null)
                {
                    DataErrorInfoBehavior.SetError(() => ((IMachine)this).ToolList, LocalizationProvider.Current.GetLocalizedMelradexMessage(60551, "Die Werkzeugliste der Maschine '{0}' muss vorhanden sein.", new object[] { Name }));
                }
                else
                {
                    // An empty message clears the error that the getter or an earlier null
                    // assignment recorded.
                    DataErrorInfoBehavior.SetError(() => ((IMachine)this).ToolList, string.Empty);
                }
            }
        }
        ObservableCollection<IMachineBending> IMachine.MachineBendings 
        {
            get 
            {
                return iMachineBendings;
            }
        }
        ObservableCollection<IFormulary> IMachine.Formulas { get { return iFormulas; } }
        ObservableCollection<IDefaultToolPair> IMachine.DefaultToolPairs { get { return iDefaultToolPairs; } }
        
        #endregion IMachine properties
        
        #region Persistence layer properties
        /// <summary>
        /// The Id field is the primary key of the machines table.
        /// </summary>
        [Key]
        public override int Id
        {
            get;
            set;
        }
        #endregion Persistence layer properties

        #region Persistence layer fields
        /// <summary>
        /// Setting this member directly does not clear the flag on other machines; only the
        /// IMachine setter does.
        /// </summary>
        internal bool IsDefaultMachine
        {
            get { return isDefaultMachine; }
            set 
            { 
                if(value!=isDefaultMachine)
                {
                    isDefaultMachine = value;
                    OnPropertyChanged(() => IsDefaultMachine);
                }
            }
        }
        /// <summary>
        /// The ToolList setter below does not update this id.
        /// </summary>
        internal int? ToolListId
        {
            get;
            set;
        }
        #endregion Persistence layer fields

        #region Navigation properties
        protected internal virtual ToolList ToolList
        {
            get
            {
                return toolList;
            }
            set
            {
                if (toolList != value)
                {
                    // The old list is kept in a local because the field is cleared first. While
                    // the old list's Machines collection changes, this machine's ToolList already
                    // reads null.
                    var oldToolList = toolList;
                    if (toolList != null)
                    {
                        toolList = null;
                        oldToolList.Machines.Remove(this);
                    }

                    toolList = value;
                    // The Contains check stops the machine from being added twice when the tool
                    // list side has already added it.
                    if (value != null && !value.Machines.Contains(this))
                    {
                        value.Machines.Add(this);
                    }
                    // PropertyChanged is raised after both sides of the link are updated.
                    OnPropertyChanged(() => ToolList);
                }
            }
        }

        /// <summary>
        /// These navigation collections are the same instances the listener mirrors, so changes
        /// here also appear in the IMachine collections.
        /// </summary>
        protected internal virtual ObservableCollection<MachineBending> MachineBendings
        {
            get { return machineBendings; }
        }

        protected internal virtual ObservableCollection<Formulary> Formulas { get { return formulas; } }

        protected internal virtual ObservableCollection<DefaultToolPair> DefaultToolPairs { get { return defaultToolPairs; } }
        #endregion Navigation properties

        #region NotifyingPropertyChanged overrides
        public override string ToString()
        {
            // The name field starts null and the Name setter only replaces null with empty, so
            // ToString returns null until Name is first assigned.
            return Name;
        }
        #endregion NotifyingPropertyChanged overrides

        /// <summary>
        /// Create a deep copy.
        /// </summary>
        /// <returns>A copy of the object.</returns>
        public IMachine Copy()
        {
            // Only the name and a new, empty tool list are set on the copy. Bendings, formulas,
            // default tool pairs and the default flag are left at their constructor state.
            IMachine machine = new Machine();
            machine.Name = Name;
            // The list name is a localized prefix followed by the machine name; for a machine
            // named "M1", the prefix is directly followed by "M1".
            IToolList toolList = Repository.CreateToolList(string.Format("{0}{1}", LocalizationProvider.Current.GetLocalizedMelradexMessage(60552, "Werkzeugliste von Kopie von ", new object[0]), name));
            Repository.Add(toolList);
            // Assigning through IMachine runs the interface setter. That links the new list to the
            // copy, adds the copy to the list's Machines, and clears the tool list error. The copy
            // itself is not added to the repository here.
            machine.ToolList = toolList;
            return machine;
        }
    }
}
