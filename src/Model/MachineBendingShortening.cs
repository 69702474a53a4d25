/*
 * Holds one shortening entry of a machine bending: an inclusive angle, a radius and an optional
 * shortening value. It keeps its owner link in step with that bending's MachineBendingShortenings
 * collection. Setters skip changes within Precisions.PrecisionDoubleType, and the nullable
 * Shortening treats any switch between null and a number as a change. Only the class-level
 * MachineBending setter maintains the collection; the interface setter merely forwards non-null
 * values to it. Copy duplicates the three values without the owner or Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    // ACHTUNG: Sofern Änderungen an den Attributen vorgenommen werden, ist sicherzustellen, dass diese auch in den zugehörigen Gegenstücken
    // sowie in den entsprechenden Hilfsklassen durchgeführt werden.

    /// <summary>
    /// Data container class for MachineBending shortenings. Collected by a MachineBending.
    /// </summary>
    public class MachineBendingShortening : SheetMetalData, IMachineBendingShortening
    {
        #region private attributes

        /// <summary>
        /// Starts at 90.0, so a fresh entry already has an angle before any setter runs.
        /// </summary>
        private double inclusiveAngle = 90.0;
        private double radius;
        private double? shortening;

        private MachineBending machineBending;

        #endregion

        #region constructors

        public MachineBendingShortening()
        {
            // ---------- Validation Rules ----------
            // WICHTIG: zur Validierung benötigte Subtypen (u.a. Collections) müssen hier noch angegeben werden!
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingShortening) this).InclusiveAngle);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingShortening) this).MachineBending);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingShortening) this).Radius);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingShortening) this).Shortening);
        }

        #endregion

        #region IMachineBendingShortening implementation

        public double InclusiveAngle
        {
            get => this.inclusiveAngle;
            set
            {
                // A change is applied only if it is larger than Precisions.PrecisionDoubleType.
                // Equal, near-equal and NaN values are ignored without notification.
                if (this.inclusiveAngle != value
                    && Math.Abs(this.inclusiveAngle - value)
                    > Precisions.PrecisionDoubleType)
                {
                    this.inclusiveAngle = value;
                    this.OnPropertyChanged(() => this.InclusiveAngle);
                }
            }
        }

        public double Radius
        {
            get => this.radius;
            set
            {
                // Uses the same tolerance rule as InclusiveAngle.
                if (this.radius != value
                    && Math.Abs(this.radius - value)
                    > Precisions.PrecisionDoubleType)
                {
                    this.radius = value;
                    this.OnPropertyChanged(() => this.Radius);
                }
            }
        }

        public double? Shortening
        {
            get => this.shortening;
            set
            {
                // Lifted comparison on the nullable: null against null counts as equal and exits
                // here, while null against 2.5 counts as different and continues.
                if (this.shortening != value)
                {
                    if (this.shortening.HasValue && value.HasValue)
                    {
                        // When both sides hold numbers, a difference within the tolerance returns
                        // before the notification. For example, 2.5 to 2.5 plus half the tolerance
                        // keeps 2.5 and stays silent.
                        if (Math.Abs(this.shortening.Value - value.Value) > Precisions.PrecisionDoubleType)
                        {
                            this.shortening = value;
                        }
                        else return;
                    }
                    else
                    {
                        // Exactly one side is null at this point. Clearing a value stores null,
                        // and going from null to a number such as 2.5 stores that number; both
                        // then notify.
                        if (!value.HasValue)
                        {
                            this.shortening = null;
                        }
                        else
                        {
                            if (!this.shortening.HasValue)
                            {
                                this.shortening = value;
                            }
                        }
                    }

                    this.OnPropertyChanged(() => this.Shortening);
                }
            }
        }

        // ReSharper disable once ExplicitInterfaceImplementationTooComplexForAutoProperty
        IMachineBending IMachineBendingShortening.MachineBending
        {
            get => this.MachineBending;
            set
            {
                // Null is ignored, so the interface cannot detach the entry; a non-MachineBending
                // value makes the cast throw InvalidCastException.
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

                    // The field is cleared before leaving the old collection and set before
                    // joining the new one. A re-entrant call with the same reference therefore
                    // stops at ReferenceEquals.
                    if (this.machineBending != null)
                    {
                        this.machineBending = null;
                        previousMachineBending.MachineBendingShortenings.Remove(this);
                    }

                    this.machineBending = value;

                    // Contains prevents a second listing if the bending's collection already holds
                    // this entry.
                    if (value != null && !value.MachineBendingShortenings.Contains(this))
                    {
                        value.MachineBendingShortenings.Add(this);
                    }

                    this.OnPropertyChanged(() => this.MachineBending);
                }
            }
        }

        #endregion

        #region public methods

        public IMachineBendingShortening Copy()
        {
            // The copy starts with MachineBending null and Id 0. A null Shortening is copied as
            // null, so no notification fires for it.
            return new MachineBendingShortening()
                       {
                           InclusiveAngle = this.InclusiveAngle,
                           Shortening = this.Shortening,
                           Radius = this.Radius
                       };
        }

        #endregion
    }
}
