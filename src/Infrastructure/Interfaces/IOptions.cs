namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// The stored program options: the password protection of the data.
    /// </summary>
    public interface IOptions : ISheetMetalData
    {
        /// <summary>
        /// Gets the password, decrypted from its stored form.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Gets whether the data is protected by the password.
        /// </summary>
        bool UsingPassword { get; }

        /// <summary>
        /// Turns the password protection on with the given password, or off; fails and changes
        /// nothing when protection is requested with an empty password.
        /// </summary>
        bool TryAssignPasswordOptions(bool usingPassword, string password);
    }
}
