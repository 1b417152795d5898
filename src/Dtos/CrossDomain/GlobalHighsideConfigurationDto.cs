/*
 * Global highside settings: the push behaviour and whether the highside is enabled, both required
 * at creation.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Dtos.CrossDomain
{
    public class GlobalHighsideConfigurationDto
    {
        public required PushBehaviour PushBehaviour { get; init; }

        public required bool Enabled { get; init; }
    }
}
