/*
 * Serializable file model that adds the file's licenses to FileBase.
 */
using System;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
public sealed class FileWithLicensing : FileBase
{
    public required Licenses Licenses { get; init; }
}
