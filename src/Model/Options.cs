  /*
   * Holds password options for a sheet-metal data record and exposes the decrypted password
   * through IOptions. TryAssignPasswordOptions validates the input, encrypts the password and
   * raises change notifications, while CreateCopy and SetOptions move the stored text between
   * instances unchanged. All instances share one static Crypter, which each constructor
   * initializes with the same key.
   */
  using System.Linq.Expressions;
  using System.Runtime.CompilerServices;
  using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses;
  using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
  using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Tools;
  
  namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel.Model
  {
     public class Options : SheetMetalData, IOptions
     {
        #region Constructors
  
        public Options()
        {
           // Registers both interface-facing properties with the base class's error-info behavior.
           DataErrorInfoBehavior.Add(() => ((IOptions) this).Password);
           DataErrorInfoBehavior.Add(() => ((IOptions) this).UsingPassword);
  
           Crypter.Initialize(Key);
           // Set directly rather than through Crypter.Encrypt, so a new instance holds a raw empty
           // string until a password is assigned.
           Password = string.Empty;
           UsingPassword = false;
        }
  
        #endregion
  
        #region OVERRIDES
  
        string IOptions.Password
        {
           // Decrypts on every read, while the stored Password keeps the encrypted text.
           get { return Crypter.Decrypt(Password); }
        }
  
        bool IOptions.UsingPassword
        {
           get { return UsingPassword; }
        }
  
        public override int Id
        {
           get;
           set;
        }
  
        protected internal string Password { get; protected set; }
  
        protected internal bool UsingPassword { get; protected set; }
  
        #endregion
  
        #region Public Methods
  
        public Options CreateCopy()
        {
           // Copies the stored encrypted text without re-encrypting it. Id is not copied, so the
           // copy keeps the default Id.
           return new Options
                  {
                      Password  = Password,
                      UsingPassword = UsingPassword
                  };
        }
  
        /// <summary>
        /// Raises no PropertyChanged notifications, unlike TryAssignPasswordOptions.
        /// </summary>
        public void SetOptions(Options options)
        {
           Password = options.Password;
           UsingPassword = options.UsingPassword;
        }
  
        #endregion
  
        #region Explicit Members
  
        /// <summary>
        /// Returns false and changes nothing when a password is required but is null or empty, e.g.
        /// (true, ""). With usingPassword false, any given password is dropped: (false, "abc")
        /// stores the encryption of an empty string and returns true.
        /// </summary>
        bool IOptions.TryAssignPasswordOptions(bool usingPassword, string password)
        {
           var returnValue = true;
           var passwordString = password;
  
           if (usingPassword)
           {
              if (string.IsNullOrEmpty(password))
              {
                 returnValue = false;
              }
           }
           else
           {
              passwordString = string.Empty;
           }
           if (returnValue)
           {
              UsingPassword = usingPassword;
              Password = Crypter.Encrypt(passwordString);
              // Raised only after both values are assigned, so listeners see a consistent pair.
              OnPropertyChanged(() => Password);
              OnPropertyChanged(() => UsingPassword);
            }
           return returnValue;
        }
        #endregion
  
        #region Private Fields
        private const string Key = "PLACEHOLDER_KEY_24_CHARS";
        private static readonly Crypter Crypter = new Crypter();
        #endregion
     }
  }
