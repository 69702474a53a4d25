/*
 * Keeps a tool list's dies and pistons in two parallel forms: the IToolDie and IToolPiston lists
 * exposed through IToolList, and lists of combination records that each pair this tool list with
 * one die or piston. CollectionChanged handlers copy each edit from one form into the other,
 * creating or removing combination records through Repository. Each handler detaches both of its
 * handlers while it works, so its own edits do not bounce back. The piston combination's Update
 * moves a record between tool lists and pistons, which in turn fires a tool list's handlers when
 * they are attached. Machines are kept in step by a listener that sets or clears each machine's
 * ToolList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

#pragma warning disable 1591


namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model {
    public class ToolList : SheetMetalData, IToolList {

        /// <summary>
        /// Stays null until Name is first assigned, so Name and ToString return null for a new
        /// list, whereas description starts as an empty string.
        /// </summary>
        string name;
        string description;
        /// <summary>
        /// Die list seen through IToolList; UpdateToolDieToolListCombinations mirrors each edit
        /// here into toolDieToolListCombinations, and UpdateToolDies mirrors edits there back into
        /// this list.
        /// </summary>
        readonly ObservableCollection<IToolDie> iToolDies;
        readonly ObservableCollection<ToolDieToolListCombination> toolDieToolListCombinations;
        readonly ObservableCollection<IToolPiston> iToolPistons;
        readonly ObservableCollection<ToolPistonToolListCombination> toolPistonToolListCombinations;
        /// <summary>
        /// The handlers are kept in fields so each sync method can detach and reattach the same
        /// delegates around its own edits.
        /// </summary>
        readonly NotifyCollectionChangedEventHandler iToolDiesCollectionHandler;
        readonly NotifyCollectionChangedEventHandler toolDieToolListCombinationsCollectionHandler;
        readonly NotifyCollectionChangedEventHandler iToolPistonsCollectionHandler;
        readonly NotifyCollectionChangedEventHandler toolPistonToolListCombinationsCollectionHandler;

        /// <summary>
        /// Concrete machine list paired with iMachines through machineCollectionListener.
        /// </summary>
        readonly ObservableCollection<Machine> machines;
        readonly ObservableCollection<IMachine> iMachines;
        readonly SyncObservableCollectionListener<IMachine, Machine> machineCollectionListener;
        readonly Action<IMachine> addMachineAction;
        readonly Action<IMachine> removeMachineAction;

        public ToolList() {
            description = string.Empty;
            iToolDies = new ObservableCollection<IToolDie>();
            toolDieToolListCombinations = new ObservableCollection<ToolDieToolListCombination>();
            iToolPistons = new ObservableCollection<IToolPiston>();
            toolPistonToolListCombinations = new ObservableCollection<ToolPistonToolListCombination>();
            machines = new ObservableCollection<Machine>();
            iMachines = new ObservableCollection<IMachine>();

            DataErrorInfoBehavior.Add(() => ((IToolList) this).Description);
            DataErrorInfoBehavior.Add(() => ((IToolList)this).Machines);
            DataErrorInfoBehavior.Add(() => ((IToolList)this).Name);
            DataErrorInfoBehavior.Add(() => ((IToolList)this).ToolDies);
            DataErrorInfoBehavior.Add(() => ((IToolList)this).ToolPistons);

            // Passed to the listener with removeMachineAction: a machine added through the
            // listener is pointed at this tool list, and a removed one has its ToolList cleared to
            // null.
            addMachineAction = machine => {
                machine.ToolList = this;
            };
            removeMachineAction = machine => {
                machine.ToolList = null;
            };

            machineCollectionListener = new SyncObservableCollectionListener<IMachine, Machine>(addMachineAction, removeMachineAction);
            machineCollectionListener.Subscribe(iMachines, machines);


            // Dies and pistons each get a two-way link: edits on the interface list rebuild
            // combinations, and edits on the combination list update the interface list.
            iToolDiesCollectionHandler = UpdateToolDieToolListCombinations;
            toolDieToolListCombinationsCollectionHandler = UpdateToolDies;
            iToolDies.CollectionChanged += iToolDiesCollectionHandler;
            toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;

            iToolPistonsCollectionHandler = UpdateToolPistonToolListCombinations;
            toolPistonToolListCombinationsCollectionHandler = UpdateToolPistons;
            iToolPistons.CollectionChanged += iToolPistonsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;
        }

        #region IToolList Members

        public string Name {
            get {
                return name;
            }
            set {
                // Ordinal comparison, so any change in characters counts. A null value is stored
                // as an empty string, so setting null on "abc" leaves "" and raises
                // PropertyChanged.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0) {
                    if (value == null)
                        name = string.Empty;
                    else
                        name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        public string Description {
            get {
                return description;
            }
            set {
                // Unlike Name, a null value is stored as given.
                if (description != value) {
                    description = value;
                    OnPropertyChanged(() => Description);
                }
            }
        }

        #endregion

        #region Interface collections

        /// <summary>
        /// These interface lists are reachable only through IToolList, while the combination lists
        /// further down are the concrete, protected internal side of the same data.
        /// </summary>
        ObservableCollection<IToolDie> IToolList.ToolDies {
            get {
                return iToolDies;
            }
        }

        ObservableCollection<IToolPiston> IToolList.ToolPistons {
            get {
                return iToolPistons;
            }
        }

        ObservableCollection<IMachine> IToolList.Machines {
            get {
                return iMachines;
            }
        }

        #endregion

        #region Database columns

        public override int Id { get; set; }

        #endregion

        #region Sync collections

        protected internal virtual ObservableCollection<Machine> Machines {
            get {
                return machines;
            }
        }

        protected internal virtual ObservableCollection<ToolDieToolListCombination> ToolDieToolListCombinations {
            get {
                return toolDieToolListCombinations;
            }
        }

        protected internal virtual ObservableCollection<ToolPistonToolListCombination> ToolPistonToolListCombinations {
            get {
                return toolPistonToolListCombinations;
            }
        }

        #endregion

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Mirrors ToolDies edits into combination records. A Replace is a Remove followed by an
        /// Add, a Reset (Clear) removes every combination, and a Move changes nothing.
        /// </summary>
        void UpdateToolDieToolListCombinations(object sender, NotifyCollectionChangedEventArgs e) {
            // Detach both handlers so that changes this method makes to the combination list,
            // directly or through a combination's Update, do not run UpdateToolDies and feed back
            // into iToolDies.
            iToolDies.CollectionChanged -= iToolDiesCollectionHandler;
            toolDieToolListCombinations.CollectionChanged -= toolDieToolListCombinationsCollectionHandler;

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    // Each new die gets a fresh combination bound to this list and the die, which
                    // is then handed to Repository.
                    foreach (var iToolDie in e.NewItems) {
                        var toolDie = iToolDie as ToolDie;
                        var toolDieToolListCombination = new ToolDieToolListCombination();
                        toolDieToolListCombination.Update(this, toolDie);
                        Repository.Add(toolDieToolListCombination);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var iToolDie in e.OldItems) {
                        var currentToolDie = iToolDie as ToolDie;
                        // Searches by index and stops at the first combination whose die matches,
                        // so each removed die drops only one record.
                        for (var i = 0; i < toolDieToolListCombinations.Count; i++) {
                            var currentCombination = toolDieToolListCombinations[i];
                            if (currentCombination.ToolDie != currentToolDie) {
                                continue;
                            }
                            currentCombination.Update(null, null);
                            Repository.Remove(currentCombination);
                            break;
                        }
                    }
                    if (e.Action == NotifyCollectionChangedAction.Replace) {
                        // Jumps into the Add case, which reads e.NewItems, so the replacement die
                        // gets its combination after the old one is gone.
                        goto case NotifyCollectionChangedAction.Add;
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // ToList takes a snapshot, because unlinking a combination can remove it from
                    // the very list being walked, and enumerating an ObservableCollection that
                    // changes underneath throws.
                    foreach (var currentCombination in toolDieToolListCombinations.ToList()) {
                        currentCombination.Update(null, null);
                        Repository.Remove(currentCombination);
                    }
                    break;
            }

            // Reattached only after all edits, so later changes on either list sync again.
            iToolDies.CollectionChanged += iToolDiesCollectionHandler;
            toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;
        }

        /// <summary>
        /// Reverse direction: a combination added to or removed from the combination list adds or
        /// removes its ToolDie in iToolDies. Only Add and Remove are handled; Replace, Move and
        /// Reset leave iToolDies unchanged, and Remove takes out only the first equal entry.
        /// </summary>
        void UpdateToolDies(object sender, NotifyCollectionChangedEventArgs e) {
            iToolDies.CollectionChanged -= iToolDiesCollectionHandler;
            toolDieToolListCombinations.CollectionChanged -= toolDieToolListCombinationsCollectionHandler;

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (ToolDieToolListCombination toolDieToolListCombination in e.NewItems) {
                        iToolDies.Add(toolDieToolListCombination.ToolDie);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ToolDieToolListCombination toolDieToolListCombination in e.OldItems) {
                        iToolDies.Remove(toolDieToolListCombination.ToolDie);
                    }
                    break;
            }

            iToolDies.CollectionChanged += iToolDiesCollectionHandler;
            toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;
        }

        /// <summary>
        /// Same rules as the die handler: one combination per removed piston, a Replace is a
        /// Remove followed by an Add, and a Reset removes every combination.
        /// </summary>
        void UpdateToolPistonToolListCombinations(object sender, NotifyCollectionChangedEventArgs e) {
            // Same detach as in the die handler. Here Update is known to remove and add the
            // combination in toolPistonToolListCombinations, which would otherwise run
            // UpdateToolPistons.
            iToolPistons.CollectionChanged -= iToolPistonsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged -= toolPistonToolListCombinationsCollectionHandler;

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (var iToolPiston in e.NewItems) {
                        var toolPiston = iToolPiston as ToolPiston;
                        var toolPistonToolListCombination = new ToolPistonToolListCombination();
                        // Update adds the new record to toolPistonToolListCombinations and to the
                        // piston's own combination list; with UpdateToolPistons detached, the
                        // piston is not added to iToolPistons a second time.
                        toolPistonToolListCombination.Update(this, toolPiston);
                        Repository.Add(toolPistonToolListCombination);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    foreach (var iToolPiston in e.OldItems) {
                        var currentToolPiston = iToolPiston as ToolPiston;
                        for (var i = 0; i < toolPistonToolListCombinations.Count; i++) {
                            var currentCombination = toolPistonToolListCombinations[i];
                            if (currentCombination.ToolPiston != currentToolPiston) {
                                continue;
                            }
                            // Update(null, null) removes the record from this list's and the
                            // piston's combination lists, which shrinks
                            // toolPistonToolListCombinations; the break right after keeps the
                            // index loop from running on shifted entries.
                            currentCombination.Update(null, null);
                            Repository.Remove(currentCombination);
                            break;
                        }
                    }
                    if (e.Action == NotifyCollectionChangedAction.Replace) {
                        goto case NotifyCollectionChangedAction.Add;
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // The snapshot is needed because each Update(null, null) removes its record
                    // from toolPistonToolListCombinations in the middle of the loop.
                    foreach (var currentCombination in toolPistonToolListCombinations.ToList()) {
                        currentCombination.Update(null, null);
                        Repository.Remove(currentCombination);
                    }
                    break;
            }

            iToolPistons.CollectionChanged += iToolPistonsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;
        }

        /// <summary>
        /// Runs when combinations change outside the handler above, for example when a
        /// combination's ToolList setter calls Update. Its Add then puts the piston into
        /// iToolPistons, and its Remove takes the piston out.
        /// </summary>
        void UpdateToolPistons(object sender, NotifyCollectionChangedEventArgs e) {
            iToolPistons.CollectionChanged -= iToolPistonsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged -= toolPistonToolListCombinationsCollectionHandler;

            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (ToolPistonToolListCombination toolPistonToolListCombination in e.NewItems) {
                        iToolPistons.Add(toolPistonToolListCombination.ToolPiston);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ToolPistonToolListCombination toolPistonToolListCombination in e.OldItems) {
                        iToolPistons.Remove(toolPistonToolListCombination.ToolPiston);
                    }
                    break;
            }

            iToolPistons.CollectionChanged += iToolPistonsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;
        }

    }


}
#pragma warning restore 1591

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model {

    internal interface IEntityID {
        int Id { get; set; }
    }

    /// <summary>
    ///     Combination of a ToolPiston in a ToolList. Implements the many-to-many db-connection.
    /// </summary>
    public class ToolPistonToolListCombination : SheetMetalData {

        #region Private fields

        /// <summary>
        /// Both fields are written only inside Update, so the record and the combination lists of
        /// its list and piston move together.
        /// </summary>
        ToolList toolList;
        ToolPiston toolPiston;

        #endregion

        #region Properties

        #region Database columns

        /// <summary>
        ///     Combination id.
        /// </summary>
        public override int Id { get; set; }

        internal int? ToolPistonId { get; set; }

        internal int? ToolListId { get; set; }

        #endregion

        #region Sync properties
        
        /// <summary>
        ///     Corresponding ToolPiston to the combination.
        /// </summary>
        protected internal virtual ToolPiston ToolPiston {
            get {
                return toolPiston;
            }
            set {
                // Setting the same piston does nothing; otherwise Update keeps the current list
                // and swaps the piston. PropertyChanged is raised here, since Update itself raises
                // none.
                if (toolPiston == value) {
                    return;
                }
                Update(toolList, value);
                OnPropertyChanged(() => ToolPiston);
            }
        }

        /// <summary>
        ///     Corresponding ToolList to the combination.
        /// </summary>
        protected internal virtual ToolList ToolList {
            get {
                return toolList;
            }
            set {
                // Mirror of the ToolPiston setter: the current piston is kept and only the list is
                // swapped through Update.
                if (toolList == value) {
                    return;
                }
                Update(value, toolPiston);
                OnPropertyChanged(() => ToolList);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Moves the record between owners: it leaves the old piston's and old list's combination
        /// lists, takes the new values, then joins the new ones, with Contains preventing a second
        /// entry. Because the fields change only after the removals, a tool list's
        /// UpdateToolPistons handling the Remove reads the old piston, and handling the Add reads
        /// the new one. Example: Update(list, p2) on a record for list and p1 removes it from p1
        /// and list, then adds it to list and p2.
        /// </summary>
        internal void Update(ToolList toolListValue, ToolPiston toolPistonValue) {
            var oldPiston = this.toolPiston;
            if (this.toolPiston != null) {
                oldPiston.ToolPistonToolListCombinations.Remove(this);
            }
            var oldList = this.toolList;
            if (this.toolList != null) {
                oldList.ToolPistonToolListCombinations.Remove(this);
            }

            this.toolPiston = toolPistonValue;
            this.toolList = toolListValue;

            if (toolListValue != null && !toolListValue.ToolPistonToolListCombinations.Contains(this)) {
                toolListValue.ToolPistonToolListCombinations.Add(this);
            }
            if (toolPistonValue != null && !toolPistonValue.ToolPistonToolListCombinations.Contains(this)) {
                toolPistonValue.ToolPistonToolListCombinations.Add(this);
            }
        }

        #region Constructor

        /// <summary>
        ///     Creates an empty combination.
        /// </summary>
        public ToolPistonToolListCombination() {
        }

        #endregion

    }
}
