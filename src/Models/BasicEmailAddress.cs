using System.Net.Mail;

namespace Jalridex.Mddso.Api.Models;

/// <summary>
/// An e-mail address with an optional display name, e.g. "Ops &lt;ops@example.com&gt;".
/// </summary>
public sealed record BasicEmailAddress(string Address, string? DisplayName = null)
{
    /// <summary>
    /// Whether <see cref="Address"/> is a well-formed e-mail address.
    /// </summary>
    public bool IsValid => MailAddress.TryCreate(Address, out _);

    public override string ToString() =>
        string.IsNullOrWhiteSpace(DisplayName) ? Address : $"{DisplayName} <{Address}>";
}
