/*
 * Answers a user listing request by sending an RPC over the event bus with the current tenant and
 * the request's type, paging and search values. Each returned entry is then rebuilt as a UserDto,
 * with a tutorial flag read from the local user repository. The RPC's result, key, message and
 * total count pass straight into the handler response.
 */
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Users;
using MediatR;
using Jalridex.Mddso.Api.Dtos.Users;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Users.GetUsers
{
    public class GetUsersQueryHandler : IRequestHandler<GetUsersQueryRequest, GetUsersQueryResponse>
    {
        private readonly IUserRepository userRepository;
        private readonly IEventBusService eventBusService;
        private readonly IEventBusTenantProvider tenantProvider;

        public GetUsersQueryHandler(
            IUserRepository userRepository,
            IEventBusService eventBusService,
            IEventBusTenantProvider tenantProvider
        )
        {
            this.userRepository = userRepository;
            this.eventBusService = eventBusService;
            this.tenantProvider = tenantProvider;
        }

        public async Task<GetUsersQueryResponse> Handle(GetUsersQueryRequest request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The tenant comes from the injected provider rather than the request, so the listing
            // is scoped to whatever tenant that provider holds for this call.
            var usersList = await eventBusService.PublishRpc<GetUsersEvent, GetUsersRpcResponse>(
                new GetUsersEvent
                {
                    TenantId = tenantProvider.TenantId,
                    Type = request.Type,
                    StartIndex = request.StartIndex,
                    Count = request.Count,
                    SearchTerm = request.SearchTerm,
                }, cancellationToken)
                .ConfigureAwait(false);

            var userEntries = new List<UserDto>();

            // A null entry list still produces a response, with an empty Entries collection and
            // the RPC's TotalCount.
            if (usersList.UserEntries is not null)
            {
                foreach (var user in usersList.UserEntries)
                {
                    // One repository lookup per returned entry, awaited in sequence. A user
                    // missing from the repository gets ShowTutorial false instead of causing a
                    // failure.
                    var userComposite = await userRepository.GetById(user.Id, cancellationToken);

                    userEntries.Add(new UserDto
                    {
                        UserId = user.Id,
                        Username = user.UserName,
                        FullName = user.FullName,
                        Email = user.Email,
                        Role = user.Role,
                        ShowTutorial = userComposite?.ShowTutorial ?? false
                    });
                }
            }

            var enumerateUsers = new EnumerateUsersDto
            {
                Entries = userEntries,
                TotalCount = usersList.TotalCount
            };

            // Result is converted with ToHandlerResultType, so the RPC outcome decides success or
            // error here.
            var response = new GetUsersQueryResponse
            {
                Result = usersList.Result.ToHandlerResultType(),
                ResponseKey = usersList.ResponseKey,
                ResponseMessage = usersList.ResponseMessage,
                EnumerateUsersDto = enumerateUsers
            };

            return response;
        }
    }
}
