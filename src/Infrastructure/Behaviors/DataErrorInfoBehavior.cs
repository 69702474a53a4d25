using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Behaviors
{
    /// <summary>
    /// Holds the validation messages of an entity, keyed by property name, and answers
    /// IDataErrorInfo from them.
    /// </summary>
    public class DataErrorInfoBehavior : IDataErrorInfoBehavior
    {
        #region Private Fields

        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        #endregion

        #region Events

        /// <summary>
        /// Raised when the message of a property changes.
        /// </summary>
        public event EventHandler ErrorChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// All non-empty messages, one per line.
        /// </summary>
        public string Error => string.Join(Environment.NewLine, this.errors.Values.Where(error => !string.IsNullOrEmpty(error)));

        /// <summary>
        /// The message of the property, or an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error;
                return columnName != null && this.errors.TryGetValue(columnName, out error) ? error : string.Empty;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers the property named in the expression, without an error.
        /// </summary>
        public void Add<T>(Expression<Func<T>> property)
        {
            var name = GetPropertyName(property);
            if (!this.errors.ContainsKey(name))
            {
                this.errors.Add(name, string.Empty);
            }
        }

        /// <summary>
        /// Sets the message of the property named in the expression; an empty message clears it.
        /// </summary>
        public void SetError<T>(Expression<Func<T>> property, string error)
        {
            var name = GetPropertyName(property);
            error = error ?? string.Empty;

            string current;
            if (this.errors.TryGetValue(name, out current) && current == error)
            {
                return;
            }

            this.errors[name] = error;
            ErrorChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private Methods

        private static string GetPropertyName(LambdaExpression property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not name a property.", nameof(property));
            }

            return member.Member.Name;
        }

        #endregion
    }
}
