namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses
{
    /// <summary>
    /// A physical unit, shown by its symbol.
    /// </summary>
    public class PhysicalUnit
    {
        #region Constructors

        public PhysicalUnit(string symbol)
        {
            Symbol = symbol;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The unit angles are entered and stored in: degrees.
        /// </summary>
        public static PhysicalUnit SystemAngleUnit { get; } = new PhysicalUnit("°");

        /// <summary>
        /// The unit's symbol.
        /// </summary>
        public string Symbol { get; }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Symbol;
        }

        #endregion
    }
}
