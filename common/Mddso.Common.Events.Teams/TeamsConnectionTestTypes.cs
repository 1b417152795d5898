namespace Mddso.Common.Events.Teams;

/// <summary>
/// Why a Teams connection is tested (a new connection or an update of one).
/// </summary>
public enum TeamsConnectionTestTypes
{
    TeamsConnectionTestSingle = 0,
    Update = 1
}
