using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Text.Json.Serialization;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.Dashboard;

/// <summary>
/// Inbound contract for <c>GetDashboardQuery.TimeZoneId</c>: a time zone
/// identifier (e.g. <c>America/Los_Angeles</c>). Absent / null / empty defaults to UTC.
/// </summary>
public static class DashboardTimeZoneParser
{
	/// <summary>
	/// Attempts to resolve <paramref name="raw"/> to a <see cref="TimeZoneInfo"/>. Returns
	/// <c>true</c> with <see cref="TimeZoneInfo.Utc"/> when <paramref name="raw"/> is absent
	/// (default), <c>true</c> with the resolved system entry on a known id, and
	/// <c>false</c> with <see cref="TimeZoneInfo.Utc"/> on an unknown or invalid value (caller
	/// should surface an error built from <see cref="BuildInvalidTimeZoneMessage"/>).
	/// </summary>
	public static bool TryParse(string? raw, out TimeZoneInfo timeZone)
	{
		// Whitespace counts as absent, so "  " yields UTC and success rather than an error.
		if (string.IsNullOrWhiteSpace(raw))
		{
			timeZone = TimeZoneInfo.Utc;
			return true;
		}

		try
		{
			// Trimming lets " America/Los_Angeles " resolve; the untrimmed value is still what the
			// error message echoes.
			timeZone = TimeZoneInfo.FindSystemTimeZoneById(raw.Trim());
			return true;
		}
		catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
		{
			// Utc is assigned on failure only to satisfy the out parameter; callers must check the
			// return value.
			timeZone = TimeZoneInfo.Utc;
			return false;
		}
	}

	public static string BuildInvalidTimeZoneMessage(string? raw)
		=> $"Invalid timezone '{raw}'. Expected an IANA time zone id (e.g. 'America/Los_Angeles').";
}
