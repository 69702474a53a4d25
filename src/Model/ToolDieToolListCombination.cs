using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    // This class is used for many-to-many relationship between tool lists and tool dies
    public class ToolDieToolListCombination : SheetMetalData
    {
        #region Private Variables

        private ToolList toolList;
        private ToolDie toolDie;

        #endregion //Private Variables


        #region CTORs

        public ToolDieToolListCombination()
        {
        }

        #endregion //CTORs

        #region Public Properties

        public override int Id { get; set; }

        #endregion //Public Properties

        #region Internal Properties

        /// <summary>
        /// Foreign keys for the two sides; null while the combination is detached.
        /// </summary>
        internal int? ToolDieId { get; set; }
        internal int? ToolListId { get; set; }

        #endregion //Internal Properties

        #region Protected Properties

        protected internal virtual ToolDie ToolDie
        {
            get { return toolDie; }
            set
            {
                // The reference check skips Update when the value is unchanged, which also stops
                // the collection changes that Update causes from looping back into this setter.
                if (!ReferenceEquals(toolDie, value))
                {
                    Update(this.toolList, value);
                    OnPropertyChanged(() => ToolDie);
                }
            }
        }

        protected internal virtual ToolList ToolList
        {
            get { return toolList; }
            set
            {
                if (!ReferenceEquals(toolList, value))
                {
                    Update(value, this.toolDie);
                    OnPropertyChanged(() => ToolList);
                }
            }
        }

        #endregion //Protected Properties


        #region Internal Methods

        /// <summary>
        /// Sets both ends at once and keeps the back-reference collections on ToolDie and ToolList
        /// matching; passing nulls detaches the combination from both sides.
        /// </summary>
        internal void Update(ToolList toolListValue, ToolDie toolDieValue)
        {
            //Remove it from the old tool
            ToolDie oldToolDie = this.toolDie;
            // The old sides are detached before the fields change, so the combination is never
            // listed under a die or tool list it no longer points to.
            if (oldToolDie != null)
                oldToolDie.ToolDieToolListCombinations.Remove(this);

            ToolList oldToolList = this.toolList;
            if (oldToolList != null)
                oldToolList.ToolDieToolListCombinations.Remove(this);

            //Establish the new values
            this.toolDie = toolDieValue;
            this.toolList = toolListValue;

            //If the value does not already contain this object, add it to the new value
            if (toolListValue != null && !toolListValue.ToolDieToolListCombinations.Contains(this))
                toolListValue.ToolDieToolListCombinations.Add(this);

            //If the value does not already contain this object, add it to the new value
            if (toolDieValue != null && !toolDieValue.ToolDieToolListCombinations.Contains(this))
                toolDieValue.ToolDieToolListCombinations.Add(this);
        }

        #endregion //Internal Methods
    }
}
