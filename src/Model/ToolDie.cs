/*
 * Models a bend tool die that keeps two views of its tool lists in step: the interface collection
 * handed out as ToolLists and the concrete join entities that link the die to each ToolList.
 * Adding or removing a tool list through the interface creates or detaches a combination and
 * passes it to Repository. Changes to the combination collection are copied back into the tool
 * list view. Each of the two handlers unhooks both handlers while it works, so its own mirror edit
 * does not bounce back. Default tool pairs are held in a similar pair of collections, with a
 * listener given actions that set or clear each pair's ToolDie, and assigning ToolDieGroup also
 * updates that group's ToolDies.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Behaviors;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolDie : SheetMetalData, IToolDie
    {
        #region Private Variables

        private string name;
        private BendToolType toolType;
        private ToolDieGroup toolDieGroup;

        /// <summary>
        /// Interface view of the linked tool lists, kept in step with toolDieToolListCombinations
        /// by the two handlers below.
        /// </summary>
        private ObservableCollection<IToolList> iToolLists;
        /// <summary>
        /// Join entities, one per linked tool list; ToolDieToolListCombination.Update also places
        /// each one in its ToolList's own combination collection.
        /// </summary>
        private ObservableCollection<ToolDieToolListCombination> toolDieToolListCombinations;
        /// <summary>
        /// Kept in fields so each handler can detach and reattach both subscriptions around its
        /// mirror edit.
        /// </summary>
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler iToolListsCollectionHandler;
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler toolDieToolListCombinationsCollectionHandler;

        private ObservableCollection<DefaultToolPair> defaultToolPairs;
        /// <summary>
        /// Interface-typed twin of defaultToolPairs, exposed through ITool.DefaultToolPairs.
        /// </summary>
        private ObservableCollection<IDefaultToolPair> iDefaultToolPairs;
        private SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair> defaultToolPairCollectionListener;
        /// <summary>
        /// Both actions cast to DefaultToolPair, so a pair of any other IDefaultToolPair type
        /// throws InvalidCastException when an action runs on it.
        /// </summary>
        private Action<IDefaultToolPair> addDefaultToolPairAction;
        private Action<IDefaultToolPair> removeDefaultToolPairAction;

        #endregion //Private Variables

        #region CTORs

        public ToolDie()
        {
            iToolLists = new ObservableCollection<IToolList>();
            toolDieToolListCombinations = new ObservableCollection<ToolDieToolListCombination>();
            defaultToolPairs = new ObservableCollection<DefaultToolPair>();
            iDefaultToolPairs = new ObservableCollection<IDefaultToolPair>();

            DataErrorInfoBehavior.Add(() => ((IToolDie)this).Name);
            DataErrorInfoBehavior.Add(() => ((IToolDie)this).DefaultToolPairs);
            DataErrorInfoBehavior.Add(() => ((IToolDie)this).ToolDieGroup);
            DataErrorInfoBehavior.Add(() => ((IToolDie)this).ToolLists);
            DataErrorInfoBehavior.Add(() => ((IToolDie)this).ToolType);


            //Subscribe to collection changes
            iToolListsCollectionHandler = UpdateToolDieToolListCombinations;
            toolDieToolListCombinationsCollectionHandler = UpdateToolLists;
            iToolLists.CollectionChanged += iToolListsCollectionHandler;
            toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;



            //Establish the add/remove delegates for the default tool pairs
            addDefaultToolPairAction = (defaultToolPair) => ((DefaultToolPair)defaultToolPair).ToolDie = this;
            removeDefaultToolPairAction = (defaultToolPair) => ((DefaultToolPair)defaultToolPair).ToolDie = null;

            //Subscribe to changes on the default tool pair list
            defaultToolPairCollectionListener = new SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair>(addDefaultToolPairAction, removeDefaultToolPairAction);
            // The listener receives the interface collection and the concrete collection as a
            // pair, along with the actions that set and clear each pair's back-reference to this
            // die.
            defaultToolPairCollectionListener.Subscribe(iDefaultToolPairs, defaultToolPairs);
        }

        #endregion //CTORs

        #region ITool

        public string Name
        {
            get { return name; }
            set
            {
                // Comparison is ordinal, so "Die" and "die" count as different names. A null value
                // is stored as an empty string, but the field starts as null, so the getter
                // returns null until the first assignment.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0)
                {
                    if (value == null) name = string.Empty;
                    else name = value;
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


        /// <summary>
        /// Setting through the interface casts to the concrete ToolDieGroup: null passes through,
        /// and any other IToolDieGroup implementation throws InvalidCastException.
        /// </summary>
        IToolDieGroup IToolDie.ToolDieGroup
        {
            get { return this.ToolDieGroup; }
            set { this.ToolDieGroup = (ToolDieGroup)value; }
        }

        /// <summary>
        /// Callers edit this collection to link or unlink tool lists, and
        /// UpdateToolDieToolListCombinations turns each edit into combinations.
        /// </summary>
        ObservableCollection<IToolList> ITool.ToolLists
        {
            get { return iToolLists; }
        }

        ObservableCollection<IDefaultToolPair> ITool.DefaultToolPairs
        {
            get { return iDefaultToolPairs; }
        }

        #endregion ITool

        #region Public Properties

        public override int Id { get; set; }

        #endregion //Public Properties

        #region Internal Properties

        internal int? ToolDieGroupId { get; set; }

        #endregion //Internal Properties

        #region Protected Properties

        protected internal virtual ToolDieGroup ToolDieGroup
        {
            get { return toolDieGroup; }
            set
            {
                // Assigning the same group again changes nothing and raises no notification. The
                // Contains check keeps the die from appearing twice if it is already in the new
                // group's ToolDies.
                if (!ReferenceEquals(toolDieGroup, value))
                {
                    //Remove this from the dies list in the old Tool Die Group
                    if (toolDieGroup != null) toolDieGroup.ToolDies.Remove(this);

                    //Establish the new tool die group value
                    toolDieGroup = value;

                    //Add this to the new Tool Die Group's dies list
                    if (value != null && !value.ToolDies.Contains(this)) value.ToolDies.Add(this);


                    OnPropertyChanged(() => ToolDieGroup);
                }
            }
        }

        /// <summary>
        /// Concrete counterpart of iDefaultToolPairs, paired with it by the listener set up in the
        /// constructor.
        /// </summary>
        protected internal virtual ObservableCollection<DefaultToolPair> DefaultToolPairs
        {
            get { return defaultToolPairs; }
        }

        /// <summary>
        /// Filled and emptied by ToolDieToolListCombination.Update; UpdateToolLists echoes each
        /// change into iToolLists.
        /// </summary>
        protected internal virtual ObservableCollection<ToolDieToolListCombination> ToolDieToolListCombinations
        {
            get { return toolDieToolListCombinations; }
        }


        #endregion //Protected Properties

        #region Public Methods

        /// <summary>
        /// Returns null for a die whose Name was never set.
        /// </summary>
        public override string ToString() => Name;

        #endregion

        #region IEntityCopy

        /// <summary>
        /// The copy gets only Name, group and tool type, so Id stays 0 and its tool lists and
        /// default tool pairs start empty. Assigning the group puts the copy into the same group's
        /// ToolDies as the original.
        /// </summary>
        public IToolDie Copy()
        {
            IToolDie copy = new ToolDie();
            copy.Name = this.Name;
            copy.ToolDieGroup = this.ToolDieGroup;
            copy.ToolType = this.ToolType;
            return copy;
        }

        #endregion

        #region Exposed To Properties Event Responders

        //Respond to changes to the tool lists collection
        private void UpdateToolDieToolListCombinations(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Stop responding to changes
            this.iToolLists.CollectionChanged -= iToolListsCollectionHandler;
            // Both handlers are detached because combination.Update edits
            // toolDieToolListCombinations. That would run UpdateToolLists and add the tool list to
            // iToolLists a second time, which would re-enter this handler.
            this.toolDieToolListCombinations.CollectionChanged -= toolDieToolListCombinationsCollectionHandler;

            // A Replace is mirrored as a Remove followed by an Add, and a Reset (Clear) removes
            // every combination; a Move changes nothing.
            switch (e.Action)
            {
                // An added item that is not a ToolList becomes null after the as-cast, leaving a
                // combination tied to this die only.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                    //Go through the items added
                    foreach (IToolList item in e.NewItems)
                    {
                        //Cast the item properly
                        ToolList toolList = item as ToolList;

                        //Create the combination
                        ToolDieToolListCombination combination = new ToolDieToolListCombination();
                        
                        //Let it self-assemble its internals
                        combination.Update(toolList, this);

                        //Add it to the database context.
                        Repository.Add(combination);
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:

                    foreach (IToolList toolList in e.OldItems)
                    {
                        //Cast the item properly
                        ToolList list = toolList as ToolList;

                        // Only the first combination whose ToolList is the same reference is
                        // detached, and an old list with no match is skipped. Breaking right after
                        // Update matters, because Update(null, null) removes that combination from
                        // toolDieToolListCombinations and shifts the later indexes.
                        for (int count = 0; count < toolDieToolListCombinations.Count; count++)
                        {
                            //Grab the item
                            ToolDieToolListCombination combination = toolDieToolListCombinations[count];

                            //If the object is in the list, let it update itself
                            if (ReferenceEquals(combination.ToolList, list))
                            {
                                combination.Update(null, null);
                                Repository.Remove(combination);
                                break;
                            }
                        }
                    }
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                    {
                        // The old lists were detached above, and jumping to Add then links the new
                        // ones; for example, replacing A with B leaves a single combination, for
                        // B.
                        goto case System.Collections.Specialized.NotifyCollectionChangedAction.Add;
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // ToList takes a snapshot because Update(null, null) removes each combination
                    // from toolDieToolListCombinations. Changing a collection inside its own
                    // foreach would throw InvalidOperationException.
                    foreach (ToolDieToolListCombination combination in toolDieToolListCombinations.ToList())
                    {
                        combination.Update(null, null);
                        Repository.Remove(combination);
                    }
                    break;
            }


            //Resume subscription to collection changes
            this.iToolLists.CollectionChanged += iToolListsCollectionHandler;
            // If any step above throws, these lines are not reached and both collections stay
            // unlinked from their handlers.
            this.toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;
        }


        private void UpdateToolLists(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Stop responding to changes
            this.iToolLists.CollectionChanged -= iToolListsCollectionHandler;
            // Detaching both handlers stops the iToolLists edits below from running
            // UpdateToolDieToolListCombinations, which would create or remove combinations a
            // second time.
            this.toolDieToolListCombinations.CollectionChanged -= toolDieToolListCombinationsCollectionHandler;

            // Only Add and Remove are mirrored here; other actions change nothing in iToolLists.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // A combination added from the ToolList side, such as through its ToolDie
                    // setter, arrives here. If that combination has no ToolList yet, null is
                    // appended.
                    foreach (ToolDieToolListCombination item in e.NewItems)
                        iToolLists.Add(item.ToolList);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Remove drops only the first equal entry, so a list that appears twice in
                    // iToolLists stays once.
                    foreach (ToolDieToolListCombination item in e.OldItems)
                        iToolLists.Remove(item.ToolList);
                    break;
            }


            //Resume subscription to collection changes
            this.iToolLists.CollectionChanged += iToolListsCollectionHandler;
            this.toolDieToolListCombinations.CollectionChanged += toolDieToolListCombinationsCollectionHandler;
        }

        #endregion //Exposed to Properties
    }
}
