namespace Mddso.Common.Events;

/// <summary>
/// What a database query message asks the owning service for.
/// </summary>
public enum DbQueryType
{
    GetAll = 0,
    GetStorageById = 1,
    GetStorageByName = 2,
    GetServiceList = 3,
    GetById = 4
}
