/*
 * Describes a named user with an access level and a password hash, and decides which signal types
 * that user may use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace InstrumentManager.Core.Auth
{
    /// <summary>
    /// Класс, описывающий уровень доступа к свойствам
    /// </summary>
    public class UserAccessLevel
    {
        public const string User = "User";
        public const string Service = "Service";
        public const string SuperUser = "Superuser";

        /// <summary>
        /// Расчет хэша строки
        /// </summary>
        /// <param name="password">Строка</param>
        /// <returns></returns>
        public static string GetHash(string password)
        {
            // Null or empty input gives an empty string instead of a hash.
            if(string.IsNullOrEmpty(password)) return "";
            var data = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(password));
            // Uppercase hex of the 20-byte SHA-1 digest, so the result is always 40 characters.
            return string.Join("", data.Select(x => x.ToString("X2")));
        }

        #region MaxType
        /// <summary>
        /// Computed once as the highest defined enum value. Under PublicationOnly, concurrent first
        /// reads may each run the computation, but only one result is kept.
        /// </summary>
        private static readonly Lazy<UserAccessLevelType> _maxAccessLevel = new Lazy<UserAccessLevelType>(GetMaxAccessLevel, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        public static UserAccessLevelType MaxType => _maxAccessLevel.Value;
        private static UserAccessLevelType GetMaxAccessLevel()
        {
            return Enum.GetValues(typeof(UserAccessLevelType)).OfType<UserAccessLevelType>().Max();
        }
        #endregion

        /// <summary>
        /// Уровень доступа
        /// </summary>
        public UserAccessLevelType Level { get; set; }
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Хэш пароля
        /// </summary>
        public string PasswordHash { get; set; }

        public override string ToString()
        {
            return Name;
        }

        private static readonly HashSet<string> SuperUserSignalTypes = new HashSet<string>(new[]{"0x0002", "0x0003", "D", "DD"}, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Доступ к типу канала
        /// </summary>
        /// <param name="signalType"></param>
        /// <returns></returns>
        public bool CanAccessSignalType(string signalType)
        {
            // Service and higher levels may use every signal type. Lower levels are refused only
            // the listed types, matched ignoring case, so "dd" is refused for any level below
            // Service.
            return Level >= UserAccessLevelType.Service || !SuperUserSignalTypes.Contains(signalType);
        }
    }
}
