/*
 * Exposes user management over HTTP: account creation and self-registration, listing, reading,
 * updating and deleting users, login, logout, token refresh and the password-reset flow. Each
 * action builds a request object and sends it through the mediator, then turns the response into
 * an action result with ObjectResultHelper.GetObjectResult. Actions that act for the caller first
 * resolve the caller from the bearer token with a GetCurrentUserQueryRequest and pass the resolved
 * UserId on as CurrentUserId. Write operations, login and logout then record the outcome with the
 * audit logger, at Information on success and Error otherwise. The class-level policy applies to
 * every action except those marked AllowAnonymous: CreateUser, LoginUser, Refresh and the three
 * password-reset actions.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Logging;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Users;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator.Users.CreateUser;
using Jalridex.Mddso.Api.Mediator.Users.DeleteUser;
using Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser;
using Jalridex.Mddso.Api.Mediator.Users.GetUsers;
using Jalridex.Mddso.Api.Mediator.Users.LoginUser;
using Jalridex.Mddso.Api.Mediator.Users.LogoutUser;
using Jalridex.Mddso.Api.Mediator.Users.RefreshToken;
using Jalridex.Mddso.Api.Mediator.Users.RegisterUser;
using Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset;
using Jalridex.Mddso.Api.Mediator.Users.ResetPassword.UpdatePasswordReset;
using Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset;
using Jalridex.Mddso.Api.Mediator.Users.UpdateUser;
using Jalridex.Mddso.Api.Models.Users;
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Users Controller
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Users")]
public class UsersController : Controller
{
    /// <summary>
    /// Audit sink for create, update, delete, login and logout outcomes. GetUsers, GetUser, Refresh
    /// and the password-reset actions send nothing here.
    /// </summary>
    private IAuditLogger _logger;
    /// <summary>
    /// Every action does its work by sending a request object through this mediator, so the
    /// controller itself holds no user logic.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Users Controller Constructor
    /// </summary>
    public UsersController(IAuditLogger auditLogger, IMediator mediator)
    {
        _logger = auditLogger;
        _mediator = mediator;
    }

    /// <summary>
    /// Create a new user 
    /// </summary>
    /// <param name="createUserParameters">Create User parameters, for details <see cref="Jalridex.Mddso.Api.Dtos.Users.CreateUserParameters"/></param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.CreateUser.CreateUserCommandRequest"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.CreateUser.CreateUserCommandRequest"/></response>  
    [HttpPost("users")]
    [ProducesResponseType(typeof(CreateUserCommandRequest), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(CreateUserCommandRequest), StatusCodes.Status400BadRequest)]
    [AllowAnonymous]
    [EndpointSummary("Add a new user")]
    public async Task<ActionResult<CreateUserCommandRequest>> CreateUser([FromBody][Required] CreateUserParameters createUserParameters, CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any work starts if the client has already
        // aborted the request.
        cancellationToken.ThrowIfCancellationRequested();
        // The header's StringValues converts implicitly to string, giving null when the header is
        // absent. This value is checked in IsExistingUserCreatingAnotherUser before any string
        // method is called on it.
        string accessToken = HttpContext.Request.Headers.Authorization;

        // if request contains a valid authorization token that means an existing user wants to create another user
        if (!IsExistingUserCreatingAnotherUser(createUserParameters, accessToken))
        {
            // Registration path: taken when there is no Authorization header or no Role in the
            // body. Any token present is not looked at here, so a caller who omits Role is
            // registered as a new user.
            return await HandleRegisterUser(createUserParameters, cancellationToken);
        }

        // Strips the case-sensitive "Bearer " text wherever it occurs, so "Bearer abc.def" becomes
        // "abc.def". A header written as "bearer abc.def" passes through unchanged.
        accessToken = accessToken.Replace("Bearer ", "");
        var currentUserRequest = new GetCurrentUserQueryRequest
        {
            AccessToken = accessToken
        };

        // Resolves the caller from the token so the create handler can be told who is creating the
        // account.
        var currentUserResponse = await _mediator.Send(currentUserRequest, cancellationToken);
        // All of these must hold: a non-null response, a Success result and a caller UserId. Any
        // other case falls through to the error log and returns the current-user response as the
        // result.
        if (currentUserResponse != null && currentUserResponse.Result == MessageResult.Success && currentUserResponse.UserDto?.UserId != null)
        {
            // Hands the caller's UserId to the create handler as CurrentUserId.
            return await HandleCreateUser(createUserParameters, currentUserResponse.UserDto.UserId, cancellationToken);
        }

        // The failure is logged against the audit user, not the account being created, because the
        // caller could not be resolved.
        await _logger.Log(LogLevel.Error, LogType.Create_User, this.GetAuditUser(), currentUserResponse.ResponseMessage, cancellationToken);
        return ObjectResultHelper.GetObjectResult(currentUserResponse, nameof(GetCurrentUserQueryRequest));
    }

    /// <summary>
    /// Decides between the two creation paths. It is true only when an Authorization header is
    /// present and the body carries a Role. For example, a header with a null Role gives false and
    /// leads to registration, and a Role with no header also gives false.
    /// </summary>
    private static bool IsExistingUserCreatingAnotherUser(CreateUserParameters createUserParameters, string accessToken)
    {
        return !string.IsNullOrEmpty(accessToken) && createUserParameters.Role.HasValue;
    }

    /// <summary>
    /// Handles the creation of a user with a current user currently authenticated
    /// </summary>
    /// <param name="createUserParameters">Create User parameters</param>
    /// <param name="currentUserId">Current User ID</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns><see cref="CreateUserCommandRequest"/></returns>
    private async Task<ActionResult<CreateUserCommandRequest>> HandleCreateUser(CreateUserParameters createUserParameters, string currentUserId, CancellationToken cancellationToken)
    {
        // Unlike registration, this request carries the full CreateUserParameters, Role included,
        // plus the caller's id.
        var response = await _mediator.Send(new CreateUserCommandRequest { CreateUserParameters = createUserParameters, CurrentUserId = currentUserId }, cancellationToken);
        var logLevel = response.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // The audit entry is filed under the new account's UserName rather than the caller's
        // identity.
        await _logger.Log(logLevel, LogType.Create_User, createUserParameters.UserName, response.ResponseMessage, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(CreateUserCommandRequest));
    }

    /// <summary>
    /// Handles the registration of a user when no current user is authenticated
    /// </summary>
    /// <param name="createUserParameters">Create User parameters</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <returns><see cref="CreateUserCommandRequest"/></returns>
    private async Task<ActionResult<CreateUserCommandRequest>> HandleRegisterUser(CreateUserParameters createUserParameters, CancellationToken cancellationToken)
    {
        // Only FullName, UserName, Password and Email are copied, so Role and any other
        // CreateUserParameters fields are dropped on this path.
        var registerUserRequest = new RegisterUserCommandRequest
        {
            RegisterUserParameters = new RegisterUserParameters
            {
                FullName = createUserParameters.FullName,
                UserName = createUserParameters.UserName,
                Password = createUserParameters.Password,
                Email = createUserParameters.Email
            }
        };

        var registerUserResponse = await _mediator.Send(registerUserRequest, cancellationToken);
        var logLevel = registerUserResponse.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // A null ResponseMessage is replaced by an empty string before logging. The other logging
        // calls in this controller pass the message unchanged.
        await _logger.Log(logLevel, LogType.Create_User, createUserParameters.UserName, registerUserResponse.ResponseMessage ?? string.Empty, cancellationToken);

        // Both creation paths label their result with nameof(CreateUserCommandRequest), so clients
        // see the same name whichever handler ran.
        return ObjectResultHelper.GetObjectResult(registerUserResponse, nameof(CreateUserCommandRequest));
    }

    /// <summary>
    /// Get multiple users
    /// </summary>
    /// <param name="options">Users Query Options</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.GetUsers.GetUsersQueryResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.GetUsers.GetUsersQueryResponse"/></response>  
    [HttpGet("users")]
    [ProducesResponseType(typeof(GetUsersQueryResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetUsersQueryResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Get users")]
    public async Task<ActionResult<GetUsersQueryResponse>> GetUsers([FromQuery] UsersQueryOptions options, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A missing Type becomes its type's default value through GetValueOrDefault. StartIndex,
        // Count and SearchTerm pass through unchanged, so paging rules are left to the handler.
        var query = new GetUsersQueryRequest()
        {
            Type = options.Type.GetValueOrDefault(),
            StartIndex = options.StartIndex,
            Count = options.Count,
            SearchTerm = options.SearchTerm,
        };

        // Read-only query with no audit entry, whatever the result.
        GetUsersQueryResponse response = await _mediator.Send(query, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(GetUsersQueryRequest));
    }

    /// <summary>
    /// Get the authenticated user
    /// </summary>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser.GetCurrentUserQueryResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser.GetCurrentUserQueryResponse"/></response>  
    [HttpGet("user")]
    [ProducesResponseType(typeof(GetCurrentUserQueryResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetCurrentUserQueryResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Get current user")]
    public async Task<ActionResult<GetCurrentUserQueryResponse>> GetUser(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Relies on the Authorization header being present, because Replace is called on this
        // value without a null check. Access to this action already goes through the class-level
        // policy.
        string accessToken = HttpContext.Request.Headers.Authorization;
        accessToken = accessToken.Replace("Bearer ", "");

        var query = new GetCurrentUserQueryRequest
        {
            AccessToken = accessToken,
        };

        // The handler resolves the user from the token alone; no user id is taken from the
        // request.
        var response = await _mediator.Send(query, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(GetCurrentUserQueryRequest));
    }

    /// <summary>
    /// Update a user
    /// </summary>
    /// <param name="updateUserParameters">Update User parameters, for details <see cref="Jalridex.Mddso.Api.Dtos.Users.UpdateUserParameters"/></param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.UpdateUser.UpdateUserCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.UpdateUser.UpdateUserCommandResponse"/></response>  
    [HttpPut("users")]
    [ProducesResponseType(typeof(UpdateUserCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(UpdateUserCommandResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Update a user")]
    public async Task<ActionResult<UpdateUserCommandResponse>> UpdateUser([FromBody][Required] UpdateUserParameters updateUserParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Same token extraction as GetUser. The caller's identity comes from the token, while the
        // user to change comes from the body's UserId.
        string accessToken = HttpContext.Request.Headers.Authorization;
        accessToken = accessToken.Replace("Bearer ", "");

        var currentUserRequest = new GetCurrentUserQueryRequest
        {
            AccessToken = accessToken
        };
        
        // Resolves the caller first so the update handler can compare the caller with the target
        // user.
        var currentUserResponse = await _mediator.Send(currentUserRequest, cancellationToken);
        // Stops when the lookup fails or returns no UserDto, returning the lookup response itself.
        // Unlike DeleteUser, a null UserId inside a present UserDto is not rejected here.
        if (currentUserResponse.Result != MessageResult.Success || currentUserResponse.UserDto == null)
        {
            await _logger.Log(LogLevel.Error, LogType.Update_User, this.GetAuditUser(), currentUserResponse.ResponseMessage, cancellationToken);
            return ObjectResultHelper.GetObjectResult(currentUserResponse, nameof(GetCurrentUserQueryRequest));
        }

        // Rebuilds the parameters field by field rather than forwarding the bound object. A
        // property added to UpdateUserParameters must also be copied here, or the handler never
        // sees it.
        var request = new UpdateUserCommandRequest()
        {
            CurrentUserId = currentUserResponse.UserDto.UserId,
            UpdateUserParameters = new UpdateUserParameters()
            {
                UserId = updateUserParameters.UserId,
                UserName = updateUserParameters.UserName,
                FullName = updateUserParameters.FullName,
                Email = updateUserParameters.Email,
                Role = updateUserParameters.Role,
                CurrentPassword = updateUserParameters.CurrentPassword,
                NewPassword = updateUserParameters.NewPassword,
                ShowTutorial = updateUserParameters.ShowTutorial,
            }
        };

        var updateUserResponse = await _mediator.Send(request, cancellationToken);

        var logLevel = updateUserResponse.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // Filed against the audit user from the controller context rather than the edited account.
        await _logger.Log(logLevel, LogType.Update_User, this.GetAuditUser(), updateUserResponse.ResponseMessage, cancellationToken);

        return ObjectResultHelper.GetObjectResult(updateUserResponse, nameof(UpdateUserCommandRequest));
    }

    /// <summary>
    /// Delete a user
    /// </summary>
    /// <param name="userId">The user unique identifier</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.DeleteUser.DeleteUserCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.DeleteUser.DeleteUserCommandResponse"/></response>  
    [HttpDelete("users/{userId}")]
    [ProducesResponseType(typeof(DeleteUserCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(DeleteUserCommandResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Delete a user")]
    public async Task<ActionResult<DeleteUserCommandResponse>> DeleteUser(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Extracts the caller's token the same way as GetUser and UpdateUser.
        string accessToken = HttpContext.Request.Headers.Authorization;
        accessToken = accessToken.Replace("Bearer ", "");
        var getCurrentUserRequest = new GetCurrentUserQueryRequest
        {
            AccessToken = accessToken,
        };

        var getCurrentUserResponse = await _mediator.Send(getCurrentUserRequest, cancellationToken);
        // Requires a successful lookup with a non-null UserId; the null-conditional makes a
        // missing UserDto count as failure too.
        if (getCurrentUserResponse.Result != MessageResult.Success || getCurrentUserResponse.UserDto?.UserId == null)
        {
            await _logger.Log(LogLevel.Error, LogType.Delete_User, this.GetAuditUser(), getCurrentUserResponse.ResponseMessage, cancellationToken);
            // On failure the lookup response is returned, labelled with the delete request's name.
            return ObjectResultHelper.GetObjectResult(getCurrentUserResponse, nameof(DeleteUserCommandRequest));
        }

        // The target id comes from the route and the caller's id from the token, so the handler
        // receives both identities separately.
        var deleteUserResquest = new DeleteUserCommandRequest
        {
            ToDeleteUserId = userId,
            CurrentUserId = getCurrentUserResponse.UserDto.UserId
        };
        
        var deleteUserResponse = await _mediator.Send(deleteUserResquest, cancellationToken);

        var logLevel = deleteUserResponse.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // Logged for both outcomes; the entry does not name the deleted id, only the audit user
        // and the handler's message.
        await _logger.Log(logLevel, LogType.Delete_User, this.GetAuditUser(), deleteUserResponse.ResponseMessage, cancellationToken);

        return ObjectResultHelper.GetObjectResult(deleteUserResponse, nameof(DeleteUserCommandRequest));
    }

    /// <summary>
    /// Authenticate User
    /// </summary>
    /// <param name="authenticateUserDto">Contains username and password</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.LoginUser.LoginUserCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.LoginUser.LoginUserCommandResponse"/></response>  
    [HttpPost("user/login")]
    [ProducesResponseType(typeof(LoginUserCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(LoginUserCommandResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Login user")]
    [AllowAnonymous]
    public async Task<ActionResult<LoginUserCommandResponse>> LoginUser([FromBody]AuthenticateUserDto authenticateUserDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Copies only the credentials into the command; token issuing is done by the handler.
        var request = new LoginUserCommandRequest
        {
            Username = authenticateUserDto.Username,
            Password = authenticateUserDto.Password,
        };

        var response = await _mediator.Send(request, cancellationToken);
        var logLevel = response.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // Every attempt is audited under the username supplied in the body, so failed logins for
        // unknown names are also recorded, at Error level.
        await _logger.Log(logLevel, LogType.Authentication, authenticateUserDto.Username, response.ResponseMessage, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(LoginUserCommandRequest));
    }

    /// <summary>
    /// Removes all refresh tokens 
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.LogoutUser.LogoutUserCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.LogoutUser.LogoutUserCommandResponse"/></response>  
    [HttpDelete("user/login/{userId}")]
    [ProducesResponseType(typeof(LogoutUserCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(LogoutUserCommandResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Remove all tokens for an user")]
    public async Task<ActionResult<LogoutUserCommandResponse>> LogoutUser(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The user whose tokens are removed comes from the route, not the token. Access goes
        // through the class-level policy because this action is not anonymous.
        var request = new LogoutUserCommandRequest { UserId = userId, };
        var response = await _mediator.Send(request, cancellationToken);

        var logLevel = response.Result == MessageResult.Success ? LogLevel.Information : LogLevel.Error;
        // Logged against the audit user, so the entry records who triggered the logout rather than
        // whose tokens were removed.
        await _logger.Log(logLevel, LogType.Logout, this.GetAuditUser(), response.ResponseMessage, cancellationToken);

        // The result is labelled with the login request's name.
        return ObjectResultHelper.GetObjectResult(response, nameof(LoginUserCommandRequest));
    }

    /// <summary>
    /// Requests a new access token to be issued to the client by issuing a new refresh token
    /// </summary>
    /// <param name="accessTokenDto">Contains a valid refresh token</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.RefreshToken.RefreshUserTokenCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.RefreshToken.RefreshUserTokenCommandResponse"/></response>  
    [HttpPut("user/token")]
    [ProducesResponseType(typeof(RefreshUserTokenCommandResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(RefreshUserTokenCommandResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Get a new Access Token")]
    [AllowAnonymous]
    public async Task<ActionResult<RefreshUserTokenCommandResponse>> Refresh([FromBody] AccessTokenDto accessTokenDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Only the token from the body is forwarded. The action allows anonymous access, so an
        // expired access token cannot block the request at the authorization step.
        var request = new RefreshUserTokenCommandRequest
        {
            AccessToken = accessTokenDto.AccessToken,
        };
        // Neither success nor failure of a refresh is audited.
        var response = await _mediator.Send(request, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(RefreshUserTokenCommandRequest));
    }

    /// <summary>
    /// Sends an email with a password reset link 
    /// </summary>
    /// <param name="passwordResetCommandRequest">Request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset.InitiatePasswordResetCommandRequest"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset.InitiatePasswordResetCommandRequest"/></response>  
    [HttpPost("user/password/request-reset")]
    [AllowAnonymous]
    [EndpointSummary("Request a password reset")]
    public async Task<ActionResult<InitiatePasswordResetCommandResponse>> RequestPasswordReset([FromBody] InitiatePasswordResetCommandRequest passwordResetCommandRequest, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The bound body is itself the mediator request and is sent as is, with no mapping or
        // audit entry.
        var response = await _mediator.Send(passwordResetCommandRequest, cancellationToken);
        // The label passed here is the response type's name, whereas the other actions pass a
        // request type's name.
        return ObjectResultHelper.GetObjectResult(response, nameof(InitiatePasswordResetCommandResponse));
    }

    /// <summary>
    /// Resets the password
    /// </summary>
    /// <param name="request">Reset password parameters</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    [HttpPost("user/password/new-password")]
    [AllowAnonymous]
    [EndpointSummary("Reset a user password")]
    public async Task<ActionResult<PasswordResetCommandResponse>> PasswordReset([FromBody] PasswordResetCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Anonymous like the reset request; it has no access to a current user and passes the
        // whole body to the handler.
        var response = await _mediator.Send(request, cancellationToken);
        return ObjectResultHelper.GetObjectResult(response, nameof(PasswordResetCommandRequest));
    }

    /// <summary>
    /// Validates if a reset password token is valid and user has the right email address 
    /// </summary>
    /// <param name="validateResetPasswordCommandRequest">Request</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    /// <response code="200">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset.ValidatePasswordResetCommandResponse"/></response>  
    /// <response code="400">Returns the <see cref="Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset.ValidatePasswordResetCommandResponse"/></response>  
    [HttpPost("user/password/reset-validate")]
    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<ValidatePasswordResetCommandResponse>> ValidateResetPassword([FromBody] ValidatePasswordResetCommandRequest validateResetPasswordCommandRequest, CancellationToken cancellationToken = default)
    {
        // ApiExplorerSettings(IgnoreApi = true) keeps this action out of the generated API
        // description, although it is still routed and reachable anonymously.
        cancellationToken.ThrowIfCancellationRequested();
        // The body is sent to the handler unchanged.
        var response = await _mediator.Send(validateResetPasswordCommandRequest, cancellationToken);

        // The handler's response is returned under the validate request's name, with no audit
        // entry.
        return ObjectResultHelper.GetObjectResult(response, nameof(ValidatePasswordResetCommandRequest));
    }
}
