/*
 * Stores minimum access levels per group and parameter pair, loaded from settings, and checks a
 * user's level against them; pairs with no setting require only Default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace InstrumentManager.Core.Auth
{
    public class ParameterAccessManager
    {
        /// <summary>
        /// Stands in for a null group or parameter name, so a null part only matches a setting that
        /// also left it null; it does not act as a wildcard.
        /// </summary>
        private const string AnyKey = "[ANY]";

        private readonly Dictionary<string, UserAccessLevelType> _parameterLevels =
            new Dictionary<string, UserAccessLevelType>(StringComparer.OrdinalIgnoreCase);

        public ParameterAccessManager() { }
        public ParameterAccessManager(IEnumerable<AccessParameterSettings> settings)
        {
            SetAccessLevels(settings);
        }
        /// <summary>
        /// A null sequence keeps the current table; otherwise the table is replaced, and when a
        /// pair repeats, the last setting wins.
        /// </summary>
        public void SetAccessLevels(IEnumerable<AccessParameterSettings> settings)
        {
            if (settings == null) return;
            
            _parameterLevels.Clear();

            foreach (var p in settings)
            {
                var key = BuildKey(p.GroupName, p.Name);
                _parameterLevels[key] = p.Level;
            }
        }

        /// <summary>
        /// Возвращает минимальный уровень доступа для канала по точному совпадению group + parameter;
        /// если настройки нет — Default
        /// </summary>
        public UserAccessLevelType GetMinimumAccessLevel(string groupName, string parameterName)
        {
            var key = BuildKey(groupName, parameterName);

            if (_parameterLevels.TryGetValue(key, out var level))
                return level;

            return UserAccessLevelType.Default;
        }

        public bool CanAccess(string groupName, string parameterName, UserAccessLevelType userLevel)
        {
            var required = GetMinimumAccessLevel(groupName, parameterName);
            // Relies on the enum's numeric order, where higher values grant more access.
            return userLevel >= required;
        }

        private string BuildKey(string groupName, string parameterName)
        {
            return $"{groupName ?? AnyKey}__{parameterName ?? AnyKey}";
        }
    }
}
