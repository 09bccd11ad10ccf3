/*
 * Supplies a password on request; UserAccessLevelType ranks access as Default 0, Service 1 and
 * SuperUser 2.
 */
namespace InstrumentManager.Core.Auth
{
	public interface IPasswordContainer
	{
		string GetPassword();
	}

	public enum UserAccessLevelType
	{
		Default = 0,
		Service = 1,
		SuperUser = 2
	}
}
