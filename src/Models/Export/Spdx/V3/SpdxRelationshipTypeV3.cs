namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3
{
    /// <summary>
    /// Represents the types of relationships in SPDX version 3.
    /// </summary>
    public enum SpdxRelationshipTypeV3
    {
        /// <summary>
        /// Indicates that an element describes another element.
        /// </summary>
        describes,

        /// <summary>
        /// Indicates that an element contains another element.
        /// </summary>
        contains,

        /// <summary>
        /// Indicates that an element depends on another element.
        /// </summary>
        dependsOn,

        /// <summary>
        /// Indicates that an element is a development dependency of another element.
        /// </summary>
        devDependencyOf,

        /// <summary>
        /// Indicates that an element is an optional dependency of another element.
        /// </summary>
        optionalDependencyOf,

        /// <summary>
        /// Indicates that an element has declared license information.
        /// </summary>
        hasDeclaredLicense,

        /// <summary>
        /// Indicates that an element has concluded license information.
        /// </summary>
        hasConcludedLicense,

        /// <summary>
        /// Indicates that an element has an associated vulnerability.
        /// </summary>
        hasAssociatedVulnerability,

        /// <summary>
        /// Indicates that an element is a dependency of another element.
        /// </summary>
        dependencyOf,

        /// <summary>
        /// Indicates that an element is a package of another element.
        /// </summary>
        packageOf,

        /// <summary>
        /// Indicates that an element has a test.
        /// </summary>
        hasTest,

        /// <summary>
        /// Indicates that an element has a test case.
        /// </summary>
        hasTestCase,

        /// <summary>
        /// Indicates that an element has a variant.
        /// </summary>
        hasVariant,

        /// <summary>
        /// Indicates that an element is invoked by another element.
        /// </summary>
        invokedBy,
    }
}
