namespace Jalridex.Mddso.Api.Mediator.Export.Spdx;

/// <summary>
/// On failure all three strings are empty, and only Result and ResponseMessage carry meaning.
/// </summary>
public class GenerateSpdxCommandResponse : HandlerResponse
{
    /// <summary>
    /// The content of the SPDX file.
    /// </summary>
    public required string FileContent { get; init; }

    /// <summary>
    /// The file name for the SPDX file.
    /// </summary>
    /// <remarks>The file name must have a proper file ending so that it can be returned with a file ending.</remarks>
    public required string FileName { get; init; }

    /// <summary>
    /// The content type of the results.
    /// </summary>
    public required string ContentType { get; init; }
}
