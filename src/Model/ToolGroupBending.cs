/*
 * Models a bending tool group record that links a sheet, a die group and a piston group to a set
 * of bending measurements, and derives shortening and production radius for a requested inclusive
 * angle from those measurements. Each navigation setter keeps both ends of its relationship in
 * step: it removes this instance from the old parent's ToolGroupBendings collection, adds it to
 * the new parent's, then revalidates and raises a property change. Interface-typed observable
 * collections are paired with the model collections through SyncObservableCollectionListener,
 * whose add and remove actions set or clear each item's back-reference to this instance. The angle
 * lookups start from GetClosestMeasurements, which finds the nearest non-hem measurements below
 * and at or above the angle. Depending on the method, a missing neighbour is filled from the hem
 * measurement closest in radius, a synthetic 180-degree point or a DIN-formula fallback.
 */
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    ///     Navigation property e.g. ToolDieGroup represents a table in the database.
    ///     ForeignKey property e.g. ToolDieGroupId represents a column in the database.
    /// </summary>
    public class ToolGroupBending : SheetMetalData, IToolGroupBending
    {
        #region private fields
        /// <summary>
        /// Backing fields for the navigation properties; the setters below clear them before
        /// detaching from the old parent, so a re-entrant call sees null and stops at the
        /// inequality check.
        /// </summary>
        private Sheet sheet;
        private ToolGroupBending toolGroupBending;
        private ToolDieGroup toolDieGroup;
        private ToolPistonGroup toolPistonGroup;

        /// <summary>
        /// Model-typed measurement list that every calculation reads; the interface-typed list
        /// below is paired with it by the listener created in the constructor.
        /// </summary>
        private readonly ObservableCollection<ToolGroupBendingMeasurements> toolGroupBendingMeasurements;

        // view model interface
        private readonly ObservableCollection<IToolGroupBendingMeasurements> iToolGroupBendingMeasurements;
        // Synchronise observable element
        private readonly SyncObservableCollectionListener<IToolGroupBendingMeasurements, ToolGroupBendingMeasurements> toolGroupBendingMeasurementsCollectionListener;
        /// <summary>
        /// Held as fields so the listener built in the constructor keeps the same delegates for the
        /// life of this instance; they set or clear the measurement's ToolGroupBending
        /// back-reference.
        /// </summary>
        private readonly System.Action<IToolGroupBendingMeasurements> addToolGroupBendingMeasurementsAction;
        private readonly System.Action<IToolGroupBendingMeasurements> removeToolGroupBendingMeasurementsAction;

        /// <summary>
        /// Child bendings whose ToolGroupBendingData points at this instance, forming a
        /// self-referencing parent and child relation within the same table.
        /// </summary>
        private readonly ObservableCollection<ToolGroupBending> toolGroupBendings;

        // view model interface
        private readonly ObservableCollection<IToolGroupBending> iToolGroupBendings;
        // Synchronise observable element
        private readonly SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending> toolGroupBendingCollectionListener;
        private readonly System.Action<IToolGroupBending> addToolGroupBendingAction;
        private readonly System.Action<IToolGroupBending> removeToolGroupBendingAction;
        #endregion

        /// <summary>
        /// Builds both collection pairs before wiring the listeners, because Subscribe is handed
        /// the collection instances and they must already exist.
        /// </summary>
        public ToolGroupBending()
        {
            toolGroupBendingMeasurements = new ObservableCollection<ToolGroupBendingMeasurements>();
            iToolGroupBendingMeasurements = new ObservableCollection<IToolGroupBendingMeasurements>();

            toolGroupBendings = new ObservableCollection<ToolGroupBending>();
            iToolGroupBendings = new ObservableCollection<IToolGroupBending>();

            // Registers each interface property with the error behaviour so validation messages
            // set later can be looked up by property.
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).Sheet);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).ToolDieGroup);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).ToolGroupBendingData);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).ToolGroupBendingMeasurements);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).ToolGroupBendings);
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).ToolPistonGroup);

            // HasMeasurements is registered like the navigation properties although no check
            // method in this class sets an error for it.
            DataErrorInfoBehavior.Add(() => ((IToolGroupBending)this).HasMeasurements);

            // Adding a child through the interface collection makes this instance its parent;
            // removing it clears the parent, and that setter then removes the child from this
            // instance's ToolGroupBendings.
            addToolGroupBendingAction = (toolGroupBending) => { toolGroupBending.ToolGroupBendingData = this; };
            removeToolGroupBendingAction = (toolGroupBending) => { toolGroupBending.ToolGroupBendingData = null; };

            // Synchronise an observable collection with a not observable collection
            toolGroupBendingCollectionListener = new SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending>(addToolGroupBendingAction, removeToolGroupBendingAction);
            toolGroupBendingCollectionListener.Subscribe(iToolGroupBendings, toolGroupBendings);

            // The cast means only ToolGroupBendingMeasurements objects can be placed in the
            // interface collection; any other IToolGroupBendingMeasurements implementation makes
            // the cast throw.
            addToolGroupBendingMeasurementsAction = (toolGroupBendingMeasurements) => { ((ToolGroupBendingMeasurements)toolGroupBendingMeasurements).ToolGroupBending = this; };
            removeToolGroupBendingMeasurementsAction = (toolGroupBendingMeasurements) => { ((ToolGroupBendingMeasurements)toolGroupBendingMeasurements).ToolGroupBending = null; };

            // Synchronise an observable collection with a not observable collection
            toolGroupBendingMeasurementsCollectionListener = new SyncObservableCollectionListener<IToolGroupBendingMeasurements, ToolGroupBendingMeasurements>(addToolGroupBendingMeasurementsAction, removeToolGroupBendingMeasurementsAction);
            toolGroupBendingMeasurementsCollectionListener.Subscribe(iToolGroupBendingMeasurements, this.toolGroupBendingMeasurements);

            // A new instance has no sheet, die or piston group, so these checks start it with all
            // three localized error messages set until the references are assigned.
            CheckSheet();
            CheckToolDieGroup();
            CheckToolPistonGroup();
        }

        #region implementation of IToolGroupBending

        ISheet IToolGroupBending.Sheet
        {
            get { return sheet; }
            // The value must be a Sheet or null; any other ISheet implementation makes the cast
            // throw InvalidCastException.
            set { this.Sheet = (Sheet)value; }
        }

        IToolDieGroup IToolGroupBending.ToolDieGroup
        {
            get { return this.ToolDieGroup; }
            set { this.ToolDieGroup = (ToolDieGroup)value; }
        }

        IToolPistonGroup IToolGroupBending.ToolPistonGroup
        {
            get { return this.ToolPistonGroup; }
            set { this.ToolPistonGroup = (ToolPistonGroup)value; }
        }

        IToolGroupBending IToolGroupBending.ToolGroupBendingData
        {
            get { return toolGroupBending; }
            // Routes through the model setter so assigning a parent through the interface also
            // updates the parent's child collection.
            set { ToolGroupBendingData = (ToolGroupBending)value; }
        }

        ObservableCollection<IToolGroupBending> IToolGroupBending.ToolGroupBendings
        {
            get { return iToolGroupBendings; }
        }

        ObservableCollection<IToolGroupBendingMeasurements> IToolGroupBending.ToolGroupBendingMeasurements
        {
            get { return iToolGroupBendingMeasurements; }
        }

        /// <summary>
        /// True when at least one measurement is a normal, non-hem measurement; hem measurements
        /// alone do not count, so a group with only hems reports false.
        /// </summary>
        bool IToolGroupBending.HasMeasurements
        {
            get
            {
                return ToolGroupBendingMeasurements.FirstOrDefault(
                    measurement => !measurement.IsHemMeasurement) != null;
            }
        }

        #endregion

        #region navigation and foreign key properties

        private int id;
        /// <summary>
        /// Plain field-backed key with no change notification, unlike the navigation properties
        /// below.
        /// </summary>
        public override int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        // foreign key property to handle an 'one to one relationship'
        protected internal int? SheetId { get; set; }

        // foreign key property to handle an 'one to one relationship'
        protected internal int? ToolGroupBendingId { get; set; }

        // foreign key property to handle an 'one to one relationship'
        protected internal int? ToolDieGroupId { get; set; }

        // foreign key property to handle an 'one to one relationship'
        protected internal int? ToolPistonGroupId { get; set; }

        /// <summary>
        ///     Sheet represents the table Sheet.
        /// </summary>
        protected internal virtual Sheet Sheet
        {
            get
            {
                return sheet;
            }
            set
            {
                // Reference comparison makes assigning the current sheet again a no-op, which also
                // ends any re-entrant call made while the relationship is being updated.
                if (sheet != value)
                {
                    var oldValue = sheet;

                    // The field is nulled before Remove so that if removal calls back into this
                    // setter with null, the check above finds nothing changed and returns.
                    if (sheet != null)
                    {
                        sheet = null;
                        oldValue.ToolGroupBendings.Remove(this);
                    }

                    sheet = value;

                    // The Contains check prevents a duplicate entry when the sheet side has
                    // already added this instance before setting the reference.
                    if (value != null && !value.ToolGroupBendings.Contains(this))
                    {
                        value.ToolGroupBendings.Add(this);
                    }

                    // Revalidates after the field changes so the error reflects the new value;
                    // setting null brings the missing-sheet error back.
                    CheckSheet();

                    OnPropertyChanged(() => Sheet);
                }
            }
        }

        /// <summary>
        ///     ToolGroupBendingData represents the table ToolGroupBending.
        /// </summary>
        protected internal virtual ToolGroupBending ToolGroupBendingData
        {
            get
            {
                return toolGroupBending;
            }
            set
            {
                // Same detach, attach and notify sequence as Sheet, but with no validation because
                // a parent bending is optional.
                if (toolGroupBending != value)
                {
                    var oldValue = toolGroupBending;

                    if (toolGroupBending != null)
                    {
                        toolGroupBending = null;
                        oldValue.ToolGroupBendings.Remove(this);
                    }

                    toolGroupBending = value;

                    // A parent's child list gains this instance here, so the parent's
                    // ToolGroupBendings and this reference stay consistent whichever side is
                    // changed first.
                    if (value != null && !value.ToolGroupBendings.Contains(this))
                    {
                        value.ToolGroupBendings.Add(this);
                    }

                    OnPropertyChanged(() => ToolGroupBendingData);
                }
            }
        }

        /// <summary>
        ///     ToolDieGroup represents the table ToolDieGroup.
        /// </summary>
        protected internal virtual ToolDieGroup ToolDieGroup
        {
            get
            {
                return toolDieGroup;
            }
            set
            {
                // Follows the same order as Sheet: clear the field, detach from the old die group,
                // attach to the new one, validate, then notify.
                if (toolDieGroup != value)
                {
                    var oldValue = toolDieGroup;

                    if (toolDieGroup != null)
                    {
                        toolDieGroup = null;
                        oldValue.ToolGroupBendings.Remove(this);
                    }

                    toolDieGroup = value;

                    if (value != null && !value.ToolGroupBendings.Contains(this))
                    {
                        value.ToolGroupBendings.Add(this);
                    }

                    CheckToolDieGroup();

                    OnPropertyChanged(() => ToolDieGroup);
                }
            }
        }

        /// <summary>
        ///     ToolPistonGroup represents the table ToolPistonGroup.
        /// </summary>
        protected internal virtual ToolPistonGroup ToolPistonGroup
        {
            get
            {
                return toolPistonGroup;
            }
            set
            {
                // Follows the same order as Sheet: clear the field, detach from the old piston
                // group, attach to the new one, validate, then notify.
                if (toolPistonGroup != value)
                {
                    var oldValue = toolPistonGroup;

                    if (toolPistonGroup != null)
                    {
                        toolPistonGroup = null;
                        oldValue.ToolGroupBendings.Remove(this);
                    }

                    toolPistonGroup = value;

                    if (value != null && !value.ToolGroupBendings.Contains(this))
                    {
                        value.ToolGroupBendings.Add(this);
                    }

                    CheckToolPistonGroup();

                    OnPropertyChanged(() => ToolPistonGroup);
                }
            }
        }

        /// <summary>
        ///     Constraint: 1 to n to ToolGroupBending.
        ///     Represents a collection of elements of the table ToolGroupBending
        /// </summary>
        protected internal virtual ObservableCollection<ToolGroupBending> ToolGroupBendings
        {
            // Returns the model-typed list that parents update in the setters above; the interface
            // property returns the paired interface list instead.
            get { return toolGroupBendings; }
        }

        /// <summary>
        ///     Constraint: 1 to n to ToolGroupBendingMeasurements.
        ///     Represents a collection of elements of the table ToolGroupBendingMeasurements
        /// </summary>
        protected internal virtual ObservableCollection<ToolGroupBendingMeasurements> ToolGroupBendingMeasurements
        {
            // All lookups and copies read this list, and hem and normal measurements both live in
            // it, separated by IsHemMeasurement.
            get { return toolGroupBendingMeasurements; }
        }

        #endregion

        #region overridden from object

        public override string ToString()
        {
            // Defers to the base implementation, so the text comes from SheetMetalData or object
            // rather than from any field here.
            return base.ToString();
        }

        #endregion

        #region public methods

        /// <summary>
        ///     Creates a deep copy of this instance.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        public IToolGroupBending Copy()
        {
            // The copy starts with its own empty collections and with all three validation errors
            // set by its constructor.
            var toolGroupBending = new ToolGroupBending();
            // The new instance's sheet is already null, so this assignment changes nothing and the
            // copy keeps its missing-sheet error until a sheet is assigned.
            toolGroupBending.Sheet = null;
            // Die and piston groups are shared by reference, not copied, and assigning them adds
            // the copy to each group's ToolGroupBendings next to the original.
            toolGroupBending.ToolPistonGroup = ToolPistonGroup;
            toolGroupBending.ToolDieGroup = ToolDieGroup;

            // Each measurement is copied and pointed at the new instance; the parent bending and
            // the child ToolGroupBendings are not carried over.
            foreach (var measurement in ToolGroupBendingMeasurements)
            {
                var measurementCopy = measurement.Copy();
                measurementCopy.ToolGroupBending = toolGroupBending;
            }

            return toolGroupBending;
        }

        /// <summary>
        ///     This method calculates the shortening by interpolating between the neighboured measurements.
        /// </summary>
        /// <param name="inclusiveAngle"></param>
        /// <param name="targetRadius"></param>
        /// <param name="angularEps"></param>
        /// <param name="shortening"></param>
        /// <returns></returns>
        public bool TryGetShortening(double inclusiveAngle, double targetRadius, double? angularEps, out double shortening)
        {
            // With no tolerance given, angles count as equal only within the global double
            // precision.
            double angularEpsValue = angularEps.HasValue ? angularEps.Value : Precisions.PrecisionDoubleType;
            IToolGroupBendingMeasurements lowerMeasurement;
            IToolGroupBendingMeasurements upperMeasurement;
            // Lower is the largest normal angle strictly below the target; upper is the smallest
            // at or above it, so an exact match always arrives as the upper.
            GetClosestMeasurements(inclusiveAngle, out lowerMeasurement, out upperMeasurement);

            // Both neighbours are null only when no normal measurements exist, so the result is
            // 0.0 and failure.
            if (lowerMeasurement == null && upperMeasurement == null)
            {
                shortening = 0.0;
                return false;
            }

            // Falsche Normalwinkel verwendet
            if (lowerMeasurement == null)
            {
                // Here the target is at or below every normal angle, so upper is known to be
                // non-null; the hem measurement whose radius is closest to the target stands in as
                // the lower neighbour.
                IToolGroupBendingMeasurements temporaryLowerMeasurement;
                if (TryGetBestMeasurementForHem(targetRadius, out temporaryLowerMeasurement))
                {
                    lowerMeasurement = temporaryLowerMeasurement;
                }
                else
                {
                    // With no hem measurement, an upper angle within tolerance of the target
                    // supplies its shortening directly.
                    if (Math.Abs(upperMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                    {
                        shortening = upperMeasurement.Shortening;
                        return true;
                    }

                    // Otherwise success is still reported, with a shortening of 0.0, while
                    // TryGetShorteningAndProductionRadius uses the DIN formula at the same point.
                    shortening = 0.0;
                    return true;
                }
            }

            // Above the highest normal angle the curve is closed with a synthetic 180-degree point
            // of zero shortening, so the shortening tapers linearly to 0.0 at 180 degrees.
            if (upperMeasurement == null)
            {
                upperMeasurement = new ToolGroupBendingMeasurements { InclusiveAngle = 180, Shortening = 0.0 };
            }

            // Differences between the two neighbours feed the linear interpolation below.
            double dAngle = upperMeasurement.InclusiveAngle - lowerMeasurement.InclusiveAngle;
            double dShortening = upperMeasurement.Shortening - lowerMeasurement.Shortening;
            // A positive span is the normal case; it can be zero or negative when a hem
            // measurement's angle sits at or above the upper angle.
            if (dAngle > Precisions.PrecisionDoubleType)
            {
                // Exact-match tests use the caller's tolerance, while the span test above uses
                // only the global precision.
                if (Math.Abs(lowerMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                {
                    shortening = lowerMeasurement.Shortening;
                    return true;
                }

                if (Math.Abs(upperMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                {
                    shortening = upperMeasurement.Shortening;
                    return true;
                }

                // Linear interpolation, e.g. lower 90 degrees with 2.0 and upper 120 with 1.0 at a
                // target of 100: 2.0 + (10 × -1.0) / 30 ≈ 1.667.
                shortening = lowerMeasurement.Shortening + ((inclusiveAngle - lowerMeasurement.InclusiveAngle) * dShortening) / dAngle;
                return true;
            }

            // With no usable span, upper's shortening is taken when the shortening difference is
            // below precision, a test that any negative difference also passes.
            if (dShortening < Precisions.PrecisionDoubleType)
            {
                shortening = upperMeasurement.Shortening;
                return true;
            }

            // A degenerate span with a positive shortening difference cannot be resolved, so 0.0
            // and failure are returned.
            shortening = 0.0;
            return false;
        }

        /// <summary>
        ///     This Method caluculates the shortening and the needed radius.
        /// </summary>
        /// <param name="inclusiveAngle">The inclusive angle.</param>
        /// <param name="targetRadius">
        ///     The outer radius to the bend in this direction on our scale.
        ///     We record the scale from outer side on the right bending or the left outer side on a left bending.
        /// </param>
        /// <param name="minRadiusForHem">Die Mindestfalzradien.</param>
        /// <param name="preBendAngleForHem">Die Vorwinkel für den Falz.</param>
        /// <param name="angularEps">Abweichung zu einem Winkel in Grad um zwei Winkel als gleich zu betrachten.</param>
        /// <param name="shortening">The calculated or estimated shortening.</param>
        /// <param name="productionRadius">The needed radius for the production.</param>
        /// <param name="usedLowerAngle"></param>
        /// <param name="usedGreaterAngle"></param>
        /// <param name="usedDinFormulary"></param>
        /// <returns><c>true</c> if neighboured normal angles are available; otherwise, <c>false</c>.</returns>
        public bool TryGetShorteningAndProductionRadius(double inclusiveAngle, double targetRadius, double minRadiusForHem, double preBendAngleForHem, double? angularEps, out double shortening, out double productionRadius, out double usedLowerAngle, out double usedGreaterAngle, out bool usedDinFormulary)
        {
            // Outputs start as NaN and false so any early return leaves them marked as unset.
            shortening = double.NaN;
            productionRadius = double.NaN;
            usedLowerAngle = double.NaN;
            usedGreaterAngle = double.NaN;
            usedDinFormulary = false;

            double angularEpsValue = angularEps.HasValue ? angularEps.Value : Precisions.PrecisionDoubleType;
            IToolGroupBendingMeasurements lowerMeasurement;
            IToolGroupBendingMeasurements upperMeasurement;
            // Uses the same neighbour search as TryGetShortening, so lower is strictly below the
            // target and upper is at or above it.
            GetClosestMeasurements(inclusiveAngle, out lowerMeasurement, out upperMeasurement);

            // Without any normal measurement nothing is computed; a warning is logged and the
            // outputs stay NaN.
            if (lowerMeasurement == null && upperMeasurement == null)
            {               
                Logger.Log("At least one measurement has to exist.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
                return false;
            }

            // Falsche Normalwinkel verwendet
            if (lowerMeasurement == null)
            {
                // With nothing below the target, the hem measurement closest in radius to the
                // target becomes the lower neighbour, and its angle later appears as
                // usedLowerAngle.
                IToolGroupBendingMeasurements temporaryLowerMeasurement;
                if (TryGetBestMeasurementForHem(targetRadius, out temporaryLowerMeasurement))
                {
                    lowerMeasurement = temporaryLowerMeasurement;
                }
                else
                {
                    // An exact upper match reports that single angle as both the lower and the
                    // greater used angle.
                    if (Math.Abs(upperMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                    {
                        shortening = upperMeasurement.Shortening;
                        productionRadius = upperMeasurement.ProductionRadius;
                        usedLowerAngle = upperMeasurement.InclusiveAngle;
                        usedGreaterAngle = upperMeasurement.InclusiveAngle;
                        return true;
                    }

                    // The upper's radius is the starting production radius, which
                    // GetBackupShortening replaces only when the target angle is near zero.
                    productionRadius = upperMeasurement.ProductionRadius;
                    // This path reads Sheet.Thickness, so a sheet must be assigned here;
                    // usedLowerAngle and usedGreaterAngle stay NaN, while usedDinFormulary reports
                    // the formula.
                    GetBackupShortening(inclusiveAngle, targetRadius, Sheet.Thickness, minRadiusForHem, preBendAngleForHem, angularEpsValue, ref productionRadius, out shortening);
                    usedDinFormulary = true;
                    return true;
                }
            }

            if (upperMeasurement == null)
            {
                // Only angle and shortening are set on this synthetic point, so its
                // ProductionRadius keeps the value a new measurement starts with.
                upperMeasurement = new ToolGroupBendingMeasurements { InclusiveAngle = 180, Shortening = 0.0 };
            }

            // The used angles report the bracketing pair and are overwritten with a single angle
            // when an exact match is returned.
            usedLowerAngle = lowerMeasurement.InclusiveAngle;
            usedGreaterAngle = upperMeasurement.InclusiveAngle;

            double dAngle = usedGreaterAngle - usedLowerAngle;
            double dShortening = upperMeasurement.Shortening - lowerMeasurement.Shortening;
            double dProductionRadius = upperMeasurement.ProductionRadius - lowerMeasurement.ProductionRadius;
            // Same span test as TryGetShortening: a positive span allows exact matches or
            // interpolation, otherwise only a matching pair can be resolved.
            if (dAngle > Precisions.PrecisionDoubleType)
            {
                if (Math.Abs(lowerMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                {
                    shortening = lowerMeasurement.Shortening;
                    productionRadius = lowerMeasurement.ProductionRadius;
                    usedLowerAngle = lowerMeasurement.InclusiveAngle;
                    usedGreaterAngle = lowerMeasurement.InclusiveAngle;
                    return true;
                }

                if (Math.Abs(upperMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                {
                    shortening = upperMeasurement.Shortening;
                    productionRadius = upperMeasurement.ProductionRadius;
                    usedLowerAngle = upperMeasurement.InclusiveAngle;
                    usedGreaterAngle = upperMeasurement.InclusiveAngle;
                    return true;
                }

                // Shortening and radius are interpolated with the same angle fraction, e.g. target
                // 110 between 90 and 120 gives the fraction 20/30 ≈ 0.667 for both.
                shortening = lowerMeasurement.Shortening + ((inclusiveAngle - usedLowerAngle) * dShortening) / dAngle;
                productionRadius = lowerMeasurement.ProductionRadius + ((inclusiveAngle - usedLowerAngle) * dProductionRadius) / dAngle;
                return true;
            }

            // With no usable span, both differences must be below precision before upper's values
            // are returned as if they were one point.
            if (dShortening < Precisions.PrecisionDoubleType && dProductionRadius < Precisions.PrecisionDoubleType)
            {
                shortening = upperMeasurement.Shortening;
                productionRadius = upperMeasurement.ProductionRadius;
                usedLowerAngle = upperMeasurement.InclusiveAngle;
                usedGreaterAngle = upperMeasurement.InclusiveAngle;
                return true;
            }

            // Differing values at the same angle leave no single result, so a warning is logged
            // and the outputs stay NaN.
            Logger.Log("Neighboured angles are the same, but the shortenings are different.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
            return false;
        }

        /// <summary>
        ///     This Method caluculates the needed radius.
        /// </summary>
        /// <param name="inclusiveAngle">The inclusive angle.</param>
        /// <param name="angularEps">Abweichung zu einem Winkel in Grad um zwei Winkel als gleich zu betrachten.</param>
        /// <param name="productionRadius">The needed radius for the production.</param>
        /// <returns><c>true</c> if neighboured normal angles are available; otherwise, <c>false</c>.</returns>
        public bool TryGetProductionRadius(double inclusiveAngle, double? angularEps, out double productionRadius)
        {
            // Unlike the other lookups, this one has no hem fallback and no synthetic 180-degree
            // point; a missing neighbour is handled by returning the other one.
            IToolGroupBendingMeasurements lowerMeasurement;
            IToolGroupBendingMeasurements upperMeasurement;
            GetClosestMeasurements(inclusiveAngle, out lowerMeasurement, out upperMeasurement);

            if (lowerMeasurement != null && upperMeasurement != null)
            {
                double dAngle = upperMeasurement.InclusiveAngle - lowerMeasurement.InclusiveAngle;
                double dProductionRadius = upperMeasurement.ProductionRadius - lowerMeasurement.ProductionRadius;
                // The tolerance default is resolved only inside this branch because the
                // exact-match tests are the only place that uses it.
                if (dAngle > Precisions.PrecisionDoubleType)
                {
                    double angularEpsValue = angularEps.HasValue ? angularEps.Value : Precisions.PrecisionDoubleType;
                    if (Math.Abs(lowerMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                    {
                        productionRadius = lowerMeasurement.ProductionRadius;
                        return true;
                    }

                    if (Math.Abs(upperMeasurement.InclusiveAngle - inclusiveAngle) < angularEpsValue)
                    {
                        productionRadius = upperMeasurement.ProductionRadius;
                        return true;
                    }

                    // Linear interpolation, e.g. lower 90 degrees with radius 1.0 and upper 120
                    // with 1.6 at 110: 1.0 + (20 × 0.6) / 30 = 1.4.
                    productionRadius = lowerMeasurement.ProductionRadius + ((inclusiveAngle - lowerMeasurement.InclusiveAngle) * dProductionRadius) / dAngle;
                    return true;
                }

                // A degenerate span is accepted only when the radii agree, with differences below
                // precision, including any negative difference, counted as agreement.
                if (dProductionRadius < Precisions.PrecisionDoubleType)
                {
                    productionRadius = upperMeasurement.ProductionRadius;
                    return true;
                }

                productionRadius = 0.0;
                return false;
            }

            // A target at or below every normal angle takes the lowest such measurement's radius
            // unchanged.
            if (upperMeasurement != null)
            {
                productionRadius = upperMeasurement.ProductionRadius;
                return true;
            }

            // A target above every normal angle takes the radius of the highest measurement, not
            // an extrapolated value.
            if (lowerMeasurement != null)
            {
                productionRadius = lowerMeasurement.ProductionRadius;
                return true;
            }

            // Reached only when no normal measurements exist; hem measurements are not consulted
            // here.
            productionRadius = 0.0;
            return false;
        }

        /// <summary>
        ///     Gets the best production radius for the bending hem.
        /// </summary>
        /// <param name="targetRadius">The target radius.</param>
        /// <param name="productionRadius">The needed radius for the production.</param>
        /// <returns><c>true</c> if measurement for hem is available; otherwise, <c>false</c>.</returns>
        public bool TryGetBestProductionRadiusForHem(double targetRadius, out double productionRadius)
        {
            // Delegates the choice to TryGetBestMeasurementForHem, so the radius closest to the
            // target wins and ties keep the earlier measurement.
            IToolGroupBendingMeasurements bestMeasurement;
            if (TryGetBestMeasurementForHem(targetRadius, out bestMeasurement))
            {
                productionRadius = bestMeasurement.ProductionRadius;
                return true;
            }

            productionRadius = 0.0;
            return false;
        }

        /// <summary>
        ///     Gets the list with the values of inclusive angles that are stored in <see cref="ToolGroupBendingMeasurements"/>.
        /// </summary>
        /// <returns></returns>
        public IList<double> GetInclusiveAnglesList()
        {
            // The HashSet drops exact duplicate angles before the list is passed with the
            // precision value to SortAndFilterList.
            var inclusiveAnglesList = new HashSet<double>(ToolGroupBendingMeasurements.Select(measurement => measurement.InclusiveAngle)).ToList();
            return BaseDbContext.SortAndFilterList(inclusiveAnglesList, Precisions.PrecisionDoubleType);
        }

        /// <summary>
        ///     Gets the list with the values of production radii that are stored in <see cref="ToolGroupBendingMeasurements"/>.
        /// </summary>
        /// <returns></returns>
        public IList<double> GetRadiiList()
        {
            // Radii are deduplicated and passed to SortAndFilterList in the same way as the angle
            // list.
            var radiiList = new HashSet<double>(ToolGroupBendingMeasurements.Select(measurement => measurement.ProductionRadius)).ToList();
            return BaseDbContext.SortAndFilterList(radiiList, Precisions.PrecisionDoubleType);
        }

        #endregion

        #region private methods

        private static void GetBackupShortening(double inclusiveAngle, double targetRadius, double thickness, double minRadiusForHem, double preBendAngleForHem, double angularEps, ref double productionRadius, out double shortening)
        {
            // An inclusive angle within tolerance of zero is treated as a hem; any other angle
            // keeps the radius passed in and goes straight to the formula.
            if (Math.Abs(inclusiveAngle) < angularEps)
            {
                double minRadius = minRadiusForHem;
                // Candidates are the configured minimum hem radius and half the sheet thickness;
                // e.g. thickness 2, minimum 0.5, target 0.8 gives distances 0.3 and 0.2, so 1.0 is
                // chosen, and ties also pick half the thickness.
                double halfThickness = thickness * 0.5;

                // Nimm den Radius, der dichter am Zielradius ist.
                if (Math.Abs(targetRadius - minRadius) < Math.Abs(targetRadius - halfThickness))
                {
                    productionRadius = minRadius;
                }
                else
                {
                    productionRadius = halfThickness;
                }

                // Nimm den Vorwinkel des Falzes, wenn er gesetzt ist.
                if (preBendAngleForHem >= 0)
                {
                    // A negative pre-bend angle means none is set, and the near-zero angle is
                    // kept; only the local copy of the angle changes.
                    inclusiveAngle = preBendAngleForHem;
                }
            }

            // The result depends only on the final angle, radius and thickness; no measurement
            // data enters this fallback.
            shortening = Formulary.GetShorteningByDinFormulary(inclusiveAngle, productionRadius, thickness);
        }

        /// <summary>
        ///     Tries the get the best measurement for hem which is the measurement with the best
        ///     production radius and inclusive angle (representing the pre bend angle).
        /// </summary>
        /// <param name="targetRadius">The target radius.</param>
        /// <param name="bestMeasurement">The best measurement for hem.</param>
        /// <returns><c>true</c> if measurement for hem is available; otherwise, <c>false</c>.</returns>
        private bool TryGetBestMeasurementForHem(double targetRadius, out IToolGroupBendingMeasurements bestMeasurement)
        {
            // Reads the backing field, which is the same list the ToolGroupBendingMeasurements
            // property returns.
            var hemMeasurements = toolGroupBendingMeasurements.Where(measurement => measurement.IsHemMeasurement).ToList();
            if (hemMeasurements.Count > 0)
            {
                double smallestDeltaRadius = double.MaxValue;
                // Starting from the first hem and a maximum delta guarantees a result, and the
                // strict comparison keeps the earliest measurement on ties.
                bestMeasurement = hemMeasurements.First();

                foreach (var measurement in hemMeasurements)
                {
                    double deltaRadius = Math.Abs(measurement.ProductionRadius - targetRadius);
                    if (deltaRadius < smallestDeltaRadius)
                    {
                        smallestDeltaRadius = deltaRadius;
                        bestMeasurement = measurement;
                    }
                }

                // Success depends only on at least one hem measurement existing, not on how close
                // its radius is to the target.
                return true;
            }

            bestMeasurement = null;
            return false;
        }

        private void GetClosestMeasurements(double targetInclusiveAngle, out IToolGroupBendingMeasurements lowerMeasurement, out IToolGroupBendingMeasurements upperMeasurement)
        {
            // Start values make the first negative and first non-negative delta win; if no angle
            // falls on a side, that neighbour stays null.
            double lowerDelta = double.MinValue;
            double upperDelta = double.MaxValue;
            lowerMeasurement = null;
            upperMeasurement = null;
            foreach (var measurement in ToolGroupBendingMeasurements)
            {
                if (!measurement.IsHemMeasurement)
                {
                    // A delta of zero goes to the upper branch, so an exact angle match is always
                    // returned as upperMeasurement.
                    double delta = measurement.InclusiveAngle - targetInclusiveAngle;

                    // Negative deltas are the angles below the target; lowerDelta tracks the one
                    // closest to zero, so lowerMeasurement is the largest angle below the target. Example: angles 60, 90, 120 with target 100 give lower 90 and upper
                    // 120.
                    if (delta < 0)
                    {
                        if (delta > lowerDelta)
                        {
                            lowerDelta = delta;
                            lowerMeasurement = measurement;
                        }
                    }
                    else
                    {
                        // Strict comparison keeps the first measurement when two share the same
                        // angle.
                        if (delta < upperDelta)
                        {
                            upperDelta = delta;
                            upperMeasurement = measurement;
                        }
                    }
                }
            }
        }

        private void CheckSheet()
        {
            // An empty message is passed when the reference is present, which resets any error set
            // earlier for the property.
            string errorMessage = string.Empty;

            if (Sheet == null)
            {
                // The number selects the localized text and the second argument is the text passed
                // along with it.
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60547, "Blechverweis darf nicht leer sein!");
            }

            DataErrorInfoBehavior.SetError(() => this.Sheet, errorMessage);
        }

        /// <summary>
        /// Same pattern as CheckSheet, run by the constructor and by the ToolDieGroup setter.
        /// </summary>
        private void CheckToolDieGroup()
        {
            string errorMessage = string.Empty;

            if (ToolDieGroup == null)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60548, "Verweis auf das Unterwerkzeug darf nicht leer sein!");
            }

            DataErrorInfoBehavior.SetError(() => this.ToolDieGroup, errorMessage);
        }

        /// <summary>
        /// Same pattern as CheckSheet, run by the constructor and by the ToolPistonGroup setter.
        /// </summary>
        private void CheckToolPistonGroup()
        {
            string errorMessage = string.Empty;

            if (ToolPistonGroup == null)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60549, "Verweis auf das Oberwerkzeug darf nicht leer sein!");
            }

            DataErrorInfoBehavior.SetError(() => this.ToolPistonGroup, errorMessage);
        }

        #endregion
    }
}
