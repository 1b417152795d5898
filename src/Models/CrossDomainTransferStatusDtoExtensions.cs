/*
 * Turns a stored cross-domain transfer status into a DTO. The DTO has one entry per step, in enum
 * value order, and each entry's status depends on where that step sits relative to the current
 * step. It also carries byte counters that add the clone bytes to the chunk-based transfer bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Models;

public static class CrossDomainTransferStatusDtoExtensions
{
    private static readonly CrossDomainLogStep[] AllSteps = Enum.GetValues<CrossDomainLogStep>();

    public static CrossDomainTransferStatusDto ToDto(this CrossDomainTransferStatus status)
    {
        return new CrossDomainTransferStatusDto
        {
            Steps = BuildSteps(status.Step, status.StepStatus),
            BytesDone = status.CloneBytesDone + Math.Min(status.ChunksDone * status.ChunkSize, status.Size),
            BytesTotal = status.CloneBytesTotal + status.Size,
            Error = status.Error,
        };
    }

    internal static List<CrossDomainStepStatusDto> BuildSteps(this CrossDomainLogStep currentStep, CrossDomainLogStatus currentStepStatus)
    {
        // A step that is not among the enum values gives -1, and then every step is reported
        // NotStarted.
        var currentIndex = Array.IndexOf(AllSteps, currentStep);

        return AllSteps.Select((step, i) => new CrossDomainStepStatusDto
        {
            Step = step,
            Status = GetStatus(i, currentIndex, currentStepStatus),
        }).ToList();
    }

    private static CrossDomainLogStatus GetStatus(int stepIndex, int currentIndex, CrossDomainLogStatus currentStepStatus)
    {
        if (stepIndex < currentIndex)
            return CrossDomainLogStatus.Completed;
        if (stepIndex == currentIndex)
            return currentStepStatus;
        return CrossDomainLogStatus.NotStarted;
    }
}
