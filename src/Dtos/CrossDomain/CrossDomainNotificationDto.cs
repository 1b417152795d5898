/*
 * Describes one received cross-domain notification for a named storage: its protocol, the kind of
 * change, when it arrived and whether it has been acknowledged. All of these are required and
 * init-only.
 */
using System;
using Mddso.Common.Data;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Service;

namespace Jalridex.Mddso.Api.Dtos.CrossDomain
{
    public class CrossDomainNotificationDto
    {
        public required string Id { get; init; }

        public required string StorageName { get; init; }

        public required ProtocolType ProtocolType { get; init; }

        public required NotificationChangeType ChangeType { get; init; }

        public required DateTime ReceivedAt { get; init; }

        public required bool Acknowledged { get; init; }
    }
}
