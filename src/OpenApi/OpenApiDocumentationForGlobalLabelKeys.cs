/*
 * Holds constant title and summary texts for global label key endpoints; unlike most sibling
 * classes, its summaries are phrased in third person, such as Returns and Adds.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForGlobalLabelKeys
    {
        public const string GlobalLabelKeysControllerTitle = "Manage Global Label Keys";
        public const string GetGlobalLabelKeysSummary = "Returns all global label keys";
        public const string AddGlobalLabelKeySummary = "Adds a new global label key";
        public const string UpdateGlobalLabelKeySummary = "Updates an global label key";
        public const string DeleteGlobalLabelKeySummary = "Deletes an global label key";
    }
}
