namespace Mddso.Common.Data.Entities;

/// <summary>
/// Steps of a cross-domain transfer, in the order they happen (the order is used to report earlier
/// steps as completed).
/// </summary>
public enum CrossDomainLogStep
{
    AwaitingUpload = 0,
    ReceivedFile = 1,
    HighsideUpload = 2,
    ReceiveFileStream = 3,
    WaitingForRepositoryCreation = 4,
    WaitingForRepositoryCloneCompletion = 5
}
