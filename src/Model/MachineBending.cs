/*
 * Holds one machine's bending data for a sheet: tables of bend shortenings, Z shortenings and
 * production radii, plus nested child entries of the same type, and answers lookups against those
 * tables. Each table is kept twice, as a concrete collection read by this class and an
 * interface-typed one exposed through IMachineBending. The constructor ties each pair to a
 * listener, along with add/remove actions that set or clear the entry's back-reference. The Sheet,
 * Machine and MachineBendingData setters keep both ends of a two-way link in step.
 * TryGetShortening first picks a table radius from GetRadiiList, then reads or interpolates the
 * shortening between the stored angles at that radius.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity.ModelConfiguration;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using CommonServiceLocator;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class MachineBending : SheetMetalData, IMachineBending
    {
        public MachineBending()
        {
            // Each table is held twice: the lookup methods and Copy read the concrete collection,
            // and IMachineBending callers get the interface-typed one.
            machineBendingShortenings = new ObservableCollection<MachineBendingShortening>();
            this.imachineBendingShortenings = new ObservableCollection<IMachineBendingShortening>();
            machineBendingZShortenings = new ObservableCollection<MachineBendingZShortening>();
            this.imachineBendingZShortenings = new ObservableCollection<IMachineBendingZShortening>();
            machineBendingProductionRadii = new ObservableCollection<MachineBendingProductionRadius>();
            this.imachineBendingProductionRadii = new ObservableCollection<IMachineBendingProductionRadius>();
            machineBendings = new ObservableCollection<MachineBending>();
            this.imachineBendings = new ObservableCollection<IMachineBending>();

            // Actions for nested entries set or clear the child's MachineBendingData; that setter
            // checks Contains, so the child is not listed twice in this instance's
            // MachineBendings.
            addMachineBendingAction = (machineBending) => { machineBending.MachineBendingData = this; };
            removeMachineBendingAction = (machineBending) => { machineBending.MachineBendingData = null; };

            // The listener receives the interface and concrete collections of a pair together with
            // the add/remove actions; the three blocks below repeat the same pattern for each
            // table.
            this.machineBendingCollectionListener = new SyncObservableCollectionListener<IMachineBending, MachineBending>(addMachineBendingAction, removeMachineBendingAction);
            this.machineBendingCollectionListener.Subscribe(this.imachineBendings, this.machineBendings);

            // The casts assume that every shortening passed to these actions is a
            // MachineBendingShortening; any other IMachineBendingShortening implementation makes
            // the cast throw InvalidCastException.
            addShorteningAction = (machineBendingShortening) => { ((MachineBendingShortening)machineBendingShortening).MachineBending = this; };
            removeShorteningAction = (machineBendingShortening) => { ((MachineBendingShortening)machineBendingShortening).MachineBending = null; };

            this.machineBendingShorteningCollectionListener = new SyncObservableCollectionListener<IMachineBendingShortening, MachineBendingShortening>(addShorteningAction, removeShorteningAction);

            this.machineBendingShorteningCollectionListener.Subscribe(this.imachineBendingShortenings, this.machineBendingShortenings);

            addZShorteningAction = (machineBendingZShortening) => { ((MachineBendingZShortening)machineBendingZShortening).MachineBending = this; };
            removeZShorteningAction = (machineBendingZShortening) => { ((MachineBendingZShortening)machineBendingZShortening).MachineBending = null; };

            this.machineBendingZShorteningCollectionListener = new SyncObservableCollectionListener<IMachineBendingZShortening, MachineBendingZShortening>(addZShorteningAction, removeZShorteningAction);

            this.machineBendingZShorteningCollectionListener.Subscribe(this.imachineBendingZShortenings, this.machineBendingZShortenings);

            addProductionRadiusAction = (machineBendingProductionRadius) => { ((MachineBendingProductionRadius)machineBendingProductionRadius).MachineBending = this; };
            removeProductionRadiusAction = (machineBendingProductionRadius) => { ((MachineBendingProductionRadius)machineBendingProductionRadius).MachineBending = null; };

            this.machineBendingProductionRadiusCollectionListener = new SyncObservableCollectionListener<IMachineBendingProductionRadius, MachineBendingProductionRadius>(addProductionRadiusAction, removeProductionRadiusAction);

            this.machineBendingProductionRadiusCollectionListener.Subscribe(this.imachineBendingProductionRadii, this.machineBendingProductionRadii);

            // Each watched property is registered through an expression on the interface view; of
            // these, only Machine and Sheet get errors set in this class, through CheckMachine and
            // CheckSheet.
            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).HasProductionRadiusTable);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).HasShorteningTable);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).HasZShorteningTable);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).Machine);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).MachineBendingData);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).MachineBendingProductionRadii);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).MachineBendings);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).MachineBendingShortenings);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).MachineBendingZShortenings);

            DataErrorInfoBehavior.Add(() => ((IMachineBending)this).Sheet);

            // Both references are still null at this point, so a new instance starts with both
            // errors set until Sheet and Machine are assigned.
            CheckMachine();
            CheckSheet();
        }

        #region IMachineBending Members

        /// <summary>
        /// Explicit interface members forward to the concrete properties. The setters cast, so
        /// passing an ISheet that is not a Sheet throws InvalidCastException, while null passes
        /// through and clears the link.
        /// </summary>
        ISheet IMachineBending.Sheet
        {
            get { return sheet; }
            set { Sheet = (Sheet)value; }
        }

        IMachine IMachineBending.Machine
        {
            get
            {
                return machine;
            }
            set
            {
                Machine = (Machine)value;
            }
        }

        IMachineBending IMachineBending.MachineBendingData
        {
            get { return machineBending; }
            set { MachineBendingData = (MachineBending)value; }
        }

        /// <summary>
        /// Returns the interface-typed half of the constructor pair, not the concrete collection
        /// that the lookups read.
        /// </summary>
        ObservableCollection<IMachineBending> IMachineBending.MachineBendings
        {
            get { return imachineBendings; }
        }

        ObservableCollection<IMachineBendingShortening> IMachineBending.MachineBendingShortenings
        {
            get { return imachineBendingShortenings; }
        }

        ObservableCollection<IMachineBendingZShortening> IMachineBending.MachineBendingZShortenings
        {
            get { return imachineBendingZShortenings; }
        }

        ObservableCollection<IMachineBendingProductionRadius> IMachineBending.MachineBendingProductionRadii
        {
            get { return imachineBendingProductionRadii; }
        }

        /// <summary>
        /// Counts the concrete collection, so this is true as soon as one row exists, whatever its
        /// values; rows with a null Shortening count too.
        /// </summary>
        bool IMachineBending.HasShorteningTable
        {
            get { return MachineBendingShortenings.Count > 0; }
        }

        bool IMachineBending.HasZShorteningTable
        {
            get { return MachineBendingZShortenings.Count > 0; }
        }

        bool IMachineBending.HasProductionRadiusTable
        {
            get { return MachineBendingProductionRadii.Count > 0; }
        }

        public override int Id { get; set; }

        /// <summary>
        /// Nullable id values stored next to the navigation properties; no code in this class reads
        /// or writes them.
        /// </summary>
        protected internal int? SheetId { get; set; }

        protected internal int? MachineBendingId { get; set; }

        protected internal int? MachineId { get; set; }

        /// <summary>
        /// Moves this entry from the old sheet's MachineBendings to the new sheet's, so that both
        /// ends agree. Assigning the current value does nothing, and no change notification is
        /// raised.
        /// </summary>
        protected internal virtual Sheet Sheet
        {
            get
            {
                return this.sheet;
            }
            set
            {
                if (this.sheet != value)
                {
                    Sheet prev = this.sheet;
                    if (this.sheet != null)
                    {
                        // The field is cleared before the removal, so a handler that reacts to the
                        // removal by setting Sheet to null hits the equality check and stops
                        // instead of recursing.
                        this.sheet = null;
                        prev.MachineBendings.Remove(this);
                    }

                    this.sheet = value;
                    // The Contains check avoids a duplicate when the new sheet already lists this
                    // instance, for example when the link was built from the sheet side.
                    if (value != null && !value.MachineBendings.Contains(this))
                    {
                        value.MachineBendings.Add(this);
                    }

                    // Validation is refreshed before the change notification, so listeners already
                    // see the new error state.
                    CheckSheet();

                    OnPropertyChanged(() => Sheet);
                }
            }
        }

        /// <summary>
        /// Performs the same two-sided update as Sheet, against Machine.MachineBendings, and then
        /// runs CheckMachine.
        /// </summary>
        protected internal virtual Machine Machine
        {
            get
            {
                return this.machine;
            }
            set
            {
                if (this.machine != value)
                {
                    Machine prev = this.machine;
                    if (this.machine != null)
                    {
                        this.machine = null;
                        prev.MachineBendings.Remove(this);
                    }
                    this.machine = value;
                    if (value != null && !value.MachineBendings.Contains(this))
                    {
                        value.MachineBendings.Add(this);
                    }

                    this.CheckMachine();

                    OnPropertyChanged(() => Machine);
                }
            }
        }

        /// <summary>
        /// Links this entry to a parent MachineBending by removing it from the old parent's
        /// MachineBendings and adding it to the new parent's; unlike Sheet and Machine, no
        /// validation runs here.
        /// </summary>
        protected internal virtual MachineBending MachineBendingData
        {
            get
            {
                return this.machineBending;
            }
            set
            {
                if (this.machineBending != value)
                {
                    MachineBending prev = this.machineBending;
                    if (this.machineBending != null)
                    {
                        this.machineBending = null;
                        prev.MachineBendings.Remove(this);
                    }
                    this.machineBending = value;
                    if (value != null && !value.MachineBendings.Contains(this))
                    {
                        value.MachineBendings.Add(this);
                    }
                    OnPropertyChanged(() => MachineBendingData);
                }
            }
        }

        protected internal virtual ObservableCollection<MachineBending> MachineBendings
        {
            get
            {
                return machineBendings;
            }
        }

        protected internal virtual ObservableCollection<MachineBendingShortening> MachineBendingShortenings
        {
            get
            {
                return machineBendingShortenings;
            }
        }

        protected internal virtual ObservableCollection<MachineBendingZShortening> MachineBendingZShortenings
        {
            get
            {
                return machineBendingZShortenings;
            }
        }

        protected internal virtual ObservableCollection<MachineBendingProductionRadius> MachineBendingProductionRadii
        {
            get
            {
                return machineBendingProductionRadii;
            }
        }

        /// <summary>
        /// Builds a new entry for the same Machine with copied table rows; Sheet stays null, and
        /// neither the parent link nor the nested MachineBendings are carried over.
        /// </summary>
        public IMachineBending Copy()
        {
            MachineBending machineBending = new MachineBending();
            // The new instance has no sheet yet, so this assignment hits the equality check and
            // does nothing; the Sheet error set in the constructor remains.
            machineBending.Sheet = null;
            // Assigning the machine also adds the copy to that machine's MachineBendings through
            // the setter.
            machineBending.Machine = this.Machine;
            foreach (MachineBendingProductionRadius machineBendingProductionRadius in this.MachineBendingProductionRadii)
            {
                // Each row is copied and given the new instance as its MachineBending; the loop
                // adds nothing to the copy's collections directly, so filling them depends on that
                // setter.
                var copyProductionRadius = machineBendingProductionRadius.Copy();
                copyProductionRadius.MachineBending = machineBending;
            }

            foreach (MachineBendingShortening machineBendingShortening in this.MachineBendingShortenings)
            {
                var copyShortening = machineBendingShortening.Copy();
                copyShortening.MachineBending = machineBending;
            }

            foreach (MachineBendingZShortening machineBendingZShortening in this.MachineBendingZShortenings)
            {
                var copyZShortening = machineBendingZShortening.Copy();
                copyZShortening.MachineBending = machineBending;
            }
            return machineBending;
        }

        /// <summary>
        /// Finds a bend shortening for an inclusive angle and a radius in two steps: it chooses one
        /// table radius, then reads or interpolates the shortening at that radius from the stored
        /// angles. The out values report the radius, angles and shortenings used, and whether the
        /// neutral-axis formula replaced the table; any out value not reached stays NaN. Returns
        /// false after logging a warning when there are no radii, no usable rows at the chosen
        /// radius, or no valid angle span.
        /// </summary>
        public bool TryGetShortening(double inclusiveAngle, double radius, double? linearEps, double? angularEps, out double shortening, out double usedRadius, out double usedLowerAngle, out double usedGreaterAngle, out double usedLowerShortening, out double usedGreaterShortening, out bool usedNeutralAxis)
        {
            shortening = Double.NaN;
            usedNeutralAxis = false;
            usedRadius = Double.NaN;
            usedLowerAngle = Double.NaN;
            usedGreaterAngle = Double.NaN;
            usedLowerShortening = Double.NaN;
            usedGreaterShortening = Double.NaN;

            // A missing tolerance falls back to the shared precision, for both the radius and the
            // angle checks.
            if (!linearEps.HasValue)
            {
                linearEps = Precisions.PrecisionDoubleType;
            }

            if (!angularEps.HasValue)
            {
                angularEps = Precisions.PrecisionDoubleType;
            }

            // The list is read as ascending: First is taken as the smallest radius and Last as the
            // largest.
            var radii = GetRadiiList();
            List<MachineBendingShortening> candidates = new List<MachineBendingShortening>();
            if (radii.Count == 0)
            {
                this.Logger.Log("At least one radius has to exist.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
                return false;
            }

            // A request at or below the smallest table radius, within linearEps, uses that
            // smallest radius; the radius is never extrapolated downward.
            if (radii.First() > (radius - linearEps) && linearEps != null)
            {
                usedRadius = radii.First();
            }
            else if (radii.Last() < (radius + linearEps) && linearEps != null)
            {
                // This is the at-or-above-largest case. The branch reads Sheet.Thickness, so it
                // needs a Sheet to be assigned.
                var currentMaterialThickness = this.Sheet.Thickness;
                // Only a request clearly beyond the largest radius, with a radius-to-thickness
                // ratio above 5, switches to the neutral-axis formula, and usedRadius then stays
                // NaN. Example: radii 1, 2, 4, thickness 0.5, radius 5: 4 < 4.999 and 5 / 0.5 =
                // 10, so the formula is used. With thickness 1 and radius 4.5, the ratio is 4.5,
                // so radius 4 is used instead.
                if (radii.Last() < (radius - linearEps) && linearEps != null && radius / currentMaterialThickness > 5)
                {
                    shortening = Infrastructure.BaseClasses.MelradexMath.GetShorteningForNeutralAxis(inclusiveAngle, radius, currentMaterialThickness);
                    usedNeutralAxis = true;
                    return true;
                }
                usedRadius = radii.Last();
            }
            else
            {
                // Between table radii, the scan runs down from the largest and takes the first
                // radius not above the request, so the radius is rounded down, not interpolated.
                // Example: radii 1, 2, 4, radius 3, eps 0.001: 4 - 0.001 < 3 fails, 2 - 0.001 < 3
                // holds, so 2 is used.
                for (int i = radii.Count - 1; i > -1; i--)
                {
                    if (radii[i] - linearEps < radius && linearEps != null)
                    {
                        usedRadius = radii[i];
                        break;
                    }
                }
            }
            // Copied to a local because an out parameter cannot be used inside the lambda below.
            double tempRadius = usedRadius;
            // Rows at the chosen radius are matched within the fixed precision rather than
            // linearEps; rows without a shortening value are skipped.
            candidates = this.MachineBendingShortenings.Where(measurement => Math.Abs(measurement.Radius - tempRadius) < Precisions.PrecisionDoubleType && measurement.Shortening != null).ToList();

            if (candidates.Count == 0)
            {
                this.Logger.Log("At least one shortening to this radius has to exist.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
                return false;
            }

            if (candidates.Count() == 1)
            {
                // An angle within angularEps counts as an exact hit; this branch falls through to
                // the final return.
                if (Math.Abs(candidates[0].InclusiveAngle - inclusiveAngle) < angularEps && angularEps != null)
                {
                    shortening = (double)candidates[0].Shortening;
                    usedRadius = candidates[0].Radius;
                    usedLowerAngle = candidates[0].InclusiveAngle;
                    usedGreaterAngle = candidates[0].InclusiveAngle;
                    usedLowerShortening = shortening;
                    usedGreaterShortening = shortening;
                }
                else
                {
                    // With a single row, the second point is fixed at 180° with zero shortening,
                    // so the shortening falls linearly to zero at a flat bend. Example: one row at
                    // 90° with shortening 2 and a request of 120°: span 90 - 180 = -90, slope 2 /
                    // -90 ≈ -0.0222, result 2 - 0.0222 * 30 ≈ 1.333.
                    usedLowerAngle = candidates[0].InclusiveAngle;
                    usedGreaterAngle = 180.0;
                    usedLowerShortening = (double)candidates[0].Shortening;
                    usedGreaterShortening = 0.0;
                    var angleSpan = usedLowerAngle - usedGreaterAngle;
                    // A row at 180°, or within angularEps below it, leaves no usable span, so the
                    // call fails.
                    if (angleSpan < (-angularEps) && angularEps != null)
                    {
                        var slope = (usedLowerShortening - usedGreaterShortening) / angleSpan;

                        shortening = usedLowerShortening + slope * (inclusiveAngle - usedLowerAngle);
                        return true;
                    }
                    this.Logger.Log("At least one angle lower than 180° has to exist.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
                    return false;
                }
            }
            else
            {
                // Rows are ordered by their distance from the requested angle; List.Sort is
                // unstable, so equally distant rows may come out in either order.
                candidates.Sort((a, b) => (Math.Abs(a.InclusiveAngle - inclusiveAngle).CompareTo(Math.Abs(b.InclusiveAngle - inclusiveAngle))));
                if (Math.Abs(candidates[0].InclusiveAngle - inclusiveAngle) < angularEps && angularEps != null)
                {
                    shortening = (double)candidates[0].Shortening;
                    usedRadius = candidates[0].Radius;
                    usedLowerAngle = candidates[0].InclusiveAngle;
                    usedGreaterAngle = candidates[0].InclusiveAngle;
                    usedLowerShortening = shortening;
                    usedGreaterShortening = shortening;
                }
                else
                {
                    // The two nearest rows define the line whether or not they bracket the
                    // request, so angles outside the table are extrapolated; the lower/greater
                    // names do not imply angle order. Example: rows 60°/3, 90°/2, 120°/1.5 and a
                    // request of 100°: the nearest rows are 90° and 120°, slope (2 - 1.5) / -30 ≈
                    // -0.0167, result 2 - 0.0167 * 10 ≈ 1.833.
                    usedLowerAngle = candidates[0].InclusiveAngle;
                    usedGreaterAngle = candidates[1].InclusiveAngle;
                    usedLowerShortening = (double)candidates[0].Shortening;
                    usedGreaterShortening = (double)candidates[1].Shortening;
                    var angleSpan = usedLowerAngle - usedGreaterAngle;
                    // Two nearest rows at the same angle, within precision, cannot define a slope,
                    // so the call fails.
                    if (Math.Abs(angleSpan) > Precisions.PrecisionDoubleType)
                    {
                        var slope = (usedLowerShortening - usedGreaterShortening) / angleSpan;

                        shortening = usedLowerShortening + slope * (inclusiveAngle - usedLowerAngle);
                        return true;
                    }
                    this.Logger.Log("Angles has to be different.", Microsoft.Practices.Prism.Logging.Category.Warn, Microsoft.Practices.Prism.Logging.Priority.Medium);
                    return false;
                }
            }

            // Reached only from the exact-hit branches, which have already set shortening from a
            // stored value, so the expression yields true.
            return !(shortening == Double.NaN);
        }

        /// <summary>
        /// Returns the production radius of the first row within angularEps of the request; failing
        /// that, it takes the row with the smallest angle above the request, rounding up to the
        /// next table angle. Example: rows 90°/1, 120°/1.5, 150°/2 and a request of 100°: the
        /// differences -10, 20 and 50 select 1.5. A request of 160° has no larger angle and returns
        /// false.
        /// </summary>
        public bool TryGetProductionRadius(double inclusiveAngle, double? angularEps, out double productionRadius)
        {
            double smallestAngleDifference = double.MaxValue;
            productionRadius = Double.NaN;

            if (!angularEps.HasValue)
            {
                angularEps = Precisions.PrecisionDoubleType;
            }

            foreach (var machineBendingProductionRadius in MachineBendingProductionRadii)
            {
                var inclAngleDifference = machineBendingProductionRadius.InclusiveAngle - inclusiveAngle;
                // An exact hit returns at once in collection order, so when two rows lie within
                // angularEps the earlier row wins.
                if (Math.Abs(inclAngleDifference) < angularEps && angularEps != null)
                {
                    productionRadius = machineBendingProductionRadius.ProductionRadius;
                    return true;
                }
                else if (inclAngleDifference > 0 && inclAngleDifference < smallestAngleDifference)
                {
                    // Only positive differences are tracked, so rows below the request are never
                    // used as a fallback.
                    smallestAngleDifference = inclAngleDifference;
                    productionRadius = machineBendingProductionRadius.ProductionRadius;
                }
            }

            // NaN remains only when no row matched or lay above the request, which includes an
            // empty table.
            return !Double.IsNaN(productionRadius);
        }

        /// <summary>
        /// Estimates the Z shortening for an offset along a straight line through stored rows;
        /// returns false for an empty table or when no line can be formed.
        /// </summary>
        public bool TryGetZShortening(double offset, out double zShortening)
        {
            zShortening = Double.NaN;
            if (MachineBendingZShortenings.Count() == 0)
            {
                return false;
            }
            if (MachineBendingZShortenings.Count() == 1)
            {
                var shortening = MachineBendingZShortenings.First();
                // With one row, the line runs through the origin and that row, so the result
                // equals ZShortening * offset / Offset. Example: a row at offset 10 with
                // shortening 2 and a requested offset of 15 gives 2 + 0.2 * 5 = 3. A row at offset
                // zero gives no slope, so the call fails.
                if (Math.Abs(shortening.Offset) > Precisions.PrecisionDoubleType)
                {
                    var slope = shortening.ZShortening / shortening.Offset;
                    zShortening = shortening.ZShortening + slope * (offset - shortening.Offset);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            var shortenings = MachineBendingZShortenings.ToList();
            // Otherwise, the two rows with offsets nearest the request define the line, which
            // extrapolates beyond the table. Example: rows 5/1, 10/2, 20/3 and an offset of 12:
            // the nearest rows are 10 and 5, slope 0.2, result 2 + 0.2 * 2 = 2.4.
            shortenings.Sort((a, b) => (Math.Abs(a.Offset - offset).CompareTo(Math.Abs(b.Offset - offset))));
            var offsetDifference = shortenings[0].Offset - shortenings[1].Offset;
            // If the two nearest rows share the same offset within precision, the call fails
            // instead of dividing by a near-zero difference.
            if (Math.Abs(offsetDifference) > Precisions.PrecisionDoubleType)
            {
                var slope = (shortenings[0].ZShortening - shortenings[1].ZShortening) / offsetDifference;
                zShortening = shortenings[0].ZShortening + slope * (offset - shortenings[0].Offset);
                return true;
            }
            else
            {
                return false;
            }
        }

        public IList<double> GetInclusiveAnglesList()
        {
            // The HashSet removes exactly equal angles before SortAndFilterList is applied with
            // the shared precision.
            var distincts = new HashSet<double>(this.MachineBendingShortenings.Select(measurement => measurement.InclusiveAngle));
            return BaseDbContext.SortAndFilterList(distincts.ToList(), Precisions.PrecisionDoubleType);
        }

        public IList<double> GetRadiiList()
        {
            // Works like the angle list, but for radii; TryGetShortening relies on this list for
            // its first and last radius and for its downward scan.
            var distincts = new HashSet<double>(this.MachineBendingShortenings.Select(measurement => measurement.Radius));
            return BaseDbContext.SortAndFilterList(distincts.ToList(), Precisions.PrecisionDoubleType);

        }

        #endregion

        #region methods

        private void CheckMachine()
        {
            // An empty string is passed when the reference is set, so the same call both sets and
            // clears the error.
            string error = string.Empty;
            if (this.Machine == null)
            {
                // The message is looked up by id through the localization service, together with
                // the given default text.
                error = ServiceLocator.Current.GetInstance<ILocalization>().GetLocalizedMelradexMessage(60793, "Der Maschinenverweis darf nicht leer sein.");
            }
            DataErrorInfoBehavior.SetError(() => this.Machine, error);
        }

        /// <summary>
        /// Applies the same set-or-clear pattern as CheckMachine, to the Sheet reference.
        /// </summary>
        private void CheckSheet()
        {
            string error = string.Empty;
            if (this.Sheet == null)
            {
                error = ServiceLocator.Current.GetInstance<ILocalization>().GetLocalizedMelradexMessage(60794, "Der Blechverweis darf nicht leer sein. ");
            }
            DataErrorInfoBehavior.SetError(() => this.Sheet, error);
        }
        #endregion

        #region fields

        /// <summary>
        /// Backing field of the Sheet link; only the Sheet setter writes it, and that setter also
        /// updates the sheet's side.
        /// </summary>
        private Sheet sheet;

        /// <summary>
        /// Parent entry behind MachineBendingData, separate from the nested children kept in
        /// machineBendings.
        /// </summary>
        private MachineBending machineBending;

        private Machine machine;

        private ObservableCollection<MachineBendingShortening> machineBendingShortenings;

        private ObservableCollection<IMachineBendingShortening> imachineBendingShortenings;

        /// <summary>
        /// Held in a field for the instance's lifetime, together with the two actions passed to it.
        /// </summary>
        private SyncObservableCollectionListener<IMachineBendingShortening, MachineBendingShortening> machineBendingShorteningCollectionListener;

        private Action<IMachineBendingShortening> addShorteningAction;

        private Action<IMachineBendingShortening> removeShorteningAction;

        private ObservableCollection<MachineBendingZShortening> machineBendingZShortenings;

        private ObservableCollection<IMachineBendingZShortening> imachineBendingZShortenings;

        private SyncObservableCollectionListener<IMachineBendingZShortening, MachineBendingZShortening> machineBendingZShorteningCollectionListener;

        private Action<IMachineBendingZShortening> addZShorteningAction;

        private Action<IMachineBendingZShortening> removeZShorteningAction;

        private ObservableCollection<MachineBendingProductionRadius> machineBendingProductionRadii;

        private ObservableCollection<IMachineBendingProductionRadius> imachineBendingProductionRadii;

        private SyncObservableCollectionListener<IMachineBendingProductionRadius, MachineBendingProductionRadius> machineBendingProductionRadiusCollectionListener;

        private Action<IMachineBendingProductionRadius> addProductionRadiusAction;

        private Action<IMachineBendingProductionRadius> removeProductionRadiusAction;

        /// <summary>
        /// Nested child entries; the add action sets each child's MachineBendingData to this
        /// instance.
        /// </summary>
        private ObservableCollection<MachineBending> machineBendings;

        private ObservableCollection<IMachineBending> imachineBendings;

        private SyncObservableCollectionListener<IMachineBending, MachineBending> machineBendingCollectionListener;

        private Action<IMachineBending> addMachineBendingAction;

        private Action<IMachineBending> removeMachineBendingAction;
        #endregion


    }
}
