/*
 * Defines a named attribute whose default value is kept as a serialized byte array. Overrides for
 * individual sheets live as AttributeValue entries in its AttributeValues collection. GetValue
 * looks up the entry attached to a parent and falls back to the default. TrySetValue replaces that
 * entry through the shared repository and stores nothing when the new value is null or equals the
 * default. TrySetAttributeDefinitionReference decides from an owner type whether the definition
 * applies to sheets, while name and sheet-flag errors go to the inherited DataErrorInfoBehavior.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using Melradex.Software.Shared.Cad.Common.Localization;
using System.Collections.ObjectModel;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    /// <summary>
    /// Represent every attribute defined explicitly as an attribute or melradex attribute.
    /// This attributes are going to be stored in attribute value one to many (0 .. *).
    /// This type of Attribute has no domain semantic. 
    /// </summary>
    public class AttributeDefinition : SheetMetalData, IAttributeDefinition
    {
        #region Private Fields
        private string name;
        private MelradexAttributeDefinitionType melradexAttributeDefinitionType;
        private object defaultValue;
        private byte[] serializedByteStream;
        private bool isAttachedToSheet;
        private ObservableCollection<AttributeValue> attributeValues;
        #endregion // Private Fields

        #region Public Constructors

        public AttributeDefinition()
        {
            attributeValues = new ObservableCollection<AttributeValue>();
            // Registers the three interface properties with the error behavior; no check runs
            // here, so a new definition has no error recorded until a setter sets one.
            DataErrorInfoBehavior.Add(() => ((IAttributeDefinition)this).IsAttachedToSheet);
            DataErrorInfoBehavior.Add(() => ((IAttributeDefinition)this).IsMelradexAttributeDefinition);
            DataErrorInfoBehavior.Add(() => ((IAttributeDefinition)this).Name);
        }


        #endregion // Public Constructors

        #region Interface Implementations

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Ordinal comparison treats null and empty as different. Changing a null name to
                // "" counts as a change and records the empty-name error, while assigning null to
                // a name that is still null does nothing and records no error.
                if (string.Compare(name, value, StringComparison.Ordinal) != 0)
                {
                    var errorMessage = string.Empty;
                    name = value;
#region ErrorHandling 
                    if (string.IsNullOrEmpty(value))
                    {
                        errorMessage = LocalizationProvider.Current.GetLocalizedMelradexMessage(60546, "Der Attributdefinitionsname darf nicht leer sein.");
                        DataErrorInfoBehavior.SetError(() => Name, errorMessage);
                    }
                    else
                    {
                        errorMessage = string.Empty;
                        DataErrorInfoBehavior.SetError(() => Name, errorMessage);
                    }
#endregion

                    OnPropertyChanged(() => Name);
                }
            }
        }


        // Explicit implementation of IAttributeDefinition.IsMelradexAttributeDefinition.
        bool IAttributeDefinition.IsMelradexAttributeDefinition
        {
            get
            {
                // Values cast from integers outside the enum, as well as None, count as not being
                // a Melradex definition.
                return Enum.IsDefined(typeof(MelradexAttributeDefinitionType), MelradexAttributeDefinitionType) && (MelradexAttributeDefinitionType != MelradexAttributeDefinitionType.None);
            }
        }

        // Explicit implementation of IAttributeDefinition.IsAttachedToSheet.
        bool IAttributeDefinition.IsAttachedToSheet
        {
            get
            {
                return IsAttachedToSheet;
            }
        }

        /// <summary>
        /// Read-only here; its field is assigned only in the SerializedByteStream setter, which
        /// deserializes the bytes, for example when SetDefaultValue stores new ones.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return defaultValue;
            }
        }

        public override int Id { get; set; }

        #endregion // Interface Implementations

        #region Protected Methods & Properties

        protected internal virtual MelradexAttributeDefinitionType MelradexAttributeDefinitionType
        {
            get
            {
                return melradexAttributeDefinitionType;
            }
            set
            {
                if (melradexAttributeDefinitionType != value)
                {
                    melradexAttributeDefinitionType = value;
                    OnPropertyChanged(() => MelradexAttributeDefinitionType);
                }
            }
        }

        protected internal virtual bool IsAttachedToSheet
        {
            get
            {
                return isAttachedToSheet;
            }
            set
            {
                // Setting the flag clears its error but raises no change itself;
                // TrySetAttributeDefinitionReference raises it once through
                // OnAttributeOwnerTypeChanged after comparing the final state with the old one.
                if (isAttachedToSheet != value)
                {
                    isAttachedToSheet = value;
                    DataErrorInfoBehavior.SetError(() => IsAttachedToSheet, string.Empty);
                }
            }
        }

        protected internal virtual ObservableCollection<AttributeValue> AttributeValues
        {
            get
            {
                return attributeValues;
            }
        }

        [MaxLength]
        protected internal virtual byte[] SerializedByteStream
        {
            get
            {
                return serializedByteStream;
            }
            set
            {
                serializedByteStream = value;
                // Every assignment of the bytes, whether loaded or new, re-derives the cached
                // default, so DefaultValue always reflects the current byte array.
                defaultValue = BinarySerializer.GetDeserializedValue(SerializedByteStream);
            }
        }
        #endregion // Protected Methods & Properties

        #region Public Methods
        /// <summary>
        /// Null always counts as the default; any other value is compared with the cached default
        /// through its own Equals.
        /// </summary>
        public bool IsDefaultValue(object value)
        {
            return value == null || value.Equals(defaultValue);
        }


        /// <summary>
        /// Returns the override stored for this parent, or the default when there is none. A null
        /// parent also gets the default, because IsAttachedToParent never matches null.
        /// </summary>
        public object GetValue(IHasAttributes parent)
        {
            var attributeValue = GetAttributeValue(parent);
            if (attributeValue == null)
                return defaultValue;
            return attributeValue.GetValue();
        }


        public bool TrySetValue(object value, IHasAttributes parent)
        {
            bool result = true;
            if (parent == null) return false;

            // The check uses exact runtime types, so a value whose type derives from the default's
            // type is rejected just like an unrelated one.
            if(value != null && value.GetType() != defaultValue.GetType()) return false;


            // Any existing override for this parent is removed from the repository first, so
            // setting null or a value equal to the default leaves no entry, and GetValue then
            // returns the default.
            var oldAttributeValue = GetAttributeValue(parent);
            if (oldAttributeValue != null)
            {
                Repository.Remove(oldAttributeValue);
            }
            if(value != null && !value.Equals(defaultValue))
            {
                var errorMessage = string.Empty;
                // Assigning AttributeDefinition also adds the new entry to this definition's
                // AttributeValues. TrySetAttributeValueReference then attaches it to the parent,
                // which succeeds only for a Sheet; any other parent type ends in
                // InvalidOperationException.
                var attributeValue = new AttributeValue();
                attributeValue.AttributeDefinition = this;
                attributeValue.SetValue(value, out errorMessage);
                if (!attributeValue.TrySetAttributeValueReference(parent))
                    throw new InvalidOperationException();
                Repository.Add(attributeValue);
            }
            return result;
        }

        #endregion // Public Methods

        #region Internal Methods
        /// <summary>
        /// Serializes the value and stores the bytes only when they differ from the current ones;
        /// the SerializedByteStream setter then refreshes the cached default before the change is
        /// raised.
        /// </summary>
        internal void SetDefaultValue(object value)
        {
            string errorMessage;
            byte[] serializedObject;
            BinarySerializer.GetSerializedValue(value, out serializedObject, out errorMessage);
            if(!BinarySerializer.AreValuesEqual(this.SerializedByteStream,serializedObject))
            {
                SerializedByteStream = serializedObject;
                OnPropertyChanged(() => SerializedByteStream);
            }
        }

        internal bool TrySetAttributeDefinitionReference(Type reference)
        {
            var result = false;

            var oldIsAttachedToSheet = IsAttachedToSheet;
            if (reference == null) return result;

            // A null type returns false with nothing changed. Otherwise the flag is reset first,
            // so any type other than Sheet or a subclass leaves the definition detached and
            // returns false. Example: a sheet definition given typeof(Sheet) goes false then true,
            // and no change is raised because old and new match.
            IsAttachedToSheet = false;
            if (reference.IsSubclassOf(typeof(Sheet)) || reference == typeof(Sheet))
            {
                IsAttachedToSheet = true;
                result = true;
            }

            OnAttributeOwnerTypeChanged(oldIsAttachedToSheet);

            return result;
        }

        #endregion // Internal Methods

        #region Private Methods

        /// <summary>
        /// Searches only the local AttributeValues collection, not the repository, and returns the
        /// first entry whose owner equals the parent, or null.
        /// </summary>
        private AttributeValue GetAttributeValue(IHasAttributes parent)
        {
            var attributeValueQuery = from item in AttributeValues
                                      where item.IsAttachedToParent(parent)
                                      select item;

            return attributeValueQuery.FirstOrDefault();
        }

        #endregion // Private Methods

        #region Object(CeatedOn.OnXxx) EventHandlings

        private void OnAttributeOwnerTypeChanged(bool isAttachedToOldSheet)
        {
            if (isAttachedToOldSheet != IsAttachedToSheet)
                OnPropertyChanged(() => IsAttachedToSheet);
        }
        #endregion Object EventHandlings
    }
}
