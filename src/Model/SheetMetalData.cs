/*
 * Base for the data-model entities. It supplies property change notification through BindableBase
 * and delegates the IDataErrorInfo members to a per-instance DataErrorInfoBehavior, whose
 * ErrorChanged event is turned into a change of Error. The repository and logger are resolved
 * lazily through the service locator, or taken from DesignMode in design mode, and are cached in
 * static fields shared by every entity.
 */
using System;
using System.ComponentModel;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.Mvvm;
using CommonServiceLocator;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Behaviors;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.MockUps;
using Melradex.Software.Shared.Cad.Common.Comparer;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Abstract base class delegating Error and [] to a DataErrorInfoBehavior object.
    /// </summary>
    public abstract class SheetMetalData : BindableBase, ISheetMetalData, INotifyErrorAndPropertyChanged, IEntityID, IComparable, IDataErrorInfo
    {
        #region Private Properties

        /// <summary>
        /// Static, so the first entity that asks resolves the instance and every later one, of any
        /// subclass, reuses it. Nothing here resets these fields, so the first value resolved stays
        /// for the rest of the process.
        /// </summary>
        private static IRepository repository;
        private static ILoggerFacade logger;

        #endregion // Private Properties

        #region Public Propeties

        public abstract int Id { get; set; }

        #endregion // Public Propeties

        #region Protected Properties

        protected IDataErrorInfoBehavior DataErrorInfoBehavior { get; private set; }


        protected IRepository Repository
        {
            get
            {
                if (repository == null)
                    repository = !DesignMode.IsInDesignMode
                        ? ServiceLocator.Current.GetInstance<IRepository>("LocalContext")
                        : DesignMode.Repository;

                return repository;
            }
        }


        protected ILoggerFacade Logger
        {
            get
            {
                if (logger == null)
                    logger = !DesignMode.IsInDesignMode ? ServiceLocator.Current.GetInstance<ILoggerFacade>() : DesignMode.Logger;

                return logger;
            }
        }

        #endregion // Protected Properties

        #region Public Constructors

        public SheetMetalData()
        {
            DataErrorInfoBehavior = new DataErrorInfoBehavior();
            // Every error change raises a change of Error, so bindings re-read the summary error
            // as well as the per-property ones.
            DataErrorInfoBehavior.ErrorChanged += (sender, args) => OnPropertyChanged(() => Error);
        }

        #endregion // Public Constructors

        #region Public Methods

        public virtual string Error => DataErrorInfoBehavior.Error;


        public virtual string this[string propertyName]
            => DataErrorInfoBehavior[propertyName];


        /// <summary>
        /// Orders entities by comparing the ToString text of both objects with
        /// AlphaNumericComparer.
        /// </summary>
        public int CompareTo(object value) => AlphaNumericComparer.Comparer(ToString(), value.ToString());

        #endregion // Public Methods
    }
}
