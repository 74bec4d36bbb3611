/*
 * Keeps the Android API level and builds random strings of letters and digits from a cryptographic
 * generator.
 */
using System.Linq;
using System.Security.Cryptography;

namespace Brarito.Shared
{
    public static class SharedManager
    {
        #region Properties

        /// <summary>
        /// Android API level, set by the platform at start.
        /// </summary>
        public static int OSVersion { get; set; }

        #endregion Properties

        #region Methods

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                generator.GetBytes(bytes);
            // Each random byte b picks chars[b % 62]: byte 200 gives 200 % 62 = 14, the letter
            // 'O'; a length of 0 gives an empty string.
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        #endregion Methods
    }
}
