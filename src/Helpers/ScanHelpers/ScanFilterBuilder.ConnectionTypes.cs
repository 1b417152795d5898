using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Connection-type filtering: which stored protocol names belong to a connection type.
/// </summary>
internal static partial class ScanFilterBuilder
{
    /// <summary>
    /// The protocol names (as stored in a scan's AdditionalProperties.ProtocolType) of every
    /// protocol whose category is the given connection type; empty for None.
    /// </summary>
    private static IEnumerable<string> GetProtocolsForConnectionType(StorageContentType connectionType)
    {
        CategoryType? category = connectionType switch
        {
            StorageContentType.File => CategoryType.File,
            StorageContentType.Registry => CategoryType.Registry,
            StorageContentType.Host => CategoryType.Host,
            _ => null
        };

        return category is null
            ? []
            : Enum.GetValues<ProtocolType>()
                .Where(p => p.GetCategory() == category)
                .Select(p => p.ToString())
                .Distinct();
    }
}
