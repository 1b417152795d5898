namespace Jalridex.Mddso.Api.Services.Export.Spdx
{
    using System.Collections.Generic;

    using global::Mddso.Common.Data.Entities;

    using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

    using jalridex.mdss.eventbus.common;

    public interface ISpdxDocumentBuilder
    {
        /// <summary>
        /// Sets the packages to include in the SPDX document.
        /// </summary>
        /// <param name="packages">The list of packages from scan results.</param>
        /// <returns>The builder instance for method chaining.</returns>
        ISpdxDocumentBuilder WithPackages(List<Package> packages);

        /// <summary>
        /// Sets the user information to include in the SPDX document.
        /// </summary>
        /// <param name="userInfo">The user information.</param>
        /// <returns>The builder instance for method chaining.</returns>
        ISpdxDocumentBuilder WithUserInfo(UserInfo userInfo);

        /// <summary>
        /// Builds and returns the SPDX document with all elements and relationships.
        /// </summary>
        /// <returns>The complete SPDX document.</returns>
        SpdxExport Build();
    }
}
