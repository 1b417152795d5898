/*
 * Binds an uploaded licence file for offline activation, with validation attributes requiring a
 * yml form file of bounded size.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Jalridex.Mddso.Api.ValidationAttributes;

namespace Jalridex.Mddso.Api.Models.Licensing;

[Serializable]
public sealed record OfflineActivationDto
{
    /// <summary>
    /// The size and extension checks run in the custom attributes, not in this record.
    /// </summary>
    [FormFileMaxSize(7014L)]
    [FormFileExtension("yml")]
    [Required(ErrorMessage = $"{nameof(LicenseContent)} cannot be null")]
    public required IFormFile LicenseContent { get; init; }
}
