namespace Mddso.Common.Models.PDF;

/// <summary>
/// Query of the PDF report endpoints: the product's address, used for the links printed in the report.
/// </summary>
public sealed class GetPdfQueryParam
{
    public string? ProductAddress { get; init; }
}
