/*
 * Holds one stored value of an AttributeDefinition for one owner, which can only be a Sheet, as a
 * serialized byte array plus the deserialized object. The AttributeDefinition and Sheet setters
 * keep both sides of each link in step by moving this entry between the owners' AttributeValues
 * collections. AttributeDefinition.TrySetValue creates an entry, then calls SetValue and then
 * TrySetAttributeValueReference. Change events on the definition are re-raised as a change of this
 * entry's AttributeDefinition.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
{
    public class AttributeValue : SheetMetalData
    {
        #region Private Fields
        private object value;
        private byte[] serializedByteStream;
        private AttributeDefinition attributeDefinition;
        private Sheet sheet;
        #endregion // Private Fields

        #region Public Constructors
        public AttributeValue()
        {
            
        }

        #endregion // Public Constructors

        #region Public Properties
        public override int Id { get; set; }

        #endregion // Public Properties

        #region Protected Properties
        internal int? AttributeDefinitionId { get; set; }
        internal int? SheetId { get; set; }
        #endregion // Protected Properties

        #region Protected Methods

        protected internal virtual AttributeDefinition AttributeDefinition
        {
            get
            {
                return attributeDefinition;
            }
            set
            {
                if (attributeDefinition != value)
                {
                    // Detach old value.
                    if (value == null)
                    {
                        AttributeDefinition.PropertyChanged -= OnAttributeDefinitionPropertyChanged;
                        attributeDefinition = value;
                        OnPropertyChanged(() => AttributeDefinition);
                        return;
                    }
                    // The field is cleared before this entry is removed from the old definition's
                    // collection. If that removal leads back into this setter with null, the
                    // comparison sees no change and stops there.
                    var attributeDefinitionOld = attributeDefinition;

                    // Detach old value.
                    if (attributeDefinition != null)
                    {
                        attributeDefinitionOld.PropertyChanged -= OnAttributeDefinitionPropertyChanged;
                        attributeDefinition = null;
                        attributeDefinitionOld.AttributeValues.Remove(this);
                    }

                    // Attach new value.
                    attributeDefinition = value;
                    // The handler is attached to the new definition, and the Contains check keeps
                    // this entry in that definition's AttributeValues at most once.
                    AttributeDefinition.PropertyChanged += OnAttributeDefinitionPropertyChanged;
                    if (value != null && !value.AttributeValues.Contains(this))
                        value.AttributeValues.Add(this);

                    OnPropertyChanged(() => AttributeDefinition);

                }
            }
        }

        /// <summary>
        /// Mirrors the definition link for the owning sheet but raises no change itself;
        /// TrySetAttributeValueReference raises it once, through OnAttributeOwnerChanged, when the
        /// final sheet differs from the old one.
        /// </summary>
        protected internal virtual Sheet Sheet
        {
            get
            {
                return sheet;
            }
            set
            {
                if (sheet != value)
                {
                    // Detach old value.
                    var sheetOld = sheet;
                    if (sheet != null)
                    {
                        sheet = null;
                        sheetOld.AttributeValues.Remove(this);
                    }

                    // Attach new value.
                    sheet = value;
                    if (value != null && !value.AttributeValues.Contains(this))
                        value.AttributeValues.Add(this);
                }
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
                // Any assignment of the bytes re-derives the cached object that GetValue returns.
                this.value = BinarySerializer.GetDeserializedValue(SerializedByteStream);
            }
        }


        #endregion // Protected Methods

        #region Internal Methods
        /// <summary>
        /// Owners are compared with Equals against the attached sheet, so a null reference, or an
        /// entry without a sheet, never counts as attached.
        /// </summary>
        internal bool IsAttachedToParent(IHasAttributes reference)
        {
            var result = false;

            if (reference != null)
            {
                var attributeValueReference = GetAttributeValueReference();
                if (attributeValueReference != null)
                    result = attributeValueReference.Equals(reference);
            }

            return result;
        }
        /// <summary>
        /// Sheet is the only kind of owner this entry resolves to; without one the result is null.
        /// </summary>
        internal IHasAttributes GetAttributeValueReference()
        {
            IHasAttributes result = null;

            if (Sheet != null)
            {
                result = Sheet;
            }

            return result;
        }

        internal bool TrySetAttributeValueReference(IHasAttributes reference)
        {
            var result = false;
            var oldSheet = Sheet;

            try
            {
                // A null reference returns false with nothing changed. Any other reference first
                // detaches the entry from its sheet, so a reference that is not a Sheet leaves it
                // unowned and returns false. Exceptions are caught, and the result reached so far
                // is returned.
                if (reference == null) return result;

                // reset all references 
                Sheet = null;


                if (reference is Sheet)
                {
                    Sheet = (Sheet)reference;
                    result = true;
                }

                // call method so the owner changes can be processed
                OnAttributeOwnerChanged(oldSheet);

            }
            catch (Exception)
            {
            }

            return result;
        }

        internal object GetValue()
        {
            return value;
        }
        /// <summary>
        /// Returns with an empty message and no change event when the new bytes equal the stored
        /// ones; otherwise storing the bytes also refreshes the cached object before the change is
        /// raised.
        /// </summary>
        internal void SetValue(object value, out string errorMessage)
        {
            errorMessage = string.Empty;
            byte[] newSerializedObject;
            // A value that cannot be serialized leaves the stored bytes as they are and keeps the
            // error message.
            if (!BinarySerializer.GetSerializedValue(value, out newSerializedObject, out errorMessage))
            {
                return;
            }
            if (BinarySerializer.AreValuesEqual(SerializedByteStream, newSerializedObject))
            {
                errorMessage = string.Empty;
                return;
            }
            SerializedByteStream = newSerializedObject;
            OnPropertyChanged(() => SerializedByteStream);
        }
        #endregion // Internal Methods

        #region Object(CeatedOn.OnXxx) EventHandlings
        /// <summary>
        /// Any property change on the definition, such as its name or default, is re-raised as a
        /// change of AttributeDefinition, so listeners on this entry hear about it too.
        /// </summary>
        private void OnAttributeDefinitionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(() => AttributeDefinition);
        }
        private void OnAttributeOwnerChanged(Sheet oldSheet)
        {
            if (oldSheet != Sheet)
                OnPropertyChanged(() => Sheet);
        }
        #endregion Object EventHandlings
    }
}
