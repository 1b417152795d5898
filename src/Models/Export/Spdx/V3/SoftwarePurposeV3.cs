namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3
{
    /// <summary>
    /// Represents the software purposes in SPDX version 3.
    /// </summary>
    public enum SoftwarePurposeV3
    {
        /// <summary>
        /// Application software purpose.
        /// </summary>
        application,

        /// <summary>
        /// Archive software purpose.
        /// </summary>
        archive,

        /// <summary>
        /// Bill of Materials software purpose.
        /// </summary>
        bom,

        /// <summary>
        /// Configuration software purpose.
        /// </summary>
        configuration,

        /// <summary>
        /// Container software purpose.
        /// </summary>
        container,

        /// <summary>
        /// Data software purpose.
        /// </summary>
        data,

        /// <summary>
        /// Device software purpose.
        /// </summary>
        device,

        /// <summary>
        /// Device Driver software purpose.
        /// </summary>
        deviceDriver,

        /// <summary>
        /// Disk Image software purpose.
        /// </summary>
        diskImage,

        /// <summary>
        /// Documentation software purpose.
        /// </summary>
        documentation,

        /// <summary>
        /// Evidence software purpose.
        /// </summary>
        evidence,

        /// <summary>
        /// Executable software purpose.
        /// </summary>
        executable,

        /// <summary>
        /// File software purpose.
        /// </summary>
        file,

        /// <summary>
        /// Filesystem Image software purpose.
        /// </summary>
        filesystemImage,

        /// <summary>
        /// Firmware software purpose.
        /// </summary>
        firmware,

        /// <summary>
        /// Framework software purpose.
        /// </summary>
        framework,

        /// <summary>
        /// Install software purpose.
        /// </summary>
        install,

        /// <summary>
        /// Library software purpose.
        /// </summary>
        library,

        /// <summary>
        /// Manifest software purpose.
        /// </summary>
        manifest,

        /// <summary>
        /// Model software purpose.
        /// </summary>
        model,

        /// <summary>
        /// Module software purpose.
        /// </summary>
        module,

        /// <summary>
        /// Operating System software purpose.
        /// </summary>
        operatingSystem,

        /// <summary>
        /// Other software purpose.
        /// </summary>
        other,

        /// <summary>
        /// Patch software purpose.
        /// </summary>
        patch,

        /// <summary>
        /// Platform software purpose.
        /// </summary>
        platform,

        /// <summary>
        /// Requirement software purpose.
        /// </summary>
        requirement,

        /// <summary>
        /// Source software purpose.
        /// </summary>
        source,

        /// <summary>
        /// Specification software purpose.
        /// </summary>
        specification,

        /// <summary>
        /// Test software purpose.
        /// </summary>
        test
    }
}
