namespace Jalridex.Mddso.Api.Models
{
    /// <summary>
    /// Gets the Direct File additional properties.
    /// </summary>
    public class DirectFileAdditionalProperties
    {
        /// <summary>
        /// Init-only, so the name, path and size are fixed once the object is built.
        /// </summary>
        public required string FileName { get; init; }
        public required string FilePath { get; init; }
        public required long FileSize { get; init; }
    }
}
