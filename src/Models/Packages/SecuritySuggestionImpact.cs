namespace Jalridex.Mddso.Api.Models.Packages
{
    /// <summary>
    /// Represents the impact level of a security suggestion.
    /// </summary>
    public enum SecuritySuggestionImpact
    {
        /// <summary>
        /// No impact or unknown impact level.
        /// </summary>
        None = 0,

        /// <summary>
        /// Low impact security suggestion.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium impact security suggestion.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High impact security suggestion.
        /// </summary>
        High = 3
    }
}
