/*
 * Holds one z-shortening entry of a machine bending: an offset and the z-shortening value. It
 * keeps its owner link in step with that bending's MachineBendingZShortenings collection. Offset
 * is validated on each real change through CheckHelper, and the resulting message is recorded with
 * DataErrorInfoBehavior. ZShortening only applies the tolerance rule. Copy duplicates both numbers
 * without the owner or Id.
 */
using System.Collections.Generic;
using System.Linq;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    // ACHTUNG: Sofern Änderungen an den Attributen vorgenommen werden, sind diese auch in den zugehörigen Gegenstücken
    // sowie in den entsprechenden Hilfsklassen durchzuführen.

    /// <summary>
    /// Data container class for MachineBending z-shortening. Collected by a MachineBending.
    /// </summary>
    public class MachineBendingZShortening : SheetMetalData, IMachineBendingZShortening
    {
        #region private attributes

        private double offset = 0.0;
        private double zshortening;

        private MachineBending machineBending;

        #endregion

        #region constructors

        public MachineBendingZShortening()
        {
            // ---------- Validation Rules ----------
            // WICHTIG: zur Validierung benötigte Subtypen (u.a. Collections) müssen hier noch angegeben werden!
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingZShortening) this).MachineBending);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingZShortening) this).Offset);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingZShortening) this).ZShortening);
        }

        #endregion

        #region IMachineBendingZShortening implementation

        public double Offset
        {
            get => this.offset;

            set
            {
                // Returns without validation or notification when CheckHelper.AreValuesEqual
                // reports the old and new offset equal within Precisions.PrecisionDoubleType.
                if (CheckHelper.AreValuesEqual(this.offset, value, Precisions.PrecisionDoubleType))
                {
                    return;
                }

                // Eigenschaften werden nur verändert, sofern es Unterschiede gibt.
                string errorMessage = string.Empty;

                // Ist jeweils zusätzlich anlagenspezifisch sicherzustellen.
                CheckHelper.CheckValueIsPositive(value, out errorMessage);

                // The message from CheckValueIsPositive replaces any earlier Offset error, so a
                // later valid value can clear it.
                this.DataErrorInfoBehavior.SetError(() => this.Offset, errorMessage);

                // The value is stored and announced even when the check produced an error, so an
                // invalid offset stays visible and flagged rather than rejected.
                this.offset = value;
                this.OnPropertyChanged(() => this.Offset);
            }
        }

        public double ZShortening
        {
            get => this.zshortening;
            set
            {
                // Fully qualified because this file does not import System. As with the other
                // setters, only differences above Precisions.PrecisionDoubleType are stored.
                if (this.zshortening != value
                    && System.Math.Abs(this.zshortening - value)
                    > Precisions.PrecisionDoubleType)
                {
                    this.zshortening = value;
                    this.OnPropertyChanged(() => this.ZShortening);
                }
            }
        }

        // ReSharper disable once ExplicitInterfaceImplementationTooComplexForAutoProperty
        IMachineBending IMachineBendingZShortening.MachineBending
        {
            get => this.MachineBending;
            set
            {
                // Null is ignored here; a non-MachineBending value makes the cast throw
                // InvalidCastException.
                if (value == null)
                {
                    return;
                }

                this.MachineBending = (MachineBending) value;
            }
        }

        #endregion

        #region ISheetMetalData Implementierung

        public override int Id { get; set; }

        #endregion

        #region local attributes

        protected internal virtual int? MachineBendingId { get; set; }

        protected internal virtual MachineBending MachineBending
        {
            get => this.machineBending;
            set
            {
                if (!ReferenceEquals(this.machineBending, value))
                {
                    MachineBending previousMachineBending = this.machineBending;

                    if (this.machineBending != null)
                    {
                        // Clearing before Remove and assigning before Add make a re-entrant call
                        // with the same reference stop at ReferenceEquals, while Contains prevents
                        // duplicate listing.
                        this.machineBending = null;
                        previousMachineBending.MachineBendingZShortenings.Remove(this);
                    }

                    this.machineBending = value;

                    if (value != null && !value.MachineBendingZShortenings.Contains(this))
                    {
                        value.MachineBendingZShortenings.Add(this);
                    }

                    this.OnPropertyChanged(() => this.MachineBending);
                }
            }
        }
        #endregion

        #region public methods

        public IMachineBendingZShortening Copy()
        {
            // Assigning Offset through its setter re-runs the positivity check on the copy, unless
            // the value equals the starting 0.0 within tolerance.
            return new MachineBendingZShortening()
                       {
                           Offset = this.Offset,
                           ZShortening = this.ZShortening
                       };
        }

        #endregion
    }
}
