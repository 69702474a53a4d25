/*
 * Holds one production radius of a machine bending and the inclusive angle it applies to. It also
 * keeps the link to the owning MachineBending in step with that bending's
 * MachineBendingProductionRadii collection. The numeric setters ignore changes within
 * Precisions.PrecisionDoubleType, so only real changes raise property notifications. The interface
 * MachineBending setter forwards non-null values to the class-level setter, which moves the item
 * from the old owner's collection to the new one. Two static comparers order instances by radius
 * or by angle, and Copy returns a detached duplicate of the two numbers.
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
    /// Data container class for MachineBending production radii. Collected by a MachineBending.
    /// </summary>
    public class MachineBendingProductionRadius : SheetMetalData, IMachineBendingProductionRadius
    {
        #region private attributes

        /// <summary>
        /// Starts at 90.0, so assigning 90.0 to a new instance is caught by the equality check and
        /// raises no notification.
        /// </summary>
        private double inclusiveAngle = 90.0;
        private double productionRadius;

        private MachineBending machineBending;

        #endregion

        #region constructors

        public MachineBendingProductionRadius()
        {
            // ---------- Validation Rules ----------
            // WICHTIG: zur Validierung benötigte Subtypen (u.a. Collections) müssen hier noch angegeben werden!
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingProductionRadius) this).InclusiveAngle);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingProductionRadius) this).MachineBending);
            this.DataErrorInfoBehavior.Add(() => ((IMachineBendingProductionRadius) this).ProductionRadius);
        }

        #endregion

        #region IMachineBendingProductionRadius implementation

        public double InclusiveAngle
        {
            get => this.inclusiveAngle;
            set
            {
                // A value is taken only if it differs from the current one by more than
                // Precisions.PrecisionDoubleType. Reassigning the same or a near-equal value
                // leaves the field and listeners untouched. A NaN also fails the Math.Abs test, so
                // it is never stored.
                if (this.inclusiveAngle != value
                    && Math.Abs(this.inclusiveAngle - value)
                    > Precisions.PrecisionDoubleType)
                {
                    this.inclusiveAngle = value;
                    this.OnPropertyChanged(() => this.InclusiveAngle);
                }
            }
        }

        public double ProductionRadius
        {
            get => this.productionRadius;
            set
            {
                // The same tolerance rule as InclusiveAngle applies, so a near-equal or NaN radius
                // is dropped silently.
                if (this.productionRadius != value
                    && Math.Abs(this.productionRadius - value)
                    > Precisions.PrecisionDoubleType)
                {
                    this.productionRadius = value;
                    this.OnPropertyChanged(() => this.ProductionRadius);
                }
            }
        }

        // ReSharper disable once ExplicitInterfaceImplementationTooComplexForAutoProperty
        IMachineBending IMachineBendingProductionRadius.MachineBending
        {
            get => this.MachineBending;
            set
            {
                // Null is ignored here, so this interface property cannot detach an item from its
                // bending; only the class-level property can set null.
                if (value == null)
                {
                    return;
                }

                // The cast needs a MachineBending instance; any other IMachineBending
                // implementation throws InvalidCastException.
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
                // Keeps both ends of the association consistent: the item leaves the old bending's
                // MachineBendingProductionRadii and joins the new one's, with one notification per
                // change.
                if (!ReferenceEquals(this.machineBending, value))
                {
                    MachineBending previousMachineBending = this.machineBending;

                    if (this.machineBending != null)
                    {
                        // The field is cleared before Remove. If the removal leads back into this
                        // setter with null, ReferenceEquals matches at once and the call returns
                        // instead of recursing.
                        this.machineBending = null;
                        previousMachineBending.MachineBendingProductionRadii.Remove(this);
                    }

                    // The field is assigned before Add for the same reason, and Contains keeps the
                    // item from being listed twice in the new bending.
                    this.machineBending = value;

                    if (value != null && !value.MachineBendingProductionRadii.Contains(this))
                    {
                        value.MachineBendingProductionRadii.Add(this);
                    }

                    this.OnPropertyChanged(() => this.MachineBending);
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Methode zum Vergleich des Produktionsradius
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareRadius(
            IMachineBendingProductionRadius x,
            IMachineBendingProductionRadius y)
        {
            // Null sorts before any instance, and two nulls compare equal: (null, r) gives -1 and
            // (r, null) gives 1.
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Radii are compared exactly, with no tolerance. For example, 2.0 against 1.5 gives 1.
            // If either radius is NaN, both tests fail and 0 is returned.
            if (x.ProductionRadius > y.ProductionRadius)
            {
                return 1;
            }

            if (x.ProductionRadius < y.ProductionRadius)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Methode zum Vergleich des Winkels
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareAngle(
            IMachineBendingProductionRadius x,
            IMachineBendingProductionRadius y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Uses the same null and exact ordering as CompareRadius, applied to InclusiveAngle.
            if (x.InclusiveAngle > y.InclusiveAngle)
            {
                return 1;
            }

            if (x.InclusiveAngle < y.InclusiveAngle)
            {
                return -1;
            }

            return 0;
        }

        public IMachineBendingProductionRadius Copy()
        {
            // Only the angle and radius are copied. Id stays 0 and MachineBending stays null, so
            // the copy belongs to no bending until one is assigned.
            return new MachineBendingProductionRadius()
                       {
                           InclusiveAngle = this.InclusiveAngle,
                           ProductionRadius = this.ProductionRadius
                       };
        }

        #endregion
    }
}
