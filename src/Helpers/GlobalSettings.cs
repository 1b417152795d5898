using System;

namespace Jalridex.Mddso.Api.Helpers
{
    /// <summary>
    /// Compared as a Version, component by component. 2.0.1 would already be above this bound.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// The maximum version number that defines which schema version we can import to instance
        /// </summary>
        public static readonly Version LatestSupportedImportConfigVersion = new (2, 0, 0);
    }
}
