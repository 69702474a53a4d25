namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The definition of an attribute: its name and default value, and the values it takes on the
    /// entities that hold attributes.
    /// </summary>
    public interface IAttributeDefinition : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the name of the attribute; an empty name is flagged as an error.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets whether this is one of the built-in Melradex attribute definitions.
        /// </summary>
        bool IsMelradexAttributeDefinition { get; }

        /// <summary>
        /// Gets whether the attribute applies to sheets.
        /// </summary>
        bool IsAttachedToSheet { get; }

        /// <summary>
        /// Gets the default value of the attribute.
        /// </summary>
        object DefaultValue { get; }

        /// <summary>
        /// Returns whether the value is null or equals the default value.
        /// </summary>
        bool IsDefaultValue(object value);

        /// <summary>
        /// Gets the value the parent holds for this attribute, or the default value when it holds
        /// none.
        /// </summary>
        object GetValue(IHasAttributes parent);

        /// <summary>
        /// Sets the value of this attribute on the parent; a null or default value removes the
        /// parent's own value. Fails when the parent is null or the value's type differs from the
        /// default value's.
        /// </summary>
        bool TrySetValue(object value, IHasAttributes parent);
    }
}
