/*
 * Links a Sheet, a ToolDie, a ToolPiston and an optional Machine into one default pairing, exposed
 * through IDefaultToolPair by setters that cast to the concrete types. Each reference setter moves
 * this pair between the related objects' DefaultToolPairs collections, reruns its check and raises
 * a change. The constructor runs the same checks, so a fresh pair starts with errors for the
 * missing sheet and tools. GetToolPair searches every default pair in the shared repository for a
 * sheet and machine and builds a ToolPair from a single match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Describes default tool-pair for specified sheet on the specfied machine.
    /// </summary>
    public class DefaultToolPair : SheetMetalData, IDefaultToolPair
    {
        #region Public Constructors

        public DefaultToolPair()
        {
            // Registers the four properties with the error behavior, then runs every check once.
            // Sheet, ToolDie and ToolPiston start with errors because their fields are still null,
            // while Machine ends without one.
            DataErrorInfoBehavior.Add(() => ((IDefaultToolPair)this).Sheet);
            DataErrorInfoBehavior.Add(() => ((IToolPair)this).ToolDie);
            DataErrorInfoBehavior.Add(() => ((IToolPair)this).ToolPiston);
            DataErrorInfoBehavior.Add(() => ((IDefaultToolPair)this).Machine);

            CheckSheet();
            CheckToolDie();
            CheckToolPiston();
            CheckMachine();
        }
        #endregion

        #region Interface Implementations

        ISheet IDefaultToolPair.Sheet
        {
            get
            {
                return Sheet;
            }
            set
            {
                // The cast throws InvalidCastException for an ISheet that is not a Sheet, while
                // null passes through and clears the link; the die, piston and machine setters
                // below cast the same way.
                Sheet = (Sheet)value;
            }
        }

        IToolDie IToolPair.ToolDie
        {
            get
            {
                return ToolDie;
            }
            set
            {
                ToolDie = (ToolDie)value;
            }
        }

        IToolPiston IToolPair.ToolPiston
        {
            get
            {
                return ToolPiston;
            }
            set
            {
                ToolPiston = (ToolPiston)value;
            }
        }

        IMachine IDefaultToolPair.Machine
        {
            get
            {
                return Machine;
            }
            set
            {
                Machine = (Machine)value;
            }
        }

        public override int Id { get; set; }
        #endregion // Interface Implementations

        #region Protected Properties
        protected internal int? SheetId { get; set; }
        protected internal int? ToolPistonId { get; set; }
        protected internal int? ToolDieId { get; set; }
        protected internal int? MachineId { get; set; }
        #endregion // Protected Properties

        #region Protected Methods

        protected internal virtual Sheet Sheet
        {
            get
            {
                return sheet;
            }
            set
            {
                if (sheet != value)
                {
                    // Detach old value.
                    var sheetOld = sheet;
                    // The field is cleared before this pair is removed from the old sheet's
                    // collection, so a call back into this setter with null finds no change and
                    // returns. Contains then keeps the pair in the new sheet's collection only
                    // once. The ToolDie, ToolPiston and Machine setters follow the same steps.
                    if (sheet != null)
                    {
                        sheet = null;
                        sheetOld.DefaultToolPairs.Remove(this);
                    }

                    // Attach new value.
                    sheet = value;
                    if (value != null && !value.DefaultToolPairs.Contains(this))
                        value.DefaultToolPairs.Add(this);

                    // Check constraint.
                    CheckSheet();

                    OnPropertyChanged(() => Sheet);
                }
            }
        }

        protected internal virtual ToolDie ToolDie
        {
            get
            {
                return toolDie;
            }
            set
            {
                if (toolDie != value)
                {
                    // Detach old value.
                    var toolDieOld = toolDie;
                    if (toolDie != null)
                    {
                        toolDie = null;
                        toolDieOld.DefaultToolPairs.Remove(this);
                    }

                    // Attach new value.
                    toolDie = value;
                    if (value != null && !value.DefaultToolPairs.Contains(this))
                        value.DefaultToolPairs.Add(this);

                    // Check constraint.
                    CheckToolDie();

                    OnPropertyChanged(() => ToolDie);
                }
            }
        }

        protected internal virtual ToolPiston ToolPiston
        {
            get
            {
                return toolPiston;
            }
            set
            {
                if (toolPiston != value)
                {
                    // Detach old value.
                    var toolPistonOld = toolPiston;
                    if (toolPiston != null)
                    {
                        toolPiston = null;
                        toolPistonOld.DefaultToolPairs.Remove(this);
                    }

                    // Attach new value.
                    toolPiston = value;
                    if (value != null && !value.DefaultToolPairs.Contains(this))
                        value.DefaultToolPairs.Add(this);

                    // Check constraint.
                    CheckToolPiston();

                    OnPropertyChanged(() => ToolPiston);
                }
            }
        }

        protected internal virtual Machine Machine
        {
            get
            {
                return machine;
            }
            set
            {
                if (machine != value)
                {
                    // Detach old value.
                    var machineOld = machine;
                    if (machine != null)
                    {
                        machine = null;
                        machineOld.DefaultToolPairs.Remove(this);
                    }

                    // Attach new value.
                    machine = value;
                    if (value != null && !value.DefaultToolPairs.Contains(this))
                        value.DefaultToolPairs.Add(this);

                    // Check constraint.
                    CheckMachine();

                    OnPropertyChanged(() => Machine);
                }
            }
        }

        #endregion // Protected Methods
        #region Public Methods
        /// <summary>
        /// The copy keeps the machine and both tools, and their setters add it to those objects'
        /// DefaultToolPairs right away. It has no sheet, so assigning null changes nothing and the
        /// sheet error from the constructor stays until a sheet is set.
        /// </summary>
        public IDefaultToolPair Copy()
        {
            return new DefaultToolPair
            {
                Machine = this.Machine,
                Sheet = null,
                ToolPiston = this.ToolPiston,
                ToolDie = this.ToolDie
            };
        }

        /// <summary>
        /// Uses none of this instance's own references and searches every default pair in the
        /// repository, comparing sheet and machine with ==. The machine must match as well, so a
        /// null machine matches only pairs without one, and a null sheet returns null without
        /// querying.
        /// </summary>
        public IToolPair GetToolPair(ISheet sheet, IMachine machine)
        {
            IToolPair result = null;

            if (sheet != null)
            {
                var defaultToolPairQuery = from toolPair in Repository.GetDefaultToolPairs()
                                           where toolPair.Sheet == sheet && toolPair.Machine == machine
                                           select toolPair;

                var defaultToolPairs = defaultToolPairQuery.ToList();
                // Only a single match yields a result: a new ToolPair carrying that pair's die and
                // piston but not its sheet or machine. No match, or several, gives null.
                if (defaultToolPairs.Count == 1)
                {
                    result = new ToolPair();
                    result.ToolDie = defaultToolPairs[0].ToolDie;
                    result.ToolPiston = defaultToolPairs[0].ToolPiston;
                }
                else if (defaultToolPairs.Count == 0)
                {
                    result = null;
                }
                else
                {
                    // This should not happen: the same combination of machine, sheet and tools exists more than once.
                    result = null;
                }
            }
            return result;
        }

        #endregion // Public Methods

        #region Private Fields
        private Sheet sheet;
        private ToolDie toolDie;
        private ToolPiston toolPiston;
        private Machine machine;
        #endregion // Private Fields

        #region Private Methods

        /// <summary>
        /// Each check computes an error that stays empty when the reference is present, and always
        /// calls SetError. A setter that fills the reference therefore clears the error left by the
        /// constructor, and clearing the reference brings it back.
        /// </summary>
        private void CheckSheet()
        {
            var error = string.Empty;
            if (Sheet == null)
            {
                error = LocalizationProvider.Current.GetLocalizedMelradexMessage(60547, "Blechverweis darf nicht leer sein!");
            }
            DataErrorInfoBehavior.SetError(() => Sheet, error);
        }

        private void CheckToolDie()
        {
            var error = string.Empty;
            if (ToolDie == null)
            {
                error = LocalizationProvider.Current.GetLocalizedMelradexMessage(60548, "Verweis auf das Unterwerkzeug darf nicht leer sein!");
            }
            DataErrorInfoBehavior.SetError(() => ToolDie, error);
        }

        private void CheckToolPiston()
        {
            var error = string.Empty;
            if (ToolPiston == null)
            {
                error = LocalizationProvider.Current.GetLocalizedMelradexMessage(60549, "Verweis auf das Oberwerkzeug darf nicht leer sein!");
            }
            DataErrorInfoBehavior.SetError(() => ToolPiston, error);
        }

        private void CheckMachine()
        {
            // The error is always empty, so Machine never reports an error whatever its value.
            var error = string.Empty;
            // Machine is not always mandatory
            DataErrorInfoBehavior.SetError(() => Machine, error);
        }
        #endregion // Private Methods



    }
}
