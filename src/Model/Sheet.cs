using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model;
using Melradex.Software.Shared.Cad.Common.Localization;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// EF-Klasse für das Blech.
    /// </summary>
    public class Sheet : SheetMetalData, ISheet
    {
        #region Fields

        /// <summary>
        /// Bezeichnung / Key
        /// </summary>
        private string name;

        /// <summary>
        /// Dicke
        /// </summary>
        private double thickness;

        /// <summary>
        /// Werkstoff
        /// </summary>
        private Material material;

        private string importedOldMelradexMaterialName;

        private UnitSystemFlags allowdUnitSystem;

        private readonly ObservableCollection<AttributeValue> attributeValues;

        private ObservableCollection<ToolGroupBending> toolGroupBendings;

        private ObservableCollection<IToolGroupBending> iToolGroupBendings;

        private SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending> toolGroupBendingCollectionListener;

        private Action<IToolGroupBending> addToolGroupBendingAction;

        private Action<IToolGroupBending> removeToolGroupBendingAction;

        private ObservableCollection<MachineBending> machineBendings;

        private ObservableCollection<IMachineBending> iMachineBendings;

        private SyncObservableCollectionListener<IMachineBending, MachineBending> machineBendingCollectionListener;

        private Action<IMachineBending> addMachineBendingAction;

        private Action<IMachineBending> removeMachineBendingAction;

        private ObservableCollection<DefaultToolPair> defaultToolPairs;

        private ObservableCollection<IDefaultToolPair> iDefaultToolPairs;

        private SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair> defaultToolPairCollectionListener;

        private Action<IDefaultToolPair> addDefaultToolPairAction;

        private Action<IDefaultToolPair> removeDefaultToolPairAction;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet" /> class.
        /// </summary>
        public Sheet() 
        {
            this.attributeValues = new ObservableCollection<AttributeValue>();
            this.toolGroupBendings = new ObservableCollection<ToolGroupBending>();
            this.iToolGroupBendings = new ObservableCollection<IToolGroupBending>();
            this.machineBendings = new ObservableCollection<MachineBending>();
            this.iMachineBendings = new ObservableCollection<IMachineBending>();
            this.defaultToolPairs = new ObservableCollection<DefaultToolPair>();
            this.iDefaultToolPairs = new ObservableCollection<IDefaultToolPair>();

            // New sheets allow both unit systems by default.
            AllowedUnitSystem = UnitSystemFlags.Both;

            // Only the properties registered here take part in the data error info validation. A
            // new validated property needs its own entry.
            DataErrorInfoBehavior.Add(() => ((ISheet)this).DefaultToolPairs);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).MachineBendings);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).Material);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).Name);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).Thickness);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).ToolGroupBendings);
            DataErrorInfoBehavior.Add(() => ((ISheet)this).ImportedOldMelradexMaterialName);

            // Each add or remove on the interface-typed collection is mirrored into the EF-typed
            // collection. The action also sets or clears the back-reference to this sheet. The
            // cast throws InvalidCastException if an IToolGroupBending of another concrete type is
            // added.
            addToolGroupBendingAction = toolGroupBending => ((ToolGroupBending)toolGroupBending).Sheet = this;
            removeToolGroupBendingAction = toolGroupBending => ((ToolGroupBending)toolGroupBending).Sheet = null;
            toolGroupBendingCollectionListener = new SyncObservableCollectionListener<IToolGroupBending, ToolGroupBending>(addToolGroupBendingAction, removeToolGroupBendingAction);
            // The subscription is created in the constructor, so both collections must stay the
            // same instances for the object's lifetime. Replacing either would break the
            // synchronisation.
            toolGroupBendingCollectionListener.Subscribe(this.iToolGroupBendings, this.toolGroupBendings);

            // Same mirroring for machine bendings. Only MachineBending instances can be added
            // through the interface collection.
            addMachineBendingAction = machineBending => ((MachineBending)machineBending).Sheet = this;
            removeMachineBendingAction = machineBending => ((MachineBending)machineBending).Sheet = null;
            machineBendingCollectionListener = new SyncObservableCollectionListener<IMachineBending, MachineBending>(addMachineBendingAction, removeMachineBendingAction);
            machineBendingCollectionListener.Subscribe(this.iMachineBendings, this.machineBendings);

            // Same mirroring for default tool pairs. Only DefaultToolPair instances can be added
            // through the interface collection.
            addDefaultToolPairAction = defaultToolPair => ((DefaultToolPair)defaultToolPair).Sheet = this;
            removeDefaultToolPairAction = defaultToolPair => ((DefaultToolPair)defaultToolPair).Sheet = null;
            defaultToolPairCollectionListener = new SyncObservableCollectionListener<IDefaultToolPair, DefaultToolPair>(addDefaultToolPairAction, removeDefaultToolPairAction);
            defaultToolPairCollectionListener.Subscribe(this.iDefaultToolPairs, this.defaultToolPairs);

            // Material is still null at this point, so every new sheet starts with the
            // missing-material error until a material is assigned.
            CheckMaterial();

            // Likewise the thickness is still 0, so every new sheet starts with the thickness
            // error until a positive thickness is set.
            CheckHelper.CheckValueIsPositive(this.thickness, out var thicknessError);
            DataErrorInfoBehavior.SetError(() => Thickness, thicknessError);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Bezeichnung / Key
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                // Ordinal comparison means a change in case alone counts as a change. Null is
                // stored as an empty string. Because null and empty compare unequal, setting null
                // on an empty name stores an empty string again and still raises PropertyChanged.
                if (string.Compare(this.name, value, StringComparison.Ordinal) != 0)
                {
                    this.name = value ?? String.Empty;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Dicke
        /// </summary>
        public double Thickness
        {
            get { return this.thickness; }
            set
            {
                // Values within Precisions.PrecisionDoubleType of the current thickness are
                // ignored.
                if (!CheckHelper.AreValuesEqual(this.thickness, value, Precisions.PrecisionDoubleType))
                {
                    string errorMessage;
                    // A non-positive value is still stored. It is only flagged as an error through
                    // DataErrorInfoBehavior, so callers must check the error state rather than
                    // rely on rejection.
                    CheckHelper.CheckValueIsPositive(value, out errorMessage);
                    DataErrorInfoBehavior.SetError(() => Thickness, errorMessage);

                    this.thickness = value;
                    OnPropertyChanged(() => Thickness);
                }
            }
        }

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        IMaterial ISheet.Material
        {
            get { return Material; }
            // The cast throws for an IMaterial that is not a Material. A null value passes and
            // clears the material.
            set { Material = (Material)value; }
        }
        
        /// <summary>
        /// Gets or sets the name of the old melradex material, sheet was imported with.
        /// </summary>
        public string ImportedOldMelradexMaterialName
        {
            get { return this.importedOldMelradexMaterialName; }
            set
            {
                if (string.Compare(this.importedOldMelradexMaterialName, value, StringComparison.Ordinal) != 0)
                {
                    // Same rule as for Name: ordinal comparison, and null is stored as an empty
                    // string.
                    this.importedOldMelradexMaterialName = value ?? String.Empty;
                    OnPropertyChanged(() => ImportedOldMelradexMaterialName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ALLOWD unit system.
        /// </summary>
        public UnitSystemFlags AllowedUnitSystem
        {
            get { return this.allowdUnitSystem; }
            set
            {
                if (this.allowdUnitSystem != value)
                {
                    this.allowdUnitSystem = value;
                    OnPropertyChanged(() => AllowedUnitSystem);
                }
            }
        }

        /// <summary>
        /// Gets the tool group bendings
        /// </summary>
        ObservableCollection<IToolGroupBending> ISheet.ToolGroupBendings
        {
            get
            {
                return this.iToolGroupBendings;
            }
        }

        /// <summary>
        /// Gets the machine bendings
        /// </summary>
        ObservableCollection<IMachineBending> ISheet.MachineBendings
        {
            get
            {
                return this.iMachineBendings;
            }
        }

        /// <summary>
        /// Gets the default tool pairs.
        /// </summary>
        ObservableCollection<IDefaultToolPair> ISheet.DefaultToolPairs
        {
            get
            {
                return this.iDefaultToolPairs;
            }
        }

        /// <summary>
        /// Primärschlüssel
        /// </summary>
        public override int Id { get; set; }

        internal int? MaterialId { get; set; }

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        protected internal virtual Material Material
        {
            get { return this.material; }
            set
            {
                // This is a reference comparison. Assigning the same instance does nothing, so
                // there is no collection traffic and no change notification.
                if (this.material != value)
                {
                    var formerMaterial = this.material;
                    if (this.material != null)
                    {
                        // The field is cleared before removing this sheet from the former
                        // material's collection. Any re-entrant set of Material to null then finds
                        // the field already null and returns at the inequality check, so it cannot
                        // recurse.
                        this.material = null;
                        formerMaterial.Sheets.Remove(this);
                    }
                    this.material = value;
                    // The Contains check keeps the sheet from being listed twice in the new
                    // material's collection when the relation is set from both sides.
                    if (value != null && !value.Sheets.Contains(this))
                    {
                        value.Sheets.Add(this);
                    }
                    // Runs after the field is updated so the error reflects the new value. Setting
                    // null registers the missing-material error again.
                    CheckMaterial();
                    OnPropertyChanged(() => Material);
                }
            }
        }

        /// <summary>
        /// Gets the tool group bendings
        /// </summary>
        protected internal virtual ObservableCollection<ToolGroupBending> ToolGroupBendings
        {
            get { return this.toolGroupBendings; }
        }

        /// <summary>
        /// Gets the machine bendings
        /// </summary>
        protected internal virtual ObservableCollection<MachineBending> MachineBendings
        {
            get { return this.machineBendings; }
        }

        /// <summary>
        /// Gets the attribute values, that could be defined by the user
        /// </summary>
        protected internal virtual ObservableCollection<AttributeValue> AttributeValues
        {
            get { return this.attributeValues; }
        }

        /// <summary>
        /// Gets the default tool pairs.
        /// </summary>
        protected internal virtual ObservableCollection<DefaultToolPair> DefaultToolPairs
        {
            get { return this.defaultToolPairs; }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region ISheet Implementation

        /// <summary>
        /// Deep-Copy
        /// </summary>
        /// <returns>the copy</returns>
        public ISheet Copy()
        {
            // Only the scalar values are copied. Id, attribute values, bendings and default tool
            // pairs are not. The material instance is shared, so the copy is also added to that
            // material's Sheets collection.
            return new Sheet()
            {
                Name = this.Name,
                Thickness = this.Thickness,
                Material = this.Material,
                ImportedOldMelradexMaterialName = ImportedOldMelradexMaterialName,
                AllowedUnitSystem = AllowedUnitSystem
            };
        }

        /// <summary>
        /// Gets all up to this point available attribute definitions.
        /// </summary>
        public ICollection<IAttributeDefinition> GetAllAttributeDefinitions()
        {
            // Only definitions flagged as attached to sheets are returned. The list is a new
            // snapshot on each call.
            var allDefinitions = Repository.GetAttributeDefinitions();
            return allDefinitions.Where(attributeDefinition => attributeDefinition.IsAttachedToSheet).ToList();
        }

        /// <summary>
        /// Gets all available <see cref="IMachineBending"/>s holding the shortening table
        /// for the specified <param name="machineName"></param> machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns>All up to this point available <see cref="IMachineBending"/>.</returns>
        public ICollection<IMachineBending> GetMachineBendings(string machineName)
        {
            var result = new List<IMachineBending>();
            // A null or empty machine name returns every machine bending of this sheet. Bendings
            // without a machine are then included.
            if (string.IsNullOrEmpty(machineName))
            {
                result.AddRange(this.MachineBendings);
            }
            else
            {
                // A named search skips bendings that have no machine. The name match is
                // culture-sensitive and case-sensitive.
                result.AddRange(this.MachineBendings.Where(bending => bending.Machine != null &&
                    string.Equals(bending.Machine.Name, machineName, StringComparison.CurrentCulture)));
            }
            return result;
        }

        /// <summary>
        /// Gets all available <see cref="IToolGroupBending"/>.
        /// </summary>
        /// <param name="toolPistonGroupName">Name of the tool piston group.</param>
        /// <param name="toolDieGroupName">Name of the tool die group.</param>
        /// <param name="searchGroupsOnly">Determines whether the search shall be based on tool groups
        /// or on the tools itself. If false, a <see cref="ToolGroupBending"/> is returned that references tool groups,
        /// where one of the tool groups contains a tool with the specified name.</param>
        /// <returns>All up to this point available <see cref="IToolGroupBending"/>.</returns>
        public ICollection<IToolGroupBending> GetToolGroupBendings(string toolPistonGroupName, string toolDieGroupName, bool searchGroupsOnly)
        {
            var result = new List<IToolGroupBending>();
            
            // Only bendings that report measurements are considered in every branch of this
            // method.
            var fullMeasureBendings = this.ToolGroupBendings.Where(bending => ((IToolGroupBending)bending).HasMeasurements);

            // If either name is null or empty, the other name is ignored and all measured bendings
            // are returned.
            if (string.IsNullOrEmpty(toolPistonGroupName) || string.IsNullOrEmpty(toolDieGroupName))
            {
                result.AddRange(fullMeasureBendings);
            }
            else if (searchGroupsOnly)
            {
                result.AddRange(fullMeasureBendings.Where(bending => bending.ToolPistonGroup != null &&
                    string.Equals(bending.ToolPistonGroup.Name, toolPistonGroupName, StringComparison.CurrentCulture) &&
                    bending.ToolDieGroup != null &&
                    string.Equals(bending.ToolDieGroup.Name, toolDieGroupName, StringComparison.CurrentCulture)));
            }
            else
            {
                // In this mode both arguments are treated as tool names. A bending matches when
                // its piston group holds a piston with the first name and its die group holds a
                // die with the second.
                result.AddRange(fullMeasureBendings.Where(bending => ((IToolGroupBending)bending).HasMeasurements &&
                    bending.ToolPistonGroup != null &&
                    bending.ToolPistonGroup.ToolPistons.Any(tool => string.Equals(tool.Name, toolPistonGroupName, StringComparison.CurrentCulture)) &&
                    bending.ToolDieGroup != null &&
                    bending.ToolDieGroup.ToolDies.Any(tool => string.Equals(tool.Name, toolDieGroupName, StringComparison.CurrentCulture))));
            }

            return result;
        }

        /// <summary>
        /// Gets all <see cref="IToolGroupBending"/> whose production radius table produces the closest possible radius.
        /// </summary>
        /// <param name="inclusiveAngle">The inclusive angle.</param>
        /// <param name="targetRadius">The target radius.</param>
        /// <param name="linearEps">the linear epsilon for comparison of radii
        /// (in order to determine, whether the best radius deviation is near enough the best possible radius deviation).</param>
        /// <param name="minRadiusDeviation">the best ever possible radius deviation</param>
        /// <returns>All <see cref="IToolGroupBending"/> whose table produces the closest possible radius.</returns>
        public ICollection<IToolGroupBending> GetBestToolGroupBendings(double inclusiveAngle, double targetRadius, double linearEps, out double minRadiusDeviation)
        {
            // MaxValue minus any small linearEps stays MaxValue, so the first table that yields a
            // radius always takes the replace branch. If no table yields a radius, the list comes
            // back empty and minRadiusDeviation stays double.MaxValue, so callers should check for
            // that.
            minRadiusDeviation = double.MaxValue;
            var result = new List<IToolGroupBending>();
            // An inclusive angle below the double precision is treated as a hem (Hemmen). The hem
            // lookup is driven by the target radius rather than the angle.
            if (inclusiveAngle < Precisions.PrecisionDoubleType)
            {
                // Hemmen
                double productionRadius;
                foreach (IToolGroupBending toolGroupBending in this.ToolGroupBendings)
                {
                    // Tables that cannot give a hem radius for this target are skipped and never
                    // reach the result.
                    if (toolGroupBending.TryGetBestProductionRadiusForHem(targetRadius, out productionRadius))
                    {
                        var currentMinRadiusDeviation = Math.Abs(productionRadius - targetRadius);
                        // This is the tolerance band for near-ties. A candidate replaces the
                        // current set only if it beats the best deviation by more than linearEps.
                        // Anything within ±linearEps of the best joins the set. Example with
                        // linearEps 0.1 and a best of 1.0: a deviation of 0.95 is added, 0.85
                        // clears the list and becomes the new best, and 1.2 is ignored. After a
                        // replace, earlier entries are dropped even if they lie within the band of
                        // the new best.
                        if (currentMinRadiusDeviation < minRadiusDeviation - linearEps)
                        {
                            // replace
                            result.Clear();
                            result.Add(toolGroupBending);
                            minRadiusDeviation = currentMinRadiusDeviation;
                        }
                        else if (currentMinRadiusDeviation < minRadiusDeviation + linearEps)
                        {
                            // add
                            result.Add(toolGroupBending);
                        }
                    }
                }
            }
            else
            {
                // Biegen
                double productionRadius;
                foreach (IToolGroupBending toolGroupBending in this.ToolGroupBendings)
                {
                    // Tables without a production radius for this angle are skipped. The null
                    // argument is passed through unchanged.
                    if (toolGroupBending.TryGetProductionRadius(inclusiveAngle, null, out productionRadius))
                    {
                        // The absolute difference makes radii above and below the target rank
                        // alike. Example: targets of 2.0 with radii 1.8 and 2.2 both give 0.2.
                        var currentMinRadiusDeviation = Math.Abs(productionRadius - targetRadius);
                        if (currentMinRadiusDeviation < minRadiusDeviation - linearEps)
                        {
                            // replace
                            result.Clear();
                            result.Add(toolGroupBending);
                            minRadiusDeviation = currentMinRadiusDeviation;
                        }
                        else if (currentMinRadiusDeviation < minRadiusDeviation + linearEps)
                        {
                            // add
                            result.Add(toolGroupBending);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the database's best <see cref="IMachineBending"/>.
        /// </summary>
        /// <param name="inclusiveAngle">The inclusive angle.</param>
        /// <param name="targetRadius">The target radius.</param>
        /// <param name="linearEps">the linear epsilon for comparison of radii
        /// (in order to determine, whether the best radius deviation is near enough the best possible radius deviation).</param>
        /// <param name="minRadiusDeviation">the best ever possible radius deviation</param>
        /// <returns>The database's best <see cref="IMachineBending"/>.</returns>
        public ICollection<IMachineBending> GetBestMachineBendings(double inclusiveAngle, double targetRadius, double linearEps, out double minRadiusDeviation)
        {
            // A null machine name selects the tables of every machine. Only entries with a
            // production radius table take part.
            var allMachineProductionRadiusTables = GetMachineProductionRadiusTables(null);

            // Stays double.MaxValue with an empty result when no machine table yields a radius for
            // the angle.
            minRadiusDeviation = double.MaxValue;
            var result = new List<IMachineBending>();

            // Bestes Werkzeug finden
            double productionRadius;
            foreach (var machineBending in allMachineProductionRadiusTables)
            {
                if (machineBending.TryGetProductionRadius(inclusiveAngle, null, out productionRadius))
                {
                    var currentMinRadiusDeviation = Math.Abs(productionRadius - targetRadius);
                    // Same band rule as in the tool group search: beating the best by more than
                    // linearEps replaces the set, and landing within ±linearEps adds to it.
                    if (currentMinRadiusDeviation < minRadiusDeviation - linearEps)
                    {
                        // replace
                        result.Clear();
                        result.Add(machineBending);
                        minRadiusDeviation = currentMinRadiusDeviation;
                    }
                    else if (currentMinRadiusDeviation < minRadiusDeviation + linearEps)
                    {
                        // add
                        result.Add(machineBending);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all available <see cref="IMachineBending"/> holding the shortening table
        /// for the specified <param name="machineName"></param> machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns>All up to this point available <see cref="IMachineBending"/>.</returns>
        public ICollection<IMachineBending> GetMachineShorteningTables(string machineName)
        {
            var ret = new List<IMachineBending>();
            // This filters the same machine name selection as GetMachineBendings, so an empty name
            // covers all machines.
            ret.AddRange(GetMachineBendings(machineName).Where(bending => bending.HasShorteningTable));
            return ret;
        }

        /// <summary>
        /// Gets all available <see cref="IMachineBending"/> holding the z-shortening table
        /// for the specified <param name="machineName"></param> machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns>All up to this point available <see cref="IMachineBending"/>.</returns>
        public ICollection<IMachineBending> GetMachineZShorteningTables(string machineName)
        {
            var ret = new List<IMachineBending>();
            // This filters the same machine name selection as GetMachineBendings, so an empty name
            // covers all machines.
            ret.AddRange(GetMachineBendings(machineName).Where(bending => bending.HasZShorteningTable));
            return ret;
        }

        /// <summary>
        /// Gets all available <see cref="IMachineBending"/> holding the production radii table
        /// for the specified <param name="machineName"></param> machine.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <returns>All up to this point available <see cref="IMachineBending"/>.</returns>
        public ICollection<IMachineBending> GetMachineProductionRadiusTables(string machineName)
        {
            var ret = new List<IMachineBending>();
            // This filters the same machine name selection as GetMachineBendings, so an empty name
            // covers all machines.
            ret.AddRange(GetMachineBendings(machineName).Where(bending => bending.HasProductionRadiusTable));
            return ret;
        }

        /// <summary>
        /// Gets the default tools.
        /// </summary>
        public ICollection<IToolPair> GetDefaultTools(string machineName)
        {
            // An empty or null machine name returns all default tool pairs. Otherwise pairs
            // without a machine are skipped, and the match is culture-sensitive.
            return DefaultToolPairs.Where(toolPair => string.IsNullOrEmpty(machineName) ||
                (toolPair.Machine != null && toolPair.Machine.Name.Equals(machineName, StringComparison.CurrentCulture))).ToList<IToolPair>();
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Checks the material.
        /// </summary>
        private void CheckMaterial()
        {
            string errorMessage = string.Empty;
            // The number is the message key for the localized text. The German string is the
            // fallback text. An empty message clears the error.
            if (Material == null) errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60554, "Werkstoffverweis darf nicht leer sein!");

            DataErrorInfoBehavior.SetError(() => Material, errorMessage);
        }

        #endregion
    }
}
