/*
 * Serializable record naming one scan pool by required id, optionally with its type.
 */
using System;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanPool.Filters;

[Serializable]
public sealed record SingleScanPoolFilter
{
    public required string ScanPoolId { get; init; }
    /// <summary>
    /// Stays null unless set at creation.
    /// </summary>
    public ScanPoolTypeDto? ScanPoolType { get; init; }
}
