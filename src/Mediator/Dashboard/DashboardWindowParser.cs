using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.Dashboard;

/// <summary>
/// Inbound wire parser for the public <c>?window=</c> query parameter. Only the
/// <see cref="DashboardWindow"/> values that declare a <see cref="JsonStringEnumMemberNameAttribute"/>
/// are accepted, matched case-insensitively against that name.
/// </summary>
public static class DashboardWindowParser
{
	/// <summary>
	/// Built once per process by reflection; enum values without a JsonStringEnumMemberName are
	/// never accepted on the wire.
	/// </summary>
	private static readonly (string? WireToken, DashboardWindow Window)[] WireEntries = Enum
		.GetValues<DashboardWindow>()
		.Select(v => (
			WireToken: typeof(DashboardWindow).GetField(v.ToString())!.GetCustomAttribute<JsonStringEnumMemberNameAttribute>()?.Name,
			Window: v))
		.Where(x => x.WireToken is not null)
		.Select(x => (x.WireToken!, x.Window))
		.ToArray();

	/// <summary>
	/// ToDictionary throws at type initialisation if two members declare wire names differing only
	/// in case.
	/// </summary>
	private static readonly Dictionary<string, DashboardWindow> WireValues = WireEntries
		.ToDictionary(x => x.WireToken!, x => x.Window, StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Listed in enum declaration order and reused in the invalid-window message.
	/// </summary>
	public static readonly string AcceptedValues = string.Join(", ", WireEntries.Select(x => x.WireToken));

	/// <summary>
	/// Attempts to parse <paramref name="raw"/> to a <see cref="DashboardWindow"/>.
	/// Returns <c>true</c> with <c>DashboardWindow.Month</c> when <paramref name="raw"/> is
	/// absent (default), <c>true</c> with the resolved window on a valid token, and <c>false</c>
	/// when the supplied token is not in the accepted set
	/// (caller should surface an error built from <see cref="BuildInvalidWindowMessage"/>).
	/// </summary>
	public static bool TryParse(string? raw, out DashboardWindow window)
	{
		// Month is set first so the out value is defined on the absent path; a failed lookup
		// overwrites it with default.
		window = DashboardWindow.Month;
		if (string.IsNullOrWhiteSpace(raw))
		{
			return true;
		}

		// Trimmed and case-insensitive, so " MONTH " matches a token named "month".
		if (WireValues.TryGetValue(raw.Trim(), out window))
		{
			return true;
		}

		// On false, window holds the enum default, not Month; callers must not use it.
		return false;
	}

	public static string BuildInvalidWindowMessage(string? raw)
		=> $"Invalid window '{raw}'. Accepted values: {AcceptedValues}.";
}
