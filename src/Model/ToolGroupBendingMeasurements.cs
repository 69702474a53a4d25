/*
 * Holds the measured bending values for one ToolGroupBending: inclusive angle, production radius
 * and shortening. It keeps the link to that parent consistent from both sides. Each numeric setter
 * ignores changes no larger than Precisions.PrecisionDoubleType and raises PropertyChanged
 * otherwise. The parent setter moves this object from the old parent's
 * ToolGroupBendingMeasurements list to the new one's, guarding against re-entry and duplicates.
 */
using System;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class ToolGroupBendingMeasurements : SheetMetalData, IToolGroupBendingMeasurements
    {
        #region Fields
        private double inclusiveAngle;
        private double productionRadius;
        private double shortening;
        private ToolGroupBending toolGroupBending;
        #endregion Fields

        #region Constructors
        public ToolGroupBendingMeasurements()
        {
            DataErrorInfoBehavior.Add(() => ((IToolGroupBendingMeasurements) this).InclusiveAngle);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBendingMeasurements) this).IsHemMeasurement);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBendingMeasurements) this).ProductionRadius);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBendingMeasurements) this).Shortening);

            DataErrorInfoBehavior.Add(() => ((IToolGroupBendingMeasurements) this).ToolGroupBending);
        }
        #endregion Constructors

        #region Properties
        public double InclusiveAngle
        {
            get { return inclusiveAngle; }
            set
            {
                // Both tests must pass: exact inequality and a difference larger than the
                // precision. Example: if the stored angle is 90 and the new value is 90 plus half
                // of PrecisionDoubleType, the field stays 90 and no notification is raised.
                if ((inclusiveAngle != value) && (Math.Abs(inclusiveAngle - value) > Precisions.PrecisionDoubleType))
                {
                    inclusiveAngle = value;
                    OnPropertyChanged(() => InclusiveAngle);
                }
            }
        }

        public double ProductionRadius
        {
            get { return productionRadius; }
            set
            {
                if ((productionRadius != value) && (Math.Abs(productionRadius - value) > Precisions.PrecisionDoubleType))
                {
                    productionRadius = value;
                    OnPropertyChanged(() => ProductionRadius);
                }
            }
        }

        public double Shortening
        {
            get { return shortening; }
            set
            {
                if ((shortening != value) && (Math.Abs(shortening - value) > Precisions.PrecisionDoubleType))
                {
                    shortening = value;
                    OnPropertyChanged(() => Shortening);
                }
            }
        }

        /// <summary>
        /// This value is computed from InclusiveAngle and has no field or setter; any angle within
        /// the precision of zero counts as a hem. This class raises no PropertyChanged for it when
        /// InclusiveAngle changes.
        /// </summary>
        public bool IsHemMeasurement => Math.Abs(InclusiveAngle) < Precisions.PrecisionDoubleType;

        IToolGroupBending IToolGroupBendingMeasurements.ToolGroupBending
        {
            get { return ToolGroupBending; }
            set
            {
                // A null assignment through the interface is ignored, so this path can attach or
                // move the measurement but never detach it. The cast requires the concrete
                // ToolGroupBending type.
                if (value == null) return;
                ToolGroupBending = (ToolGroupBending) value;
            }
        }
        #endregion Properties

        #region Persistent Properties
        public override int Id { get; set; }

        protected internal int? ToolGroupBendingId { get; set; }

        protected internal virtual ToolGroupBending ToolGroupBending
        {
            get { return toolGroupBending; }
            set
            {
                if (toolGroupBending != value)
                {
                    var oldValue = toolGroupBending;
                    // The field is cleared before removal. If removing from the old parent's list
                    // sets ToolGroupBending to null on this object, the equality guard then sees
                    // no change and the setter does not recurse.
                    if (toolGroupBending != null)
                    {
                        toolGroupBending = null;
                        oldValue.ToolGroupBendingMeasurements.Remove(this);
                    }
                    toolGroupBending = value;
                    // The Contains check stops the object from appearing twice when the parent's
                    // list already holds it. Because the field is assigned first, a re-entrant set
                    // to the same parent stops at the guard.
                    if ((value != null) && (!value.ToolGroupBendingMeasurements.Contains(this)))
                    {
                        value.ToolGroupBendingMeasurements.Add(this);
                    }
                    OnPropertyChanged(() => ToolGroupBending);
                }
            }
        }
        #endregion Persistent Properties

        #region Methods
        /// <summary>
        /// The copy takes only the three numeric values. It has no parent and the default Id, and
        /// it is not added to any ToolGroupBendingMeasurements list.
        /// </summary>
        public IToolGroupBendingMeasurements Copy()
        {
            return new ToolGroupBendingMeasurements
            {
                InclusiveAngle = InclusiveAngle,
                Shortening = Shortening,
                ProductionRadius = ProductionRadius
            };
        }
        #endregion Methods
    }
}
