using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses
{
    /// <summary>
    /// Turns serializable values into byte streams for storage and back.
    /// </summary>
    public static class BinarySerializer
    {
        #region Public Methods

        /// <summary>
        /// Serializes the value. Returns false and an error message when it cannot be serialized.
        /// </summary>
        public static bool GetSerializedValue(object value, out byte[] serializedValue, out string errorMessage)
        {
            serializedValue = null;
            errorMessage = string.Empty;

            try
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    serializedValue = stream.ToArray();
                }

                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Deserializes a byte stream; null or empty data gives null.
        /// </summary>
        public static object GetDeserializedValue(byte[] serializedValue)
        {
            if (serializedValue == null || serializedValue.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(serializedValue))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// True when both streams hold the same bytes (or both are null).
        /// </summary>
        public static bool AreValuesEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            return first.SequenceEqual(second);
        }

        #endregion
    }
}
