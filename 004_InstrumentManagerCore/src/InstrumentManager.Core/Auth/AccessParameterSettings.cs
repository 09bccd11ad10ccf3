/*
 * One configured rule giving the minimum access level for a group and parameter name.
 */
namespace InstrumentManager.Core.Auth
{
    public class AccessParameterSettings
    {
        public UserAccessLevelType Level { get; set; }
        public string GroupName { get; set; }
        public string Name { get; set; }
    }
}
