/*
 * Holds the cross-domain text in three groups. Templates builds messages about one entity by
 * string interpolation at call time. Log keeps constant structured-logging templates whose brace
 * placeholders stay literal until a logger fills them. Messages keeps fixed sentences that name no
 * identifiers. Several situations, such as a missing lowside configuration, a configuration that
 * already exists, or an unreachable highside, show up in more than one group with matching
 * wording, so changing one wording means checking its counterparts.
 */
namespace Jalridex.Mddso.Api.Constants;

internal static class CrossDomainMessages
{
    /// <summary>
    /// These are methods rather than constants because a string interpolated from runtime arguments
    /// cannot be const. Each one puts its argument in single quotes: for example,
    /// LowsideConfigWithIdNotFound("42") gives "Lowside configuration with ID '42' was not found."
    /// </summary>
    internal static class Templates
    {
        public static string LowsideConfigWithIdNotFound(string id) =>
            $"Lowside configuration with ID '{id}' was not found.";

        public static string HighsideConfigWithIdNotFound(string id) =>
            $"Highside configuration with ID '{id}' was not found.";

        public static string StorageWithIdNotFound(string id) =>
            $"Storage with ID '{id}' was not found.";

        /// <summary>
        /// This one and the next two are keyed by storage name rather than by ID, unlike the three
        /// not-found templates above.
        /// </summary>
        public static string LowsideConfigAlreadyExists(string storageName) =>
            $"A lowside configuration for storage '{storageName}' already exists.";

        public static string HighsideConfigAlreadyExists(string storageName) =>
            $"A highside configuration for storage '{storageName}' already exists.";

        public static string NoLowsideConfigForStorage(string storageName) =>
            $"No lowside configuration was found for storage '{storageName}'.";

        /// <summary>
        /// Takes the highside address itself, not an ID, and embeds it verbatim.
        /// </summary>
        public static string HighsideAddressNotReachable(string address) =>
            $"The highside address '{address}' could not be reached.";

        /// <summary>
        /// The notification counterpart of the ID-based not-found templates;
        /// Log.NotificationNotFound states the same thing with a placeholder.
        /// </summary>
        public static string NotificationNotFound(string id) =>
            $"Notification with ID '{id}' was not found.";

    }

    /// <summary>
    /// Compile-time constants for structured log message templates.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// These two have no placeholders and treat a missing global configuration as nothing to do
        /// during a disable, unlike the plain not-found sentences in Messages.
        /// </summary>
        public const string GlobalLowsideConfigNotFoundNothingToDisable =
            "Global lowside configuration was not found, nothing to disable.";
        public const string GlobalHighsideConfigNotFoundNothingToDisable =
            "Global highside configuration was not found, nothing to disable.";

        /// <summary>
        /// Here {StorageName} is a structured-log placeholder, not C# interpolation: the constant
        /// keeps the braces literally, and the value comes from an argument passed with the log
        /// call.
        /// </summary>
        public const string NoLowsideConfigForStorage =
            "No lowside configuration found for Storage {StorageName}.";
        /// <summary>
        /// Adds the storage name to the not-enabled state, which Messages.LowsideConfigNotEnabled
        /// leaves out.
        /// </summary>
        public const string GlobalLowsideConfigNotEnabled =
            "Global lowside configuration is not enabled. Cannot transfer file for Storage {StorageName}.";
        public const string HighsideNotReachable =
            "Highside address {Address} is not reachable.";

        /// <summary>
        /// Same sentence as Templates.LowsideConfigAlreadyExists, but kept as a fixed template so
        /// StorageName can be recorded as a separate log field.
        /// </summary>
        public const string LowsideConfigAlreadyExists =
            "A lowside configuration for storage '{StorageName}' already exists.";
        public const string HighsideConfigAlreadyExists =
            "A highside configuration for storage '{StorageName}' already exists.";

        /// <summary>
        /// The two notify entries differ only in deletion versus update, and both identify the
        /// highside by address.
        /// </summary>
        public const string CouldNotNotifyHighsideDeletion =
            "Could not notify highside of lowside configuration deletion: {HighsideAddress}.";
        public const string CouldNotNotifyHighside =
            "Could not notify highside of lowside configuration update: {HighsideAddress}.";
        public const string FailedToConnectToHighside =
            "Failed to connect to highside at {HighsideAddress}.";
        /// <summary>
        /// Has three placeholders, and arguments bind to them in order of appearance: StorageId,
        /// then RepositoryId, then Reference.
        /// </summary>
        public const string FailedStreamingToHighside =
            "Failed while streaming file transfer to highside. StorageId: {StorageId}, RepositoryId: {RepositoryId}, Reference: {Reference}.";
        /// <summary>
        /// This entry and the next two share TransmissionId as their only placeholder, so entries
        /// about one transmission can be grouped by that value.
        /// </summary>
        public const string FailedToPublishBundleEvent =
            "Failed to publish CrossDomainBundleReceivedEvent for transmission '{TransmissionId}'.";
        public const string PipeReaderCompleted =
            "Pipe reader completed before body was fully consumed for transmission '{TransmissionId}'.";
        public const string ErrorDrainingStream =
            "Error draining file stream body for transmission '{TransmissionId}'.";
        /// <summary>
        /// Identical text to Messages.HighsideConfigNotSet, with no placeholder either.
        /// </summary>
        public const string HighsideConfigNotSet =
            "Highside is not configured. The file stream cannot be received.";
        /// <summary>
        /// This receive-side entry and the two after it name the lowside storage as StorageName;
        /// the middle one also carries StorageId.
        /// </summary>
        public const string NoHighsideConfigForStorage =
            "No highside configuration found for lowside storage '{StorageName}'. File stream cannot be received.";
        public const string StorageNotFoundForReceive =
            "Storage '{StorageId}' was not found for lowside storage name '{StorageName}'. File stream cannot be received.";
        public const string NoCredentialsForStorage =
            "No credentials found for storage '{StorageName}'. File stream cannot be received.";

        public const string NotificationNotFound =
            "Cross-domain notification '{NotificationId}' was not found.";
        public const string FailedToDeleteNotification =
            "Cross-domain notification '{NotificationId}' could not be deleted.";
        /// <summary>
        /// The two Retrieved entries each take a single Count placeholder for the number of items
        /// returned.
        /// </summary>
        public const string RetrievedNotifications =
            "Retrieved {Count} cross-domain notifications.";
        public const string RetrievedLogEntries =
            "Retrieved {Count} cross-domain log entries.";

        public const string RetrievedLowsideConfigs =
            "Retrieved {Count} lowside storage configurations.";
        public const string RetrievedHighsideConfigs =
            "Retrieved {Count} highside storage configurations.";

        /// <summary>
        /// Has three placeholders, bound in order: StorageName, ProtocolType, ChangeType.
        /// </summary>
        public const string ReceivedLowsideConfigNotification =
            "Received lowside configuration notification: StorageName='{StorageName}', ProtocolType='{ProtocolType}', ChangeType='{ChangeType}'.";
        /// <summary>
        /// This and the next two record what became of a received notification: skipped because a
        /// highside configuration exists, upserted as pending, or invalidated with its
        /// notifications cleared.
        /// </summary>
        public const string HighsideConfigExistsForStorage =
            "Highside configuration already exists for lowside storage '{StorageName}'. Skipping pending notification.";
        public const string UpsertedPendingNotification =
            "Upserted pending notification for new lowside storage '{StorageName}'.";
        public const string InvalidatedHighsideConfig =
            "Invalidated highside configuration and cleared notifications for lowside storage '{StorageName}'.";
    }

    /// <summary>
    /// Fixed sentences with no placeholders or identifiers; the storage, address or ID detail
    /// exists only in the Templates and Log variants.
    /// </summary>
    internal static class Messages
    {
        public const string GlobalLowsideConfigNotFound =
            "Global lowside configuration was not found.";
        public const string GlobalHighsideConfigNotFound =
            "Global highside configuration was not found.";
        /// <summary>
        /// These two mirror each other: each says that one global configuration cannot be enabled
        /// while the other is active.
        /// </summary>
        public const string CannotEnableLowsideWhileHighsideEnabled =
            "Global lowside configuration cannot be enabled while the global highside configuration is active.";
        public const string CannotEnableHighsideWhileLowsideEnabled =
            "Global highside configuration cannot be enabled while the global lowside configuration is active.";
        public const string FailedToSetGlobalLowsideConfig =
            "Global lowside configuration could not be updated.";
        public const string FailedToSetGlobalHighsideConfig =
            "Global highside configuration could not be updated.";

        public const string FailedToCreateLowsideConfig =
            "Lowside configuration could not be created.";
        public const string FailedToUpdateLowsideConfig =
            "Lowside configuration could not be updated.";
        public const string FailedToDeleteLowsideConfig =
            "Lowside configuration could not be deleted.";

        public const string FailedToCreateHighsideConfig =
            "Highside configuration could not be created.";
        public const string FailedToUpdateHighsideConfig =
            "Highside configuration could not be updated.";
        public const string FailedToDeleteHighsideConfig =
            "Highside configuration could not be deleted.";

        public const string CouldNotConnectToHighside =
            "The highside service could not be reached.";

        public const string FailedToDeleteNotification =
            "The notification could not be deleted.";

        /// <summary>
        /// LowsideConfigNotEnabled through FailedToTransferFile concern starting and sending a
        /// transfer; from FailedToNotifyInternalServices on, the text concerns an incoming stream.
        /// </summary>
        public const string LowsideConfigNotEnabled =
            "The global lowside configuration is not enabled.";
        public const string FailedToStartFileDownload =
            "The file download could not be initiated.";
        public const string FileTransferInitiated =
            "File transfer has been initiated successfully.";
        public const string FailedToTransferFile =
            "The file transfer could not be completed.";
        public const string FailedToNotifyInternalServices =
            "Internal services could not be notified of the incoming file transfer.";
        public const string FileStreamInterrupted =
            "The file stream was interrupted before completion.";
        public const string ErrorReceivingFileStream =
            "An error occurred while receiving the file stream.";
        /// <summary>
        /// Same wording as Log.HighsideConfigNotSet; the three entries after it parallel the Log
        /// receive entries but name no storage.
        /// </summary>
        public const string HighsideConfigNotSet =
            "Highside is not configured. The file stream cannot be received.";
        public const string NoHighsideConfigFoundCannotReceive =
            "No highside configuration was found. The file stream cannot be received.";
        public const string StorageNotFoundCannotReceive =
            "The target storage was not found. The file stream cannot be received.";
        public const string NoCredentialsFoundCannotReceive =
            "No credentials were found for the target storage. The file stream cannot be received.";
    }
}
