/*
 * Holds constant title and summary texts for package endpoints: paginated sortable listing,
 * lookups, CVEs, ecosystem upgrade commands, label management and search, and version listing by
 * name and ecosystem.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForPackages
    {
        public const string PackagesControllerTitle = "Manage Packages";

        public const string GetPackagesSummary = "Retrieves a paginated, sortable list of packages";

        /// <summary>
        /// Two lookups exist, this one by internal database ID and the next by universal UID, and
        /// their summaries keep the two kinds of id apart.
        /// </summary>
        public const string GetPackageByIdSummary = "Retrieves a package by its internal database ID";

        public const string GetPackageByUidSummary = "Retrieves a package by its universal package UID";

        public const string GetPackageCvesSummary = "Retrieves CVEs associated with a specific package";

        public const string GetPackageUpdateInstructionsSummary =
            "Retrieves the ecosystem-specific upgrade command for a package";

        public const string GetPackageLabelsSummary = "Retrieves all labels for a specific package";

        public const string AddPackageLabelSummary = "Adds a label to a package";

        public const string UpdatePackageLabelSummary = "Updates a label in a package";

        public const string DeletePackageLabelSummary = "Deletes a label from a package";

        /// <summary>
        /// The text makes the label key required and the value optional in the search.
        /// </summary>
        public const string SearchPackagesByLabelSummary = "Searches for packages by label key and optionally value";

        public const string GetPackageVersionsSummary =
            "Retrieves all versions of a specific package by its name and ecosystem";
    }
}
