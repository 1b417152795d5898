using Jalridex.Mddso.Api.Helpers.Generation;
using PdfSharp.Fonts;

namespace Jalridex.Mddso.Api.Generation;

/// <summary>
/// Gives PDFsharp the report fonts embedded in the gateway assembly: "Roboto" (regular and bold) and
/// "NotoSansCombined", the face <see cref="PdfBuilder"/> uses for text in other scripts.
/// </summary>
public sealed class EmbeddedFontResolver : IFontResolver
{
    private static readonly Dictionary<string, PdfBuilder.Assets> Faces = new()
    {
        { "Roboto", PdfBuilder.Assets.RobotoFont },
        { "Roboto#b", PdfBuilder.Assets.RobotoBoldFont },
        { "NotoSansCombined", PdfBuilder.Assets.NotoSansChJpHebrewArabicFont }
    };

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (familyName.Equals("Roboto", StringComparison.OrdinalIgnoreCase))
        {
            return new FontResolverInfo(bold ? "Roboto#b" : "Roboto");
        }

        // The combined face has no bold cut: PDFsharp simulates it.
        return familyName.Equals("NotoSansCombined", StringComparison.OrdinalIgnoreCase)
            ? new FontResolverInfo("NotoSansCombined", bold, italic)
            : null;
    }

    public byte[]? GetFont(string faceName)
    {
        if (!Faces.TryGetValue(faceName, out var asset))
        {
            return null;
        }

        using var stream = AssemblyHelper.LoadEmbeddedResourceStream(PdfBuilder.AssetDictionary[asset]);
        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        return bytes.ToArray();
    }
}
