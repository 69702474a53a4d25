using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Class for sync two different kinds of collections.
    /// </summary>
    /// <typeparam name="TInterface">The type of the interface items in the interface collection.</typeparam>
    /// <typeparam name="TModel">The type of the model items in the model collection.</typeparam>
    /// <remarks>To sync databound observablecollection one have to manage only one kind of collection.
    /// Changes in the other are not detected. This class provides a solution be manage two kinds of
    /// observable collections. The first managed collection can contain interface object and the second collection
    /// contains the model and the model is derived of the interface.
    /// Changes to one collection are synced with the other collection.</remarks>
    internal class SyncObservableCollectionListener<TInterface,TModel> 
        where TInterface: class
        where TModel : TInterface
    {
        /// <summary>
        /// Everything is held weakly, so the listener does not keep the collections or the actions
        /// alive. Owners must hold strong references themselves.
        /// </summary>
        private WeakReference<ObservableCollection<TInterface>> interfaceCollectionWeakReference;
        private WeakReference<ObservableCollection<TModel>> modelCollectionWeakReference;
        private WeakReference<Action<TInterface>> addActionWeakReference;
        private WeakReference<Action<TInterface>> removeActionWeakReference;
        /// <summary>
        /// One handler instance serves both collections, so it can be detached and reattached with
        /// -= and += while syncing.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionHandler;

        public SyncObservableCollectionListener()
        {
            collectionHandler = new NotifyCollectionChangedEventHandler(SyncCollection);
        }

        
        public SyncObservableCollectionListener(Action<TInterface> addAction, Action<TInterface> removeAction):this()
        {
            if (addAction != null)
            {
                addActionWeakReference = new WeakReference<Action<TInterface>>(addAction);
            }
            if (removeAction != null)
            {
                removeActionWeakReference = new WeakReference<Action<TInterface>>(removeAction);
            }
        }

        public void Subscribe(ObservableCollection<TInterface> interfaceCollection, ObservableCollection<TModel> modelCollection )
        {
            // Subscribe may be called again without calling Unsubscribe, but the handler would
            // then stay attached to the earlier collections too.
            interfaceCollection.CollectionChanged += collectionHandler;
            interfaceCollectionWeakReference = new WeakReference<ObservableCollection<TInterface>>(interfaceCollection);
            modelCollection.CollectionChanged += collectionHandler;
            modelCollectionWeakReference = new WeakReference<ObservableCollection<TModel>>(modelCollection);
        }

        public void Unsubscribe()
        {
            ObservableCollection<TInterface> tmpInterfaceCollection = null;
            if(interfaceCollectionWeakReference!=null && interfaceCollectionWeakReference.TryGetTarget(out tmpInterfaceCollection))
            {
                tmpInterfaceCollection.CollectionChanged -= collectionHandler;
            }
            interfaceCollectionWeakReference = null;

            ObservableCollection<TModel> tmpModelCollection = null;
            if(modelCollectionWeakReference!=null && modelCollectionWeakReference.TryGetTarget(out tmpModelCollection))
            {
                tmpModelCollection.CollectionChanged -= collectionHandler;
            }
            modelCollectionWeakReference = null;
        }

        private void SyncCollection(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<TInterface> tmpInterfaceCollection = null;
            ObservableCollection<TModel> modelCollection = null;
            // Assumes Subscribe has run, because the weak references are not null-checked here. If
            // either collection has been collected, nothing is synced.
            interfaceCollectionWeakReference.TryGetTarget(out tmpInterfaceCollection);
            modelCollectionWeakReference.TryGetTarget(out modelCollection);
            if (tmpInterfaceCollection != null && modelCollection != null)
            {
                // The sender decides the direction: a change on one side is copied to the other
                // side.
                if (sender == tmpInterfaceCollection)
                {
                    SyncCollection(modelCollection, e);
                }
                else if (sender == modelCollection)
                {
                    SyncCollection(tmpInterfaceCollection, e);
                }
            }
        }

        /// <summary>
        /// T is TModel when copying to the model list, so an interface item that is not a TModel
        /// fails at the foreach cast.
        /// </summary>
        private void SyncCollection<T>(ObservableCollection<T> toSyncCollection, NotifyCollectionChangedEventArgs e) where T : TInterface
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The handler is detached from the target while mirroring the change.
                    // Otherwise the target's own change event would sync straight back and loop.
                    toSyncCollection.CollectionChanged -= collectionHandler;
                    // Items go to the source's index, so both collections keep one order.
                    var index = e.NewStartingIndex;
                    foreach (T item in e.NewItems)
                    {
                        if (index < 0 || index > toSyncCollection.Count)
                        {
                            index = toSyncCollection.Count;
                        }
                        toSyncCollection.Insert(index++, item);
                        Action<TInterface> tmpAddAction = null;
                        if (addActionWeakReference != null && addActionWeakReference.TryGetTarget(out tmpAddAction))
                        {
                            // The add action runs once per item, after the item is in the target
                            // collection.
                            tmpAddAction.Invoke(item);
                        }
                    }
                    toSyncCollection.CollectionChanged += collectionHandler;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    toSyncCollection.CollectionChanged -= collectionHandler;
                    foreach (T item in e.OldItems)
                    {
                        // Remove uses equality and takes out only the first match, so duplicates
                        // are removed one at a time.
                        toSyncCollection.Remove(item);
                        Action<TInterface> tmpRemoveAction = null;
                        if (removeActionWeakReference != null && removeActionWeakReference.TryGetTarget(out tmpRemoveAction))
                        {
                            tmpRemoveAction.Invoke(item);
                        }
                    }
                    toSyncCollection.CollectionChanged += collectionHandler;
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // On Reset the source is already empty and gives no old items. The items to
                    // release are therefore taken from the target before it is cleared.
                    toSyncCollection.CollectionChanged -= collectionHandler;
                    //RemoveActions must be executed on each item.
                    T[] itemsClone = new T[toSyncCollection.Count];
                    // The target is copied to an array first so the remove actions run over a
                    // fixed snapshot.
                    toSyncCollection.CopyTo(itemsClone,0);
                    foreach (T item in itemsClone)
                    {
                        Action<TInterface> tmpRemoveAction = null;
                        if (removeActionWeakReference != null && removeActionWeakReference.TryGetTarget(out tmpRemoveAction))
                        {
                            tmpRemoveAction.Invoke(item);
                        }
                    }
                    toSyncCollection.Clear();
                    toSyncCollection.CollectionChanged += collectionHandler;
                    break;

                // A Replace is mirrored as a Remove of the old items and an Add of the new ones.
                case NotifyCollectionChangedAction.Replace:
                    SyncCollection(toSyncCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems, e.OldStartingIndex));
                    SyncCollection(toSyncCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems, e.NewStartingIndex));
                    break;

                // Move is not mirrored, so the order of the two collections can differ after it.
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

    }
}
