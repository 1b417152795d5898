namespace Mddso.Common.Data.Entities;

/// <summary>
/// State of one cross-domain transfer step.
/// </summary>
public enum CrossDomainLogStatus
{
    NotStarted = 0,
    Ongoing = 1,
    Success = 2,
    Failed = 3,
    Completed = 4
}
