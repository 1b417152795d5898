using System.Text;

namespace Mddso.Common.Extensions;

/// <summary>Base64 helpers on strings.</summary>
public static class Base64StringExtensions
{
    /// <summary>Decodes Base64 text into the UTF-8 string it encodes.</summary>
    public static string DecodeFromBase64(this string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));
}
