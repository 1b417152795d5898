// Stand-in for the platform's user-management service: the user routes (list, query, register, create,
// delete, update). See UserManagementStandIn.cs.
using System.Text.RegularExpressions;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Users;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using Jalridex.Mddso.Api.Models.Users;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events.Users;
using Mddso.Common.Models.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.UserManagement;

internal sealed partial class UserManagementStandIn
{
    /// <summary>
    /// Serializes registrations and creations, so two first registrations cannot both become the
    /// first user and two creations cannot take the same name (arbitrary, fixed).
    /// </summary>
    private const long UserWriteLockId = 0x5553_4552_5331;

    private static readonly Regex EmailPattern =
        new(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,50}$", RegexOptions.Compiled);

    private async Task<GetUsersRpcResponse> GetUsers(GetUsersEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.Users.AsNoTracking();
        query = request.Type switch
        {
            UsersQueryType.Active => query.Where(u => u.Role != UserRole.Inactive),
            UsersQueryType.Inactive => query.Where(u => u.Role == UserRole.Inactive),
            _ => query
        };

        if (!string.IsNullOrWhiteSpace(request.SearchTerm))
        {
            var pattern = $"%{EscapeLike(request.SearchTerm.Trim())}%";
            query = query.Where(u => EF.Functions.ILike(u.UserName, pattern, "\\")
                                     || EF.Functions.ILike(u.FullName, pattern, "\\")
                                     || EF.Functions.ILike(u.Email, pattern, "\\"));
        }

        var total = await query.CountAsync(cancellationToken);
        var page = query.OrderBy(u => u.UserName).ThenBy(u => u.Id).Skip(Math.Max(request.StartIndex ?? 0, 0));
        if (request.Count is > 0)
        {
            page = page.Take(request.Count.Value);
        }

        var users = await page.ToListAsync(cancellationToken);
        return new GetUsersRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            TotalCount = total,
            UserEntries = users.Select(u => new UserEntry
            {
                Id = u.Id,
                UserName = u.UserName,
                FullName = u.FullName,
                Email = u.Email,
                Role = u.Role
            }).ToList()
        };
    }

    private async Task<GetUserQueryRpcResponse> GetUserQuery(GetUserQueryRpcEvent request, CancellationToken cancellationToken)
    {
        switch (request.QueryToCall)
        {
            case UserQueryToCall.IsAnyUserInDb:
            {
                await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
                var any = await context.Users.AnyAsync(cancellationToken);
                return new GetUserQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request",
                    IsAnyUserInDb = any
                };
            }
            case UserQueryToCall.IsOnlyAdmin:
            {
                var user = string.IsNullOrEmpty(request.Input) ? null : await userRepository.GetById(request.Input, cancellationToken);
                if (user is null)
                {
                    return UserNotFound<GetUserQueryRpcResponse>();
                }

                return new GetUserQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request",
                    User = WithoutSecrets(user),
                    IsOnlyLocalAdmin = await IsOnlyAdministrator(user, cancellationToken)
                };
            }
            case UserQueryToCall.GetById:
            case UserQueryToCall.GetByUsernameOrEmail:
            {
                UserComposite? user = null;
                if (!string.IsNullOrEmpty(request.Input))
                {
                    user = request.QueryToCall == UserQueryToCall.GetById
                        ? await userRepository.GetById(request.Input, cancellationToken)
                        : await userRepository.GetByUsername(request.Input, cancellationToken)
                          ?? await userRepository.GetByEmail(request.Input, cancellationToken);
                }

                return user is null
                    ? UserNotFound<GetUserQueryRpcResponse>()
                    : new GetUserQueryRpcResponse
                    {
                        Result = RpcResponse.ResultType.Success,
                        ResponseKey = "REST_API_MSG_SUCCESS",
                        ResponseMessage = "Successful request",
                        User = WithoutSecrets(user)
                    };
            }
            default:
                return Reply<GetUserQueryRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                    $"Unknown user query '{request.QueryToCall}'.");
        }
    }

    /// <summary>
    /// Self-registration without a signed-in caller: allowed only while no user exists. The first
    /// user becomes the Administrator; once one exists, users are created by an administrator.
    /// </summary>
    private async Task<RegisterUserResponse> RegisterUser(RegisterUserEvent request, CancellationToken cancellationToken)
    {
        var parameters = request.RegisterParameters;
        var invalid = ValidateNewUser(parameters);
        if (invalid is not null)
        {
            return Reply<RegisterUserResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG", invalid);
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        await context.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock({0})", [UserWriteLockId], cancellationToken);

        if (await context.Users.AnyAsync(cancellationToken))
        {
            logger.LogWarning("Self-registration of {UserName} refused: users already exist.", parameters.UserName);
            return Reply<RegisterUserResponse>(RpcResponse.ResultType.Error, "REST_API_MSG_FAILED_REGISTRATION_CLOSED",
                "Registration is closed: an administrator already exists. Ask an administrator to create your account.");
        }

        var user = NewUser(parameters, UserRole.Administrator, request.TenantId);
        context.Users.Add(user);
        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        logger.LogInformation("First user {UserName} registered as Administrator.", user.UserName);
        return new RegisterUserResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "User registered successfully.",
            RegisteredUser = WithoutSecrets(UserComposite.FromEntity(user))
        };
    }

    /// <summary>
    /// An administrator creates a user; the role defaults to User.
    /// </summary>
    private async Task<CreateUserResponse> CreateUser(CreateUserEvent request, CancellationToken cancellationToken)
    {
        var parameters = request.CreateParameters;
        var invalid = ValidateNewUser(parameters);
        if (invalid is not null)
        {
            return Reply<CreateUserResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG", invalid);
        }

        if (!await IsAdministrator(request.CurrentUserId, cancellationToken))
        {
            return NotAllowed<CreateUserResponse>("Only an administrator can create users.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        await context.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock({0})", [UserWriteLockId], cancellationToken);

        var taken = await NameOrEmailTaken(context, parameters.UserName, parameters.Email, null, cancellationToken);
        if (taken is not null)
        {
            return Reply<CreateUserResponse>(RpcResponse.ResultType.Error, "REST_API_MSG_FAILED_USER_ALREADY_EXISTS", taken);
        }

        var user = NewUser(parameters, parameters.Role ?? UserRole.User, request.TenantId);
        context.Users.Add(user);
        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        logger.LogInformation("User {UserName} created as {Role} by {CurrentUserId}.", user.UserName, user.Role, request.CurrentUserId);
        return new CreateUserResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "User created successfully.",
            CreatedUser = WithoutSecrets(UserComposite.FromEntity(user))
        };
    }

    /// <summary>
    /// An administrator deletes another user, with the user's tokens and API keys. The last
    /// administrator cannot be deleted, and nobody deletes himself.
    /// </summary>
    private async Task<DeleteUserRpcResponse> DeleteUser(DeleteUserEvent request, CancellationToken cancellationToken)
    {
        if (!await IsAdministrator(request.CurrentUserId, cancellationToken))
        {
            return NotAllowed<DeleteUserRpcResponse>("Only an administrator can delete users.");
        }

        if (request.ToDeleteUserId == request.CurrentUserId)
        {
            return NotAllowed<DeleteUserRpcResponse>("You cannot delete your own account.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var user = await context.Users.FirstOrDefaultAsync(u => u.Id == request.ToDeleteUserId, cancellationToken);
        if (user is null)
        {
            return UserNotFound<DeleteUserRpcResponse>();
        }

        if (user.Role == UserRole.Administrator &&
            await context.Users.CountAsync(u => u.Role == UserRole.Administrator, cancellationToken) <= 1)
        {
            return NotAllowed<DeleteUserRpcResponse>("The last administrator cannot be deleted.");
        }

        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        await context.AuthTokens.Where(t => t.UserId == user.Id).ExecuteDeleteAsync(cancellationToken);
        await context.PasswordResetTokens.Where(t => t.UserId == user.Id).ExecuteDeleteAsync(cancellationToken);
        await context.UserApiKeys.Where(k => k.UserId == user.Id).ExecuteDeleteAsync(cancellationToken);
        context.Users.Remove(user);
        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        logger.LogInformation("User {UserName} deleted by {CurrentUserId}.", user.UserName, request.CurrentUserId);
        return new DeleteUserRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "User deleted successfully.",
            RemovedUser = WithoutSecrets(UserComposite.FromEntity(user))
        };
    }

    /// <summary>
    /// UserData: the user himself or an administrator changes name and e-mail; a password change
    /// by the user himself needs his current password. UserRole: an administrator sets the role
    /// (and the data sent along); the last administrator keeps his role. ResetPassword: sets the
    /// new password (the gateway has checked the reset token) and clears the sign-in lockout.
    /// </summary>
    private async Task<UpdateUserResponse> UpdateUser(UpdateUserEvent request, CancellationToken cancellationToken)
    {
        var parameters = request.UpdateParameters;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var user = await context.Users.FirstOrDefaultAsync(u => u.Id == parameters.UserId, cancellationToken);
        if (user is null)
        {
            return UserNotFound<UpdateUserResponse>();
        }

        var self = request.CurrentUserId == user.Id;
        switch (request.UpdateType)
        {
            case UpdateType.ResetPassword:
                if (string.IsNullOrEmpty(parameters.NewPassword))
                {
                    return Reply<UpdateUserResponse>(RpcResponse.ResultType.BadRequest,
                        "REST_API_MSG_FAILED_PASSWORD_IS_INVALID", "The new password cannot be empty.");
                }

                if (!self)
                {
                    return NotAllowed<UpdateUserResponse>("A password reset applies to the requesting user only.");
                }

                SetPassword(user, parameters.NewPassword);
                user.IncrementalLoginDelay = TimeSpan.Zero;
                user.FailedLoginDate = DateTime.MinValue;
                break;

            case UpdateType.UserRole:
                if (!await IsAdministrator(request.CurrentUserId, cancellationToken))
                {
                    return NotAllowed<UpdateUserResponse>("Only an administrator can change roles.");
                }

                var role = parameters.Role ?? user.Role;
                if (user.Role == UserRole.Administrator && role != UserRole.Administrator &&
                    await context.Users.CountAsync(u => u.Role == UserRole.Administrator, cancellationToken) <= 1)
                {
                    return NotAllowed<UpdateUserResponse>("The last administrator must keep the Administrator role.");
                }

                var roleDataError = await ApplyUserData(context, user, parameters, self, cancellationToken);
                if (roleDataError is not null)
                {
                    return roleDataError;
                }

                user.Role = role;
                break;

            case UpdateType.UserData:
                if (!self && !await IsAdministrator(request.CurrentUserId, cancellationToken))
                {
                    return NotAllowed<UpdateUserResponse>("Only the user himself or an administrator can change this user.");
                }

                var dataError = await ApplyUserData(context, user, parameters, self, cancellationToken);
                if (dataError is not null)
                {
                    return dataError;
                }

                break;

            default:
                return Reply<UpdateUserResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                    $"Unknown update type '{request.UpdateType}'.");
        }

        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("User {UserName} updated ({UpdateType}) by {CurrentUserId}.", user.UserName, request.UpdateType,
            request.CurrentUserId);
        return new UpdateUserResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "User updated successfully.",
            UpdatedUser = WithoutSecrets(UserComposite.FromEntity(user))
        };
    }

    /// <summary>
    /// Applies full name, e-mail and password from the parameters; returns the refusal, or null.
    /// </summary>
    private async Task<UpdateUserResponse?> ApplyUserData(CommonDbContext context, User user, UpdateUserParameters parameters,
        bool self, CancellationToken cancellationToken)
    {
        if (parameters.Email is not null && !string.Equals(parameters.Email, user.Email, StringComparison.OrdinalIgnoreCase))
        {
            if (!EmailPattern.IsMatch(parameters.Email))
            {
                return Reply<UpdateUserResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                    "The e-mail address is not valid.");
            }

            var taken = await NameOrEmailTaken(context, null, parameters.Email, user.Id, cancellationToken);
            if (taken is not null)
            {
                return Reply<UpdateUserResponse>(RpcResponse.ResultType.Error, "REST_API_MSG_FAILED_USER_ALREADY_EXISTS", taken);
            }
        }

        if (!string.IsNullOrEmpty(parameters.NewPassword))
        {
            // A user changing his own password proves he knows the current one; an administrator
            // may set another user's password.
            if (self && !PasswordHasher.VerifyHash(parameters.CurrentPassword, user.PasswordHash, user.PasswordSalt,
                    user.PasswordHashAlgorithm))
            {
                return Reply<UpdateUserResponse>(RpcResponse.ResultType.Error, "REST_API_MSG_FAILED_PASSWORD_IS_INVALID",
                    "The current password is not correct.");
            }

            SetPassword(user, parameters.NewPassword);
        }

        if (!string.IsNullOrWhiteSpace(parameters.FullName))
        {
            user.FullName = parameters.FullName.Trim();
        }

        if (parameters.Email is not null)
        {
            user.Email = parameters.Email.Trim();
        }

        return null;
    }

    private static string? ValidateNewUser(RegisterUserParameters parameters)
    {
        if (string.IsNullOrWhiteSpace(parameters.UserName))
        {
            return "The user name cannot be empty.";
        }

        if (string.IsNullOrWhiteSpace(parameters.FullName))
        {
            return "The full name cannot be empty.";
        }

        if (string.IsNullOrEmpty(parameters.Password))
        {
            return "The password cannot be empty.";
        }

        return parameters.Email is null || !EmailPattern.IsMatch(parameters.Email.Trim())
            ? "The e-mail address is not valid."
            : null;
    }

    private static User NewUser(RegisterUserParameters parameters, UserRole role, string? tenantId)
    {
        var user = new User
        {
            UserName = parameters.UserName.Trim(),
            FullName = parameters.FullName.Trim(),
            Email = parameters.Email.Trim(),
            Role = role,
            ShowTutorial = true,
            TenantId = tenantId
        };
        SetPassword(user, parameters.Password);
        return user;
    }

    private static void SetPassword(User user, string password)
    {
        user.PasswordSalt = PasswordHasher.GenerateSalt();
        user.PasswordHashAlgorithm = PasswordHasher.DefaultAlgorithm;
        user.PasswordHash = PasswordHasher.Hash(password, user.PasswordSalt, user.PasswordHashAlgorithm);
    }

    /// <summary>
    /// Why the user name or e-mail cannot be used (compared case-insensitively), or null.
    /// </summary>
    private static async Task<string?> NameOrEmailTaken(CommonDbContext context, string? userName, string? email,
        string? exceptUserId, CancellationToken cancellationToken)
    {
        var others = context.Users.Where(u => u.Id != exceptUserId);
        if (userName is not null)
        {
            var name = userName.Trim().ToLower();
            if (await others.AnyAsync(u => u.UserName.ToLower() == name || u.Email.ToLower() == name, cancellationToken))
            {
                return "A user with this user name already exists.";
            }
        }

        if (email is not null)
        {
            var mail = email.Trim().ToLower();
            if (await others.AnyAsync(u => u.Email.ToLower() == mail || u.UserName.ToLower() == mail, cancellationToken))
            {
                return "A user with this e-mail address already exists.";
            }
        }

        return null;
    }

    private async Task<bool> IsAdministrator(string? userId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return false;
        }

        var user = await userRepository.GetById(userId, cancellationToken);
        return user?.Role == UserRole.Administrator;
    }

    private async Task<bool> IsOnlyAdministrator(UserComposite user, CancellationToken cancellationToken)
    {
        if (user.Role != UserRole.Administrator)
        {
            return false;
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Users.CountAsync(u => u.Role == UserRole.Administrator, cancellationToken) == 1;
    }

    /// <summary>
    /// Replies never carry password material; the gateway reads it from the database itself.
    /// </summary>
    private static UserComposite WithoutSecrets(UserComposite user) =>
        user with { PasswordHash = null, PasswordSalt = null, PasswordHashAlgorithm = null };

    private static T UserNotFound<T>() where T : RpcResponse, new() =>
        Reply<T>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_USER_NOT_FOUND", "The user could not be found.");

    private static T NotAllowed<T>(string message) where T : RpcResponse, new() =>
        Reply<T>(RpcResponse.ResultType.Error, "REST_API_MSG_FAILED_NOT_ALLOWED", message);

    private static string EscapeLike(string value) =>
        value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
}
