/*
 * Bundles storage, protocol, vendor, repository and credential values into one immutable,
 * value-compared record.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Only StorageId and StorageCredentials are declared nullable; equality compares all five values.
/// </summary>
public sealed record GetReferencesRequest(
    string? StorageId,
    ProtocolType ProtocolType,
    VendorType VendorType,
    string RepositoryId,
    string? StorageCredentials);
