/*
 * Describes a sheet-metal material with a name, an optional density, a default flag and a set of
 * CAD material names. The CAD names live in a HashSet that is mirrored into a serialized byte
 * array, and the two are kept in step in both directions. Sheets and formulas each exist as a
 * concrete collection and an interface collection, joined by a SyncObservableCollectionListener
 * whose add and remove actions set or clear the item's Material. Setting the default flag through
 * IMaterial first unflags the current default in the repository. Copy duplicates name, density and
 * CAD names only.
 */
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class Material : SheetMetalData, IMaterial
    {
        #region private fields

        private double? density;
        private string name;
        private bool isDefaultMaterial;
        /// <summary>
        /// Mirrors cadMaterialNameHashSet in serialized form;
        /// SetCadMaterialNamesSerializedByteStream decides which side is refreshed from the other.
        /// </summary>
        private byte[] cadMaterialNamesSerializedByteStream;
        private HashSet<string> cadMaterialNameHashSet;

        // WICHTIG: Es müssen hier immer ObservableCollection verwendet werden!
        // Beim Einfügen muss CollectionChanged gefeuert werden, da sonst das Einfügen der Entities in der DB fehlschlägt.
        private ObservableCollection<Sheet> sheets;
        private ObservableCollection<ISheet> iSheets;
        private SyncObservableCollectionListener<ISheet, Sheet> sheetCollectionListener;
        private Action<ISheet> addSheetAction;
        private Action<ISheet> removeSheetAction;

        // WICHTIG: Es müssen hier immer ObservableCollection verwendet werden!
        // Beim Einfügen muss CollectionChanged gefeuert werden, da sonst das Einfügen der Entities in der DB fehlschlägt.
        private ObservableCollection<Formulary> formulas;
        private ObservableCollection<IFormulary> iFormulas;
        private SyncObservableCollectionListener<IFormulary, Formulary> formulaCollectionListener;
        private Action<IFormulary> addFormularyAction;
        private Action<IFormulary> removeFormularyAction;

        #endregion

        #region constructors

        public Material()
        {
            // Every collection is created before DataErrorInfoBehavior registration and listener
            // subscription, both of which refer to them.
            this.cadMaterialNameHashSet = new HashSet<string>();
            this.sheets = new ObservableCollection<Sheet>();
            this.iSheets = new ObservableCollection<ISheet>();
            this.formulas = new ObservableCollection<Formulary>();
            this.iFormulas = new ObservableCollection<IFormulary>();

            this.DataErrorInfoBehavior.Add(() => ((IMaterial) this).Density);
            this.DataErrorInfoBehavior.Add(() => ((IMaterial) this).IsDefaultMaterial);
            this.DataErrorInfoBehavior.Add(() => ((IMaterial) this).Formulas);
            this.DataErrorInfoBehavior.Add(() => ((IMaterial) this).Name);
            this.DataErrorInfoBehavior.Add(() => ((IMaterial) this).Sheets);
            this.DataErrorInfoBehavior.Add(() => this.CadMaterialNames);

            var errorMessage = string.Empty;
            byte[] serializedValue;
            // Serializes the still-empty name set, so the byte stream starts as BinarySerializer's
            // form of an empty set, with any serializer error recorded against CadMaterialNames.
            BinarySerializer.GetSerializedValue(this.CadMaterialNames, out serializedValue, out errorMessage);
            this.DataErrorInfoBehavior.SetError(() => this.CadMaterialNames, errorMessage);
            this.cadMaterialNamesSerializedByteStream = serializedValue;

            // The sheet actions assign the back-reference through ISheet.Material when an item is
            // added and clear it when one is removed. Subscribe receives both the interface and
            // the concrete collection.
            this.addSheetAction = sheet => { sheet.Material = this; };
            this.removeSheetAction = sheet => { sheet.Material = null; };
            this.sheetCollectionListener =
                new SyncObservableCollectionListener<ISheet, Sheet>(this.addSheetAction, this.removeSheetAction);
            this.sheetCollectionListener.Subscribe(this.iSheets, this.sheets);

            // Formulary items are cast to Formulary to reach Material, so an IFormulary of another
            // type throws InvalidCastException here.
            this.addFormularyAction = formulary => { ((Formulary) formulary).Material = this; };
            this.removeFormularyAction = formulary => { ((Formulary) formulary).Material = null; };
            this.formulaCollectionListener =
                new SyncObservableCollectionListener<IFormulary, Formulary>(this.addFormularyAction, this.removeFormularyAction);
            this.formulaCollectionListener.Subscribe(this.iFormulas, this.formulas);
        }

        #endregion

        #region IMaterial members

        public string Name
        {
            get => this.name;
            set
            {
                // CompareOrdinal treats two nulls as equal. A null name starts null, so assigning
                // null returns early. Assigning null to "abc" stores string.Empty, and assigning
                // null to "" stores "" again and notifies.
                if (String.CompareOrdinal(this.name, value) == 0)
                {
                    return;
                }

                this.name = value ?? string.Empty;
                this.OnPropertyChanged(() => this.Name);
            }
        }

        public double? Density
        {
            get => this.density;
            set
            {
                var hasChanged = false;

                // Both values present: only a difference above Precisions.PrecisionDoubleType
                // counts. Otherwise any switch between null and a number counts, while null to
                // null does not.
                if (this.density != null && value != null)
                {
                    if (Math.Abs(this.density.Value - value.Value) > Precisions.PrecisionDoubleType)
                    {
                        hasChanged = true;
                    }
                }
                else
                {
                    if (this.density != null || value != null)
                    {
                        hasChanged = true;
                    }
                }

                if (hasChanged)
                {
                    this.density = value;
                
                    // Any earlier density error is cleared first, so a later valid value or null
                    // leaves no error behind.
                    this.DataErrorInfoBehavior.SetError(() => this.Density, string.Empty);
                    // Zero, negatives and values within the tolerance above zero are stored but
                    // flagged with a localized message. For example, 0.0 or -7.85 is kept and
                    // marked as an error.
                    if (value != null && value.Value <= Precisions.PrecisionDoubleType)
                    {
                        this.DataErrorInfoBehavior.SetError(() => this.Density,
                                                            LocalizationProvider.Current.GetLocalizedMelradexMessage(
                                                                60553,
                                                                "Die Dichte kann diesen Wert nicht annehmen, da er unterhalb der geforderten Genauigkeit liegt oder negativ ist."));
                    }

                    this.OnPropertyChanged(() => this.Density);
                }
            }
        }

        bool IMaterial.IsDefaultMaterial
        {
            get => this.IsDefaultMaterial;
            set
            {
                bool oldValue = this.IsDefaultMaterial;

                // Reassigning the current flag does nothing, which also skips the repository
                // lookup.
                if (oldValue == value)
                {
                    return;
                }

                if (value)
                {
                    // Only the first material flagged as default is unflagged, so turning this
                    // flag on leaves at most that one other material changed. Turning it off
                    // touches nothing else.
                    var defaultMaterial = Repository.GetMaterials().Where(item => item.IsDefaultMaterial).FirstOrDefault();
                    if (defaultMaterial != null)
                    {
                        defaultMaterial.IsDefaultMaterial = false;
                    }
                }

                // Assigns the internal property, which raises the notification; that property
                // itself has no single-default logic.
                this.IsDefaultMaterial = value;
            }
        }

        public IEnumerable<string> CadMaterialNames
        {
            // Returns the live set, so Copy snapshots it with ToList.
            get { return this.cadMaterialNameHashSet; }
            set
            {
                // Replaces the whole set; null leaves it empty, and duplicate names collapse into
                // one. The names are read before the set is cleared, since they may come from it.
                var names = value?.ToList();
                this.cadMaterialNameHashSet.Clear();
                if (names != null)
                {
                    foreach (var name in names)
                    {
                        this.cadMaterialNameHashSet.Add(name);
                    }
                }

                string errorMessage = string.Empty;
                byte[] result;
                // Only the serialized form is refreshed here, with any serializer error recorded
                // against CadMaterialNames.
                BinarySerializer.GetSerializedValue(this.CadMaterialNames, out result, out errorMessage);
                this.DataErrorInfoBehavior.SetError(() => this.CadMaterialNames, errorMessage);

                // Passes false because the set is already current; passing true would deserialize
                // the bytes just produced back into the same set.
                this.SetCadMaterialNamesSerializedByteStream(result, false);
                // The notification names the byte-stream property, not CadMaterialNames.
                this.OnPropertyChanged(() => this.CadMaterialNamesSerializedByteStream);
            }
        }

        ObservableCollection<ISheet> IMaterial.Sheets => this.iSheets;

        ObservableCollection<IFormulary> IMaterial.Formulas => this.iFormulas;

        #endregion

        #region ISheetMetalData implementation
        public override int Id { get; set; }
        #endregion

        #region private attributes
        /// <summary>
        ///  ACHTUNG nur für TO's relevant etc.!
        /// </summary>
        internal bool IsDefaultMaterial
        {
            get => this.isDefaultMaterial;
            set
            {
                if (value != this.isDefaultMaterial)
                {
                    this.isDefaultMaterial = value;
                    this.OnPropertyChanged(() => this.IsDefaultMaterial);
                }
            }
        }

        /// <summary>
        /// MaxLength without a length marks the byte array as having the largest allowed size.
        /// </summary>
        [MaxLength]
        protected internal virtual byte[] CadMaterialNamesSerializedByteStream
        {
            get => this.cadMaterialNamesSerializedByteStream;
            set
            {
                // Bytes arriving from outside rebuild the name set. This setter raises no
                // notification and records no error.
                this.SetCadMaterialNamesSerializedByteStream(value, true);
            }
        }

        protected internal virtual ObservableCollection<Sheet> Sheets => this.sheets;

        protected internal virtual ObservableCollection<Formulary> Formulas => this.formulas;
        #endregion

        #region object overrides
        public override string ToString()
        {
            // Returns Name, which is null until Name is first assigned.
            return this.Name;
        }
        #endregion

        #region public methods
        public string ToString(string format, IFormatProvider provider)
        {
            // Both format and provider are ignored; the result is the same as ToString().
            return this.Name;
        }

        public IMaterial Copy()
        {
            // Id, the default flag, sheets and formulas are not copied. A density at or below the
            // tolerance is flagged again on the copy by the Density setter.
            return new Material()
                {
                    Name = this.Name,
                    Density = this.Density,
                    CadMaterialNames = this.CadMaterialNames.ToList(),
                };
        }
        #endregion

        #region private methods
        private void SetCadMaterialNamesSerializedByteStream(byte[] value, bool updateCadMaterialNameCollection)
        {
            this.cadMaterialNamesSerializedByteStream = value;

            if (updateCadMaterialNameCollection)
            {
                // The deserialized object must be a HashSet<string>. For any other result, the as
                // cast yields null and the foreach throws NullReferenceException after the set has
                // already been cleared.
                this.cadMaterialNameHashSet.Clear();
                var cadMaterialNames = BinarySerializer.GetDeserializedValue(this.CadMaterialNamesSerializedByteStream) as HashSet<string>;
                foreach (var name in cadMaterialNames)
                {
                    this.cadMaterialNameHashSet.Add(name);
                }
            }
        }
        #endregion
    }
}
