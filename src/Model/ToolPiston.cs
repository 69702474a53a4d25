/*
 * Models one tool piston entity with a name, a bend tool type, an optional group, tool lists and
 * default tool pairs. Callers see interface-typed collections through the explicit ITool and
 * IToolPiston members, while Entity Framework maps the concrete collections behind the protected
 * internal virtual properties. Tool lists are held twice, as IToolList items and as
 * ToolPistonToolListCombination join entities, and two CollectionChanged handlers mirror changes
 * between the two. Default tool pairs are paired by a SyncObservableCollectionListener whose
 * actions set or clear each pair's back reference. The group setter keeps the group's own
 * ToolPistons collection in step with this piston.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolPiston : SheetMetalData, IToolPiston
    {
        #region Fields

        private string name;
        private BendToolType toolType;

        // fields for navigation properties
        private ToolPistonGroup toolPistonGroup;
        /// <summary>
        /// Interface-side view of the linked tool lists; changes made here are turned into
        /// combination entities by UpdateToolPistonToolListCombinations.
        /// </summary>
        private ObservableCollection<IToolList> iToolLists;
        /// <summary>
        /// Join entities linking this piston to tool lists; changes here are mirrored into
        /// iToolLists by UpdateToolLists.
        /// </summary>
        private ObservableCollection<ToolPistonToolListCombination> toolPistonToolListCombinations;

        //eventhandler
        private NotifyCollectionChangedEventHandler iToolListsCollectionHandler;
        /// <summary>
        /// Both handlers are kept in fields so the same delegate instances can be detached and
        /// reattached inside each handler.
        /// </summary>
        private NotifyCollectionChangedEventHandler toolPistonToolListCombinationsCollectionHandler;
        private ObservableCollection<DefaultToolPair> defaultToolPairs;
        /// <summary>
        /// Interface-typed twin of defaultToolPairs, returned by ITool.DefaultToolPairs; the
        /// listener built in the constructor pairs the two collections.
        /// </summary>
        private ObservableCollection<IDefaultToolPair> iDefaultToolPairs;
        private SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair> defaultToolPairCollectionListener;
        private Action<IDefaultToolPair> addDefaultToolPairAction;
        private Action<IDefaultToolPair> removeDefaultToolPairAction;

        #endregion Fields

        #region Constructors

        public ToolPiston()
        {
            iToolLists = new ObservableCollection<IToolList>();
            toolPistonToolListCombinations = new ObservableCollection<ToolPistonToolListCombination>();
            defaultToolPairs = new ObservableCollection<DefaultToolPair>();
            iDefaultToolPairs = new ObservableCollection<IDefaultToolPair>();
            
            // Registers the interface-side properties, by expression, with DataErrorInfoBehavior;
            // the cast to IToolPiston reaches the explicitly implemented members as well as the
            // public ones.
            DataErrorInfoBehavior.Add(() => ((IToolPiston)this).Name);
            DataErrorInfoBehavior.Add(() => ((IToolPiston)this).DefaultToolPairs);
            DataErrorInfoBehavior.Add(() => ((IToolPiston)this).ToolPistonGroup);
            DataErrorInfoBehavior.Add(() => ((IToolPiston)this).ToolLists);
            DataErrorInfoBehavior.Add(() => ((IToolPiston)this).ToolType);

            iToolListsCollectionHandler = UpdateToolPistonToolListCombinations;
            toolPistonToolListCombinationsCollectionHandler = UpdateToolLists;

            // From here on a change to either tool list collection is mirrored into the other.
            iToolLists.CollectionChanged += iToolListsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;

            // Adding sets the pair's ToolPiston back reference to this piston and removing clears
            // it; both actions cast to DefaultToolPair, which throws InvalidCastException for any
            // other IDefaultToolPair implementation.
            addDefaultToolPairAction = defaultToolPair => ((DefaultToolPair)defaultToolPair).ToolPiston = this;
            removeDefaultToolPairAction = defaultToolPair => ((DefaultToolPair)defaultToolPair).ToolPiston = null;
            defaultToolPairCollectionListener = new SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair>(addDefaultToolPairAction, removeDefaultToolPairAction);
            defaultToolPairCollectionListener.Subscribe(iDefaultToolPairs, defaultToolPairs);
        }

        #endregion Constructors

        #region ToolPiston Members

        [Required]
        public string Name
        {
            get { return name; }
            set
            {
                // Ordinal comparison, and a null value is stored as an empty string. Example: with
                // name "A", setting null stores "" and raises PropertyChanged; setting null again
                // compares "" with null, which differ, so the event is raised a second time. The
                // field is null until first set.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0)
                {
                    name = value ?? string.Empty;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        public BendToolType ToolType
        {
            get { return toolType; }
            set
            {
                if (toolType != value)
                {
                    toolType = value;
                    OnPropertyChanged(() => ToolType);
                }
            }
        }

        #endregion ToolPiston Members

        #region ITool Members

        IToolPistonGroup IToolPiston.ToolPistonGroup
        {
            get { return ToolPistonGroup; }
            // The cast lets null through, which detaches the piston from its group; any
            // IToolPistonGroup that is not a ToolPistonGroup throws InvalidCastException.
            set { ToolPistonGroup = (ToolPistonGroup)value; }
        }

        ObservableCollection<IToolList> ITool.ToolLists
        {
            get { return iToolLists; }
        }

        ObservableCollection<IDefaultToolPair> ITool.DefaultToolPairs
        {
            get { return iDefaultToolPairs; }
        }


        #endregion ITool Members

        #region DatabaseMembers
        public override int Id { get; set; }

        /// <summary>
        /// Nullable foreign key, so a piston can be stored without a group.
        /// </summary>
        internal int? ToolPistonGroupId { get; set; }

        #region NavigationProperties
        protected internal virtual ToolPistonGroup ToolPistonGroup
        {
            get { return toolPistonGroup; }
            set
            {
                // Moving from group A to group B: this piston is removed from A.ToolPistons, the
                // field is set to B, then the piston is added to B.ToolPistons unless already
                // there, which prevents a second entry when the group added it first.
                if (toolPistonGroup != value)
                {
                    if (toolPistonGroup != null)
                    {
                        toolPistonGroup.ToolPistons.Remove(this);
                    }
                    toolPistonGroup = value;
                    if (value != null && !value.ToolPistons.Contains(this))
                    {
                        value.ToolPistons.Add(this);
                    }
                    OnPropertyChanged(() => ToolPistonGroup);
                }
            }
        }
        #endregion NavigationProperties
        #endregion DatabaseMembers

        #region EntityFramework Properties

        protected internal virtual ObservableCollection<DefaultToolPair> DefaultToolPairs
        {
            get
            {
                return defaultToolPairs;
            }
        }

        protected internal virtual ObservableCollection<ToolPistonToolListCombination> ToolPistonToolListCombinations
        {
            get { return toolPistonToolListCombinations; }
        }

        #endregion EntityFramework Properties

        #region Methods
        /// <summary>
        /// Returns null when Name was never set, because the field starts null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Copies only Name, ToolPistonGroup and ToolType; tool lists, default tool pairs and Id
        /// are not copied. Assigning the group through the interface also adds the copy to that
        /// group's ToolPistons.
        /// </summary>
        public IToolPiston Copy()
        {
            IToolPiston tool = new ToolPiston();

            tool.Name = Name;
            tool.ToolPistonGroup = ToolPistonGroup;
            tool.ToolType = ToolType;

            return tool;
        }

        #endregion Methods

        #region Event Handling

        private void UpdateToolPistonToolListCombinations(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Both handlers are detached while this one works, so the changes it causes do not
            // call UpdateToolLists and echo back here; they are reattached at the end.
            iToolLists.CollectionChanged -= iToolListsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged -= toolPistonToolListCombinationsCollectionHandler;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IToolList item in e.NewItems)
                    {
                        ToolList newToolList = item as ToolList; // Converting to get the sufficient classtype

                        ToolPistonToolListCombination toolPistonToolListCombination = new ToolPistonToolListCombination();

                        // The new combination is given the tool list and this piston and then
                        // passed to Repository.Add; it is not added to
                        // toolPistonToolListCombinations here.
                        toolPistonToolListCombination.Update(newToolList, this);

                        Repository.Add<ToolPistonToolListCombination>(toolPistonToolListCombination);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    foreach (IToolList item in e.OldItems)
                    {
                        ToolList oldToolList = item as ToolList; // Converting to get the sufficient classtype

                        // Linear scan by reference: only the first combination found for each old
                        // tool list is unlinked with Update(null, null) and removed, then the scan
                        // stops.
                        for (int i = 0; i < toolPistonToolListCombinations.Count; i++)
                        {
                            ToolPistonToolListCombination currentToolPistonToolListCombination = toolPistonToolListCombinations[i];

                            if (currentToolPistonToolListCombination.ToolList == oldToolList)
                            {
                                currentToolPistonToolListCombination.Update(null, null);

                                Repository.Remove<ToolPistonToolListCombination>(currentToolPistonToolListCombination);
                                break;
                            }
                        }
                    }
                    // Replace arrives here after its old items are removed and jumps to Add to
                    // create combinations for the new items; Move matches no case and changes
                    // nothing.
                    if (e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        goto case NotifyCollectionChangedAction.Add;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Clear gives no old items; the list is empty, so every combination goes.
                    foreach (ToolPistonToolListCombination currentToolPistonToolListCombination in toolPistonToolListCombinations.ToList())
                    {
                        // The loop walks a ToList copy, so a change to
                        // toolPistonToolListCombinations during the loop cannot invalidate the
                        // enumeration.
                        currentToolPistonToolListCombination.Update(null, null);
                        Repository.Remove<ToolPistonToolListCombination>(currentToolPistonToolListCombination);
                    }
                    break;
            }

            iToolLists.CollectionChanged += iToolListsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;
        }

        /// <summary>
        /// Reverse direction: a combination added or removed, for example by Entity Framework
        /// loading, is reflected in the tool list collection. Replace, Move and Reset are ignored
        /// here.
        /// </summary>
        private void UpdateToolLists(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detaching matters here: without it, iToolLists.Add below would run
            // UpdateToolPistonToolListCombinations and create a second combination for the same
            // tool list.
            iToolLists.CollectionChanged -= iToolListsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged -= toolPistonToolListCombinationsCollectionHandler;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ToolPistonToolListCombination item in e.NewItems)
                    {
                        // Each new combination adds its ToolList, so two combinations for one tool
                        // list put that list into iToolLists twice.
                        iToolLists.Add(item.ToolList);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ToolPistonToolListCombination item in e.OldItems)
                    {
                        // Remove drops only the first equal entry from iToolLists.
                        iToolLists.Remove(item.ToolList);
                    }
                    break;
            }

            iToolLists.CollectionChanged += iToolListsCollectionHandler;
            toolPistonToolListCombinations.CollectionChanged += toolPistonToolListCombinationsCollectionHandler;
        }

        #endregion Event Handling
    }
}
