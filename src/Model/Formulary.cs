using System;
using Microsoft.Practices.Prism.Mvvm;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using CommonServiceLocator;
using System.Linq.Expressions;
using System.Linq;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Erstellungsformel für das Blech
    /// </summary>
    public class Formulary : SheetMetalData, IFormulary
    {
        private string shortening;
        private string zShortening;
        private string kFactor;
        private string productionRadius;

        private ToolPistonGroup toolPistonGroup;
        private ToolDieGroup toolDieGroup;
        private Machine machine;
        private Material material;

        /// <summary>
        /// Neue Instanz der Klasse.
        /// </summary>
        public Formulary()
        {
            shortening = string.Empty;
            zShortening = string.Empty;
            kFactor = string.Empty;
            productionRadius = string.Empty;
            // A new formulary is not general; only the assignment rules below decide whether it
            // becomes General.
            IsGeneralFormulary = false;
            AllowedUnitSystem = UnitSystemFlags.Both;
            // Registers each validated property with the error behavior so SetError calls below
            // can attach messages to it by expression.
            DataErrorInfoBehavior.Add<FormularyAssignment>(() => Assignment);
            DataErrorInfoBehavior.Add<IMachine>(() => ((IFormulary)this).Machine);
            DataErrorInfoBehavior.Add<IMaterial>(() => ((IFormulary)this).Material);
            DataErrorInfoBehavior.Add<IToolDieGroup>(() => ((IFormulary)this).ToolDieGroup);
            DataErrorInfoBehavior.Add<IToolPistonGroup>(() => ((IFormulary)this).ToolPistonGroup);
            DataErrorInfoBehavior.Add<string>(() => KFactor);
            DataErrorInfoBehavior.Add<string>(() => ProductionRadius);
            DataErrorInfoBehavior.Add<string>(() => Shortening);
            DataErrorInfoBehavior.Add<string>(() => ZShortening);
        }

        /// <summary>
        /// Die Berechnung der Abwicklungslänge.
        /// </summary>
        /// <value>
        /// Die Abwicklungslänge, gültiger Rückgabewert muss sein: [0.0:++]
        /// </value>
        public string Shortening
        {
            get 
            {   
                return shortening;
            }
            set
            {
                // Equal values return early, so neither the parse nor the change notification runs
                // twice for the same text.
                if (shortening != value)
                {
                    string error = string.Empty;
                    // Null and empty are both stored as empty text and clear the error, because an
                    // empty formula means "not defined" rather than invalid.
                    if (string.IsNullOrEmpty(value))
                    {
                        shortening = string.Empty; 
                    }
                    else
                    {
                        shortening = value;
                        // The text is stored even when parsing fails; only the error message
                        // records that it is invalid, so the user keeps what was typed.
                        ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryParse(shortening, out error);
                    }

                    // An empty error clears any earlier message for this property.
                    DataErrorInfoBehavior.SetError(() => Shortening, error);
                    OnPropertyChanged(() => Shortening);
                }
            }
        }

        /// <summary>
        /// Die Berechnung der Z-Verkürzung.
        /// </summary>
        /// <value>
        /// Die Z-Verkürzung, gültiger Rückgabewert muss sein: [0.0:++]
        /// </value>
        public string ZShortening
        {
            get
            {
                return zShortening;
            }
            set
            {
                if (zShortening != value)
                {
                    string error = string.Empty;
                    if (string.IsNullOrEmpty(value))
                    {
                        zShortening = string.Empty;
                    }
                    else
                    {
                        zShortening = value;
                        ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryParse(zShortening, out error);
                    }

                    DataErrorInfoBehavior.SetError(() => ZShortening, error);
                    OnPropertyChanged(() => ZShortening);
                }
            }
        }

        /// <summary>
        /// Die Berechnung des K-Faktors.
        /// </summary>
        /// <value>
        /// Der K-Faktor, gültiger Rückgabewert muss sein: [0.0:1.0]
        /// </value>
        public string KFactor
        {
            get
            {
                return kFactor;
            }
            set
            {
                if (kFactor != value)
                {
                    string error = string.Empty;
                    if (string.IsNullOrEmpty(value))
                    {
                        kFactor = string.Empty;
                    }
                    else
                    {
                        kFactor = value;
                        // The parse checks syntax only; the documented range of 0 to 1 is not
                        // enforced here.
                        ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryParse(kFactor, out error);
                    }

                    DataErrorInfoBehavior.SetError(() => KFactor, error);
                    OnPropertyChanged(() => KFactor);
                }
            }
        }

        /// <summary>
        /// Die Berechnung des Herstellungsradius.
        /// </summary>
        /// <value>
        /// Der Herstellungsradius, gültiger Rückgabewert muss sein: [0.0:++]
        /// </value>
        public string ProductionRadius
        {
            get
            {
                return productionRadius;
            }
            set
            {
                if (productionRadius != value)
                {
                    string error = string.Empty;
                    if (string.IsNullOrEmpty(value))
                    {
                        productionRadius = string.Empty;
                    }
                    else
                    {
                        productionRadius = value;
                        ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryParse(productionRadius, out error);
                    }

                    DataErrorInfoBehavior.SetError(() => ProductionRadius, error);
                    OnPropertyChanged(() => ProductionRadius);
                }
            }
        }

        UnitSystemFlags IFormulary.AllowedUnitSystem
        {
            get { return AllowedUnitSystem; }
        }

        /// <summary>
        /// Die Zuweisung der Formel.
        /// Es kann entweder das Material und die Maschine oder Die Oberwerkweuzgruppe, die Unterwerkzeuggruppe und das Material
        /// vorliegen.
        /// Die Definition kann jedoch zunächst auch unvollständig sein.
        /// </summary>
        public FormularyAssignment Assignment
        {
            get
            {
                // Only three exact shapes count as assigned: material alone, material with
                // machine, or material with both tool groups. Any other mix, such as a machine
                // together with a tool group, or only one tool group, falls to NotAssigned.
                FormularyAssignment result = FormularyAssignment.NotAssigned;

                if ((Material != null) && (Machine == null) && (ToolDieGroup == null) && (ToolPistonGroup == null))
                {
                    result = FormularyAssignment.Material;
                }
                else if ((Material != null) && (Machine != null) && (ToolDieGroup == null) && (ToolPistonGroup == null))
                {
                    result = FormularyAssignment.MachineMaterial;
                }
                else if ((Material != null) && (Machine == null) && (ToolDieGroup != null) && (ToolPistonGroup != null))
                {
                    result = FormularyAssignment.ToolGroupCombination;
                }
                // Die Allgemeine Formel kann nur ohne Zuweisungen (Material, Maschine, Ober- und Unterwerkzeuggruppe) angelegt werden
                else
                {
                    result = FormularyAssignment.NotAssigned;
                }

                // General is only reported for a formulary with no valid assignment, so a flagged
                // formulary that gets a material loses its General status in this getter.
                if (IsGeneralFormulary && result == FormularyAssignment.NotAssigned)
                    result = FormularyAssignment.General;

                return result;
            }
        }

        IMachine IFormulary.Machine
        {
            get { return Machine; }
        }

        IToolPistonGroup IFormulary.ToolPistonGroup
        {
            get { return ToolPistonGroup; }
        }

        IToolDieGroup IFormulary.ToolDieGroup
        {
            get { return ToolDieGroup; }
        }

        IMaterial IFormulary.Material
        {
            get { return Material; }
        }

        /// <summary>
        /// the key
        /// </summary>
        public override int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Die Material Nr. aus der Datenbankabfrage
        /// </summary>
        internal int? MaterialId { get; set; }


        /// <summary>
        /// Die Machine Nr. aus der Datenbankabfrage
        /// </summary>
        internal int? MachineId { get; set; }


        /// <summary>
        /// Die OberwerkzeugNr. aus der Datenbankabfrage
        /// </summary>
        internal int? ToolPistonGroupId { get; set; }


        /// <summary>
        /// Die UnterwerkzeugNr. aus der Datenbankabfrage
        /// </summary>
        internal int? ToolDieGroupId { get; set; }

        /// <summary>
        /// Die Maschine für die diese Formel gültig ist.
        /// Hinweis: Wird null zugewiesen, wird die verweis aus Material, Oberwerkzeug- und Unterwerkzeuggruppe entfernt.
        /// </summary>
        protected internal virtual Machine Machine
        {
            get
            {
                return machine;
            }
            set
            {
                // Keeps the back-reference list on the machine in step with this reference: the
                // formulary leaves the old machine's list before joining the new one. Assigning
                // null therefore only removes it from the old list.
                if (machine != value)
                {
                    if (machine != null)
                    {
                        machine.Formulas.Remove(this);
                    }

                    machine = value;

                    // The Contains check prevents adding the formulary twice when the other side
                    // has already listed it.
                    if (value != null && !value.Formulas.Contains(this))
                    {
                        value.Formulas.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Die Oberwerkzeuggruppe für die diese Formel gültig ist.
        /// Hinweis: Wird null zugewiesen, wird die verweis aus dieser Formel entfernt.
        /// </summary>
        protected internal virtual ToolPistonGroup ToolPistonGroup
        {
            get
            {
                return toolPistonGroup;
            }
            set
            {
                // Same two-way bookkeeping as for the machine, here for the punch tool group's
                // list.
                if (toolPistonGroup != value)
                {
                    if (toolPistonGroup != null)
                    {
                        toolPistonGroup.Formulas.Remove(this);
                    }

                    toolPistonGroup = value;

                    if (value != null && !value.Formulas.Contains(this))
                    {
                        value.Formulas.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Die Unterwerkzeuggruppe für die diese Formel gültig ist.
        /// Hinweis: Wird null zugewiesen, wird die verweis aus dieser Formel entfernt.
        /// </summary>
        protected internal virtual ToolDieGroup ToolDieGroup
        {
            get
            {
                return toolDieGroup;
            }
            set
            {
                // Same two-way bookkeeping as for the machine, here for the die tool group's list.
                if (toolDieGroup != value)
                {
                    if (toolDieGroup != null)
                    {
                        toolDieGroup.Formulas.Remove(this);
                    }

                    toolDieGroup = value;

                    if (value != null && !value.Formulas.Contains(this))
                    {
                        value.Formulas.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Der Werkstoff für den diese Formel gültig ist.
        /// Hinweis: Wird null zugewiesen, wird die verweis aus dieser Formel entfernt.
        /// </summary>
        protected internal virtual Material Material
        {
            get
            {
                return material;
            }
            set
            {
                // Same two-way bookkeeping as for the machine, here for the material's list, which
                // the TryAssign methods scan for duplicates.
                if (material != value)
                {
                    if (material != null)
                    {
                        material.Formulas.Remove(this);
                    }

                    material = value;

                    if (value != null && !value.Formulas.Contains(this))
                    {
                        value.Formulas.Add(this);
                    }
                }
            }
        }

        protected internal virtual UnitSystemFlags AllowedUnitSystem { get; set; }

        protected internal virtual bool IsGeneralFormulary { get; set; }

        #region IFormularyEvalulator


        /// <summary>
        /// Decides whether two allowed unit systems overlap. The first argument is the existing
        /// formulary's setting. For example, an existing Metric entry clashes with a new Both, and
        /// an existing Both clashes with anything except None.
        /// </summary>
        private static bool CompareUnitSystems(UnitSystemFlags unitSystem1, UnitSystemFlags unitSystem2)
        {
            if (unitSystem1 == UnitSystemFlags.None && unitSystem2 == UnitSystemFlags.None)
            {
                return true;
            }
            else if (unitSystem1 == UnitSystemFlags.None || unitSystem2 == UnitSystemFlags.None)
            {
                return false;
            }
            else if (unitSystem1 == UnitSystemFlags.Metric)
            {
                return unitSystem2.HasFlag(UnitSystemFlags.Metric);
            }
            else if (unitSystem1 == UnitSystemFlags.Inch)
            {
                return unitSystem2.HasFlag(UnitSystemFlags.Inch);
            }
            else if (unitSystem1 == UnitSystemFlags.Both)
            {
                return true;
            }
            else
            {
                // Any combined flag value other than Metric, Inch or Both reaches this branch and
                // throws.
                throw new NotImplementedException("Für dieses Einheitensystem liegt keine Implementierung vor.");
            }
        }

        /// <summary>
        /// Berechnet den aktuellen K-Faktor
        /// </summary>
        /// <param name="radius">
        /// Der aktuelle Radius (Parameter für die Formel)
        /// </param>
        /// <param name="inclusiveAngle">
        /// Der Winkel des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="thickness">
        /// Die Dicke des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="kFactor">
        /// Der K-Faktor.
        /// </param>
        /// <returns></returns>
        public bool TryEvalulateKFactor(double radius, double inclusiveAngle, double thickness, out double kFactor)
        {
            // An undefined formula yields NaN and false, so callers must check the return value
            // before using the result.
            if (string.IsNullOrEmpty(KFactor))
            {
                kFactor = double.NaN;
                return false;
            }
            else
            {
                // The evaluator receives named parameter slots. Null marks a variable that this
                // formula kind does not get; the K-factor gets no offset.
                return ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryEvalulate(KFactor, radius, inclusiveAngle, thickness, null, out kFactor);
            }
        }

        /// <summary>
        /// Berechnet den aktuellen Herstellungsradius
        /// </summary>
        /// <param name="inclusiveAngle">
        /// Der Winkel des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="thickness">
        /// Die Dicke des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="productionRadius">
        /// Der Herstellungsradius
        /// </param>
        /// <returns></returns>
        public bool TryEvalulateProductionRadius(double inclusiveAngle, double thickness, out double productionRadius)
        {
            if (string.IsNullOrEmpty(ProductionRadius))
            {
                productionRadius = double.NaN;
                return false;
            }
            else
            {
                // The production radius is computed from angle and thickness only, so no radius is
                // passed.
                return ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryEvalulate(ProductionRadius, null, inclusiveAngle, thickness, null, out productionRadius);
            }
        }

        /// <summary>
        /// Berechnet die aktuelle Abwicklungslänge.
        /// </summary>
        /// <param name="radius">
        /// Der aktuelle Radius (Parameter für die Formel)
        /// </param>
        /// <param name="inclusiveAngle">
        /// Der Winkel des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="thickness">
        /// Die Dicke des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="shortening">
        /// Die Abwicklungslänge.
        /// </param>
        /// <returns></returns>
        public bool TryEvalulateShortening(double radius, double inclusiveAngle, double thickness, out double shortening)
        {
            if (string.IsNullOrEmpty(Shortening))
            {
                shortening = double.NaN;
                return false;
            }
            else
            {
                return ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryEvalulate(Shortening, radius, inclusiveAngle, thickness, null, out shortening);
            }
        }

        /// <summary>
        /// Berechnet die aktuelle Z-Verkürzung.
        /// </summary>
        /// <param name="thickness">
        /// Die Dicke des Segments (Parameter für die Formel)
        /// </param>
        /// <param name="offset">
        /// Der Offset (Parameter für die Formel)
        /// </param>
        /// <param name="zShortening">
        /// Die Z-Verkürzung.
        /// </param>
        /// <returns></returns>
        public bool TryEvalulateZShortening(double thickness, double offset, out double zShortening)
        {
            if (string.IsNullOrEmpty(ZShortening))
            {
                zShortening = double.NaN;
                return false;
            }
            else
            {
                // The Z-shortening uses only thickness and offset; radius and angle are passed as
                // null.
                return ServiceLocator.Current.GetInstance<IFormularyEvalulator>().TryEvalulate(ZShortening, null, null, thickness, offset, out zShortening);
            }
        }
        #endregion IFormularyEvalulator

        #region Ceremony
        /// <summary>
        /// Versucht die Formel einer Maschine zuzuweisen. Wenn diese Kombination aus Maschine und Material noch nicht vorhanden ist.
        /// Man kann der Methode auch null-Referenzen zuweisen sowie schon angewiesene
        /// Maschinen auch zu ändern versuchen.
        /// </summary>
        /// <param name="material">
        /// Der Werkstoff, für den die Formel gültig ist 
        /// </param>
        /// <param name="machine">
        /// Die Maschine für die die Formel angewendet werden kann
        /// </param>
        /// <param name="errorMessage">
        /// Die Fehlermeldung falls die Zuweisung nicht funktioniert (leerer Text, bei erfolgreicher Zuweisung)
        /// </param>
        /// <returns>
        /// true falls die Zuweisung möglich ist, andernfalls false.
        /// </returns>
        /// <remarks>
        /// Achtung: Falls eine der Referenzen null ist, bleibt vorhandene Zuweisung erhalten.
        /// Maschine und Material beschreiben die selbe Kombination aus Formularen.
        /// </remarks>
        public bool TryAssignToMachine(IMaterial material, IMachine machine, UnitSystemFlags unitSystem, out string errorMessage)
        {
            errorMessage = string.Empty;
            // Both references are required; partial input returns false and leaves the current
            // assignment unchanged.
            if (material == null || machine == null)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60817, "Das Material oder die Maschine sind nicht festgelegt.");
                return false;
            }
            // A general formulary may never be bound to a material or machine.
            if (Assignment == FormularyAssignment.General)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60818, "Das Material und die Maschine können dieser Formel nicht zugewiesen werden. ");
                return false;
            }

            // Rejects the request if another formulary of this material already uses the same
            // machine with an overlapping unit system. This formulary itself is skipped, so
            // reassigning it to its current pair is allowed.
            foreach (var formulary in material.Formulas)
            {
                if (formulary != this && formulary.Machine == machine && CompareUnitSystems(formulary.AllowedUnitSystem, unitSystem))
                {
                    errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60629, "Diese Eingabemöglichkeit ist in der Datenbank bereits vorhanden und kann daher nicht gewählt werden.");
                    return false;
                }
            }



            // The old state is captured before any change, so only the properties that really
            // changed raise notifications afterwards.
            var oldMaterial = Material;
            var oldMachine = Machine;
            var oldToolPistonGroup = ToolPistonGroup;
            var oldToolDieGroup = ToolDieGroup;
            // Assignment is derived from the references, so it must be read before they are
            // changed.
            var oldAssignment = Assignment;
            var oldUnitSystem = AllowedUnitSystem;

            Material = (Material)material;
            Machine = (Machine)machine;
            AllowedUnitSystem = unitSystem;
            // The tool groups are cleared so that the result matches the MachineMaterial shape
            // exactly.
            ToolDieGroup = null;
            ToolPistonGroup = null;

            // Notifications are raised once after all references are set, so listeners never see
            // an in-between mix that Assignment would report as NotAssigned.
            OnFormularyPropertyChanged(oldMaterial, oldMachine, oldToolPistonGroup, oldToolDieGroup, oldAssignment, oldUnitSystem);
            return true;
        }

        /// <summary>
        /// Versucht die Formel einer Oberwerkzeug- und einer Unterwerkzeuggruppe zuzuweisen.
        /// Man kann der Methode auch null-Referenzen zuweisen sowie schon angewiesene
        /// Werkzeuge usw. auch zu ändern versuchen.
        /// </summary>
        /// <param name="material">
        /// Der Werkstoff, für den die Formel gültig ist 
        /// </param>
        /// <param name="pistonGroup">
        /// Die Oberwerkzeuggruppe für die die Formel angewendet werden kann
        /// </param>
        /// <param name="dieGroup">
        /// Die Unterwerkzeuggruppe für die die Formel angewendet werden kann
        /// </param>
        /// <param name="errorMessage">
        /// Die Fehlermeldung falls die Zuweisung nicht funktioniert (leerer Text, bei erfolgreicher Zuweisung)
        /// </param>
        /// <returns>
        /// true falls die Zuweisung möglich ist, andernfalls false.
        /// </returns>
        /// <remarks>
        /// Achtung: Falls eine der Referenzen null ist, bleibt vorhandene Zuweisung erhalten.
        /// </remarks>
        public bool TryAssignToToolGroupCombination(IMaterial material, IToolPistonGroup pistonGroup, IToolDieGroup dieGroup, UnitSystemFlags unitSystem, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (material == null || pistonGroup == null || dieGroup == null)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60819, "Die Ober- und die Unterwerkzeuggruppe sind nicht festgelegt.");
                return false;
            }
            if (Assignment == FormularyAssignment.General)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60820, "Die Ober- und die Unterwerkzeuggruppe können dieser Formel nicht zugewiesen werden.");
                return false;
            }

            foreach (var formulary in material.Formulas)
            {
                // A duplicate needs the same punch group and the same die group together; sharing
                // only one of them is allowed.
                if (formulary != this && formulary.ToolPistonGroup == pistonGroup && formulary.ToolDieGroup == dieGroup && CompareUnitSystems(formulary.AllowedUnitSystem, unitSystem))
                {
                    errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60629, "Diese Eingabemöglichkeit ist in der Datenbank bereits vorhanden und kann daher nicht gewählt werden.");
                    return false;
                }
            }

            var oldMaterial = Material;
            var oldMachine = Machine;
            var oldToolPistonGroup = ToolPistonGroup;
            var oldToolDieGroup = ToolDieGroup;
            var oldAssignment = Assignment;
            var oldUnitSystem = AllowedUnitSystem;

            Material = (Material)material;
            ToolPistonGroup = (ToolPistonGroup)pistonGroup;
            ToolDieGroup = (ToolDieGroup)dieGroup;
            AllowedUnitSystem = unitSystem;
            // The machine is cleared so that the result matches the ToolGroupCombination
            // shape.
            Machine = null;

            OnFormularyPropertyChanged(oldMaterial, oldMachine, oldToolPistonGroup, oldToolDieGroup, oldAssignment, oldUnitSystem);
            return true;
        }

        /// <summary>
        /// Versucht die Formel einem Werkstoff zuzuweisen. Wenn diese Zuweisung zum Werkstoff noch nicht vorhanden ist.
        /// Man kann der Methode auch null-Referenzen zuweisen sowie schon angewiesene
        /// Werkstoffe auch zu ändern versuchen.
        /// </summary>
        /// <param name="material">
        /// Der Werkstoff, für den die Formel gültig ist 
        /// </param>
        /// <param name="errorMessage">
        /// Die Fehlermeldung falls die Zuweisung nicht funktioniert (leerer Text, bei erfolgreicher Zuweisung)
        /// </param>
        /// <returns>
        /// true falls die Zuweisung möglich ist, andernfalls false.
        /// </returns>
        /// <remarks>
        /// Achtung: Falls eine der Referenzen null ist, bleibt vorhandene Zuweisung erhalten.
        /// </remarks>
        public bool TryAssignToMaterial(IMaterial material, UnitSystemFlags unitSystem, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (material == null)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60821, "Der Werkstoff ist nicht festgelegt");
                return false;
            }
            if (Assignment == FormularyAssignment.General)
            {
                errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60822, "Der Werkstoff kann dieser Formel nicht zugewiesen werden.");
                return false;
            }

            foreach (var formulary in material.Formulas)
            {
                // Only another material-only formulary with an overlapping unit system counts as a
                // duplicate. Machine and tool-group entries of the same material do not block this
                // assignment.
                if (formulary != this && formulary.Machine == null && formulary.ToolDieGroup == null && formulary.ToolPistonGroup == null && CompareUnitSystems(formulary.AllowedUnitSystem, unitSystem))
                {
                    errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60629, "Diese Eingabemöglichkeit ist in der Datenbank bereits vorhanden und kann daher nicht gewählt werden.");
                    return false;
                }
            }

            var oldMaterial = Material;
            var oldMachine = Machine;
            var oldToolPistonGroup = ToolPistonGroup;
            var oldToolDieGroup = ToolDieGroup;
            var oldAssignment = Assignment;
            var oldUnitSystem = AllowedUnitSystem;

            Material = (Material)material;
            AllowedUnitSystem = unitSystem;
            Machine = null;
            ToolPistonGroup = null;
            ToolDieGroup = null;

            OnFormularyPropertyChanged(oldMaterial, oldMachine, oldToolPistonGroup, oldToolDieGroup, oldAssignment, oldUnitSystem);
            return true;
        }

        /// <summary>
        /// Erstellt eine flache Kopie der aktuellen Formel ohne Zuweisungen.
        /// </summary>
        /// <remarks>
        /// Ein internes Kopierverfahren
        /// </remarks>
        public IFormulary Copy()
        {
            // Only the four formula texts are copied; the material, machine, tool groups, unit
            // system and general flag are not copied.
            var formulary = Repository.CreateFormulary();
            formulary.KFactor = KFactor;
            formulary.ProductionRadius = ProductionRadius;
            formulary.Shortening = Shortening;
            formulary.ZShortening = ZShortening;

            return formulary;
        }

        /// <summary>
        /// Each notification fires only if its value differs from the captured old one, including
        /// the derived Assignment.
        /// </summary>
        private void OnFormularyPropertyChanged(Material oldMaterial, Machine oldMachine, ToolPistonGroup oldToolPistonGroup, ToolDieGroup oldToolDieGroup, FormularyAssignment oldAssignment, UnitSystemFlags oldUnitSystem)
        {
            if (oldMaterial != Material)
            {
                OnPropertyChanged(() => Material);
            }
            if (oldMachine != Machine)
            {
                OnPropertyChanged(() => Machine);
            }
            if (oldToolPistonGroup != ToolPistonGroup)
            {
                OnPropertyChanged(() => ToolPistonGroup);
            }
            if (oldToolDieGroup != ToolDieGroup)
            {
                OnPropertyChanged(() => ToolDieGroup);
            }
            if (oldAssignment != Assignment)
            {
                OnPropertyChanged(() => Assignment);
            }
            if (oldUnitSystem != AllowedUnitSystem)
            {
                OnPropertyChanged(() => AllowedUnitSystem);
            }
        }

        #endregion

        /// <summary>
        /// Formel zur Berechnung der Abwicklungslänge nach DIN 1543
        /// </summary>
        /// <param name="inclusiveAngle">Winkel</param>
        /// <param name="radius">Innenradius</param>
        /// <param name="thickness">Materialdicke</param>
        /// <returns>Die Abwicklungslänge</returns>
        public static double GetShorteningByDinFormulary(double inclusiveAngle, double radius, double thickness)
        {
            double shortening = 0;
            // K is the correction factor for the neutral fiber. It is 1 unless the bend is tight.
            double K = 1;
            var angleInRadians = inclusiveAngle * Math.PI / 180;
            // The logarithmic correction applies only for a radius above zero and a
            // radius-to-thickness ratio up to 5. For example, r=2 and t=2 give K = 0.65 +
            // 0.5*log10(1) = 0.65. A radius of zero falls back to K=1, which also keeps log10(0)
            // out of the formula.
            if (radius > Precisions.PrecisionDoubleType && ((radius / thickness) < (5 + Precisions.PrecisionDoubleType)))
            {
                K = 0.65 + 0.5 * Math.Log10(((radius) / thickness));
            }
            else
            {
                K = 1;
            }

            // For angles above 90 degrees the leg setback uses tan of half the bend. From 165
            // degrees up, the shortening is taken as 0.
            if (inclusiveAngle > (90 + Precisions.PrecisionDoubleType))
            {
                if (inclusiveAngle < 165 + Precisions.PrecisionDoubleType)
                {
                    shortening = ((Math.PI - angleInRadians) * (radius + (thickness / 2) * K)) - 2 * (radius + thickness) * Math.Tan((Math.PI - angleInRadians) / 2);
                }
                else
                {
                    shortening = 0;
                }
            }
            else
            {
                // Up to 90 degrees the setback is fixed at 2*(r+t). For example, 90 degrees with
                // r=2, t=2 and K=0.65 gives (pi/2)*(2+0.65) - 8, about -3.84.
                shortening = (Math.PI - angleInRadians) * ((radius) + (thickness / 2) * K) - 2 * ((radius) + thickness);
            }
            return shortening;
        }
    }

}
