using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// Keeps the validation error messages of an entity, keyed by the name of the property the
    /// expression names, and reports them through <see cref="IDataErrorInfo"/>.
    /// </summary>
    public interface IDataErrorInfoBehavior : IDataErrorInfo
    {
        /// <summary>
        /// Registers the property named by the expression for validation, with no error.
        /// </summary>
        void Add<T>(Expression<Func<T>> property);

        /// <summary>
        /// Sets the error message of the property named by the expression; an empty message clears
        /// the error.
        /// </summary>
        void SetError<T>(Expression<Func<T>> property, string error);

        /// <summary>
        /// Raised when an error message changes.
        /// </summary>
        event EventHandler ErrorChanged;
    }
}
