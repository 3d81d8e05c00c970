/*
 * Handles account sign-in, registration and passwordless login by sending queries and commands
 * through the request dispatcher from ApplicationService, and turns their outcomes into an
 * authentication result with a login status. Each login-style flow loads the user by email, then
 * checks in turn whether email confirmation is needed (issuing and re-reading a confirmation OTP)
 * and whether two-factor is needed (marking code sending as pending), and otherwise records the
 * last login time and reports success. Any failed step returns its errors straight away as a
 * failed result. Identity settings decide which branches apply, and the remaining methods pass a
 * single command through.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Identity.UseCases.Account.ChangeUserPassword;
using SeldeLia.DevKit.Identity.UseCases.Account.LockoutUser;
using SeldeLia.DevKit.Identity.UseCases.Account.RegisterUser;
using SeldeLia.DevKit.Identity.UseCases.Account.RegisterUserWithoutPassword;
using SeldeLia.DevKit.Identity.UseCases.Account.ResetUserPassword;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserIsBanned;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserLastLoginTime;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactor;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactorState;
using SeldeLia.DevKit.Identity.UseCases.Account.UnlockUser;
using SeldeLia.DevKit.Identity.UseCases.Account.ValidateUserPassword;
using SeldeLia.DevKit.Identity.UseCases.Otps.CreateOtp;
using SeldeLia.DevKit.Identity.UseCases.Otps.GetOtpById;
using SeldeLia.DevKit.Identity.UseCases.Users.GetUserByEmail;
using SeldeLia.DevKit.Identity.UseCases.Users.IsEmailRegistered;
using Microsoft.Extensions.Localization;

namespace SeldeLia.DevKit.Identity.Services.Account;

public class AccountService : ApplicationService, IAccountService
{
    /// <summary>
    /// Used only to build the banned-user message in the passwordless flow.
    /// </summary>
    private readonly IStringLocalizer<IdentityResource> _localizer;
    /// <summary>
    /// Settings are read through this accessor at each decision point rather than copied in the
    /// constructor.
    /// </summary>
    private readonly ISettingAccessorService _settingAccessorService;

    public AccountService(IRequestDispatcher requestDispatcher, ISettingAccessorService settingAccessorService, IStringLocalizer<IdentityResource> localizer) : base(requestDispatcher)
    {
        _localizer = localizer;
        _settingAccessorService = settingAccessorService;
    }

    /// <summary>
    /// Flow is lookup, password check, confirmation branch, two-factor branch, then success. Each
    /// branch returns early, so at most one special status is reported.
    /// </summary>
    public async Task<Result<GetAuthenticationDto>> Login(UserLoginDto input)
    {
        // The user is loaded before the password check, so an unknown email fails here and no
        // lockout command is sent for it.
        var getUserResult = await _requestDispatcher.SendQuery(new GetUserByEmailRequest(input.Email));
        if (!getUserResult.IsSuccess)
        {
            return Result.Failure<GetAuthenticationDto>(getUserResult.Errors!);
        }
        var user = getUserResult.Value!;

        var validatePasswordResult = await _requestDispatcher.SendQuery(new ValidateUserPasswordRequest(input.Email, input.Password));
        if (!validatePasswordResult.IsSuccess)
        {
            // A wrong password sends a lockout command for the email. Its result is ignored, so
            // the caller sees only the validation errors.
            await _requestDispatcher.SendCommand(new LockoutUserRequest(input.Email));

            return Result.Failure<GetAuthenticationDto>(validatePasswordResult.Errors!);
        }

        // Both conditions must hold: an unconfirmed user with the setting off skips this branch
        // and goes on to the two-factor check. Since it runs after the password check, an OTP is
        // issued only to a caller who gave the right password.
        if (!user.Account.EmailConfirmed && _settingAccessorService.Settings.Identity.ForceEmailConfirmationOnRegister)
        {
            var otpResult = await _requestDispatcher.SendCommand(new CreateOtpRequest(user.Id, input.Email, OtpType.Confirmation));
            if (!otpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(otpResult.Errors!);
            }

            // Creating the OTP yields only its EntityId, so the OTP is queried back to return the
            // full record in the DTO.
            var getOtpResult = await _requestDispatcher.SendQuery(new GetOtpByIdRequest(otpResult.Value!.EntityId));
            if (!getOtpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(getOtpResult.Errors!);
            }

            return Result.Success(new GetAuthenticationDto
            {
                User = user,
                Otp = getOtpResult.Value,
                LoginStatus = LoginStatus.EmailConfirmationIsRequired,
            });
        }

        if (user.Account.TwoFactorEnabled && _settingAccessorService.Settings.Identity.EnableTwoFactor)
        {
            // The in-memory user is updated too, so the returned DTO shows the pending state
            // without reloading the user.
            user.Account.TwoFactorState = TwoFactorState.CodeSendingPending;

            var setUserTwoFactorStateResult = await _requestDispatcher.SendCommand(new SetUserTwoFactorStateRequest(user.Id, TwoFactorState.CodeSendingPending));
            if (!setUserTwoFactorStateResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(setUserTwoFactorStateResult.Errors!);
            }

            return Result.Success(new GetAuthenticationDto
            {
                User = user,
                LoginStatus = LoginStatus.TwoFactorAuthenticationIsRequired,
            });
        }

        // Reached only when no confirmation or two-factor step is needed, so unlocking and
        // stamping the login time happen only on a full login. Neither command's result is
        // checked.
        await _requestDispatcher.SendCommand(new UnlockUserRequest(input.Email));
        await _requestDispatcher.SendCommand(new SetUserLastLoginTimeRequest(user.Id));

        return Result.Success(new GetAuthenticationDto
        {
            User = user,
            LoginStatus = LoginStatus.Success,
        });
    }

    /// <summary>
    /// The new account is always registered with UserType.User.
    /// </summary>
    public async Task<Result<GetAuthenticationDto>> RegisterUser(RegisterUserDto input)
    {
        var registerUserResult = await _requestDispatcher.SendCommand(new RegisterUserRequest(input.Email, input.Password, UserType.User, input.Name));
        if (!registerUserResult.IsSuccess)
        {
            return Result.Failure<GetAuthenticationDto>(registerUserResult.Errors!);
        }

        // The register command's result carries no user, so the user is loaded by email to fill
        // the DTO.
        var getUserResult = await _requestDispatcher.SendQuery(new GetUserByEmailRequest(input.Email));
        if (!getUserResult.IsSuccess)
        {
            return Result.Failure<GetAuthenticationDto>(getUserResult.Errors!);
        }
        var user = getUserResult.Value!;

        // EmailConfirmed is not checked here; for a newly registered account the setting alone
        // decides whether a confirmation OTP is issued.
        if (_settingAccessorService.Settings.Identity.ForceEmailConfirmationOnRegister)
        {
            var otpResult = await _requestDispatcher.SendCommand(new CreateOtpRequest(user.Id, input.Email, OtpType.Confirmation));
            if (!otpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(otpResult.Errors!);
            }

            var getOtpResult = await _requestDispatcher.SendQuery(new GetOtpByIdRequest(otpResult.Value!.EntityId));
            if (!getOtpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(getOtpResult.Errors!);
            }

            return Result.Success(new GetAuthenticationDto
            {
                User = user,
                Otp = getOtpResult.Value,
                LoginStatus = LoginStatus.EmailConfirmationIsRequired,
            });
        }

        // The registration path has no two-factor branch and sends no unlock command.
        await _requestDispatcher.SendCommand(new SetUserLastLoginTimeRequest(user.Id));

        return Result.Success(new GetAuthenticationDto
        {
            User = user,
            LoginStatus = LoginStatus.Success,
        });
    }

    /// <summary>
    /// Signs in by email alone, creating the account first when the email is unknown and
    /// registration is enabled.
    /// </summary>
    public async Task<Result<GetAuthenticationDto>> LoginOrRegisterWithoutPassword(string email, string name)
    {
        var isEmailRegisteredResult = await _requestDispatcher.SendQuery(new IsEmailRegisteredRequest(email));
        // When registration is disabled and the email is unknown, no account is created and the
        // lookup below decides the outcome.
        if (!isEmailRegisteredResult.Value && _settingAccessorService.Settings.Identity.EnableRegister)
        {
            var registerResult = await _requestDispatcher.SendCommand(new RegisterUserWithoutPasswordRequest(email, name));
            if (!registerResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(registerResult.Errors!);
            }
        }

        var getUserResult = await _requestDispatcher.SendQuery(new GetUserByEmailRequest(email));
        if (!getUserResult.IsSuccess)
        {
            return Result.Failure<GetAuthenticationDto>(getUserResult.Errors!);
        }
        var user = getUserResult.Value!;

        // Banned accounts are rejected with a localized message before any OTP or two-factor state
        // is created.
        if (user.Account.IsBanned)
        {
            return Result.Failure<GetAuthenticationDto>(_localizer[IdentityResource.User_Is_Banned]);
        }

        if (!user.Account.EmailConfirmed && _settingAccessorService.Settings.Identity.ForceEmailConfirmationOnRegister)
        {
            var otpResult = await _requestDispatcher.SendCommand(new CreateOtpRequest(user.Id, email, OtpType.Confirmation));
            if (!otpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(otpResult.Errors!);
            }

            var getOtpResult = await _requestDispatcher.SendQuery(new GetOtpByIdRequest(otpResult.Value!.EntityId));
            if (!getOtpResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(getOtpResult.Errors!);
            }

            return Result.Success(new GetAuthenticationDto
            {
                User = user,
                Otp = getOtpResult.Value,
                LoginStatus = LoginStatus.EmailConfirmationIsRequired,
            });
        }

        if (user.Account.TwoFactorEnabled && _settingAccessorService.Settings.Identity.EnableTwoFactor)
        {
            // Here the in-memory state is set after the command is sent, but it is still returned
            // only on success, so the caller sees the same state as in Login.
            var setTwoFactorResult = await _requestDispatcher.SendCommand(new SetUserTwoFactorStateRequest(user.Id, TwoFactorState.CodeSendingPending));
            user.Account.TwoFactorState = TwoFactorState.CodeSendingPending;
            if (!setTwoFactorResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(setTwoFactorResult.Errors!);
            }

            return Result.Success(new GetAuthenticationDto
            {
                User = user,
                LoginStatus = LoginStatus.TwoFactorAuthenticationIsRequired,
            });
        }

        // No unlock command is sent in this flow; only the last login time is recorded.
        await _requestDispatcher.SendCommand(new SetUserLastLoginTimeRequest(user.Id));

        return Result.Success(new GetAuthenticationDto
        {
            User = user,
            LoginStatus = LoginStatus.Success,
        });
    }

    /// <summary>
    /// Sends a reset request keyed only by the contact value and returns the dispatcher's result
    /// unchanged.
    /// </summary>
    public async Task<Result<CommandResult>> ResetUserPassword(ResetUserPasswordDto input)
        => await _requestDispatcher.SendCommand(new ResetUserPasswordRequest(input.Contact));

    /// <summary>
    /// Carries only the old and new passwords, no user id.
    /// </summary>
    public async Task<Result<CommandResult>> ChangeUserPassword(ChangeUserPasswordDto input)
        => await _requestDispatcher.SendCommand(new ChangeUserPasswordRequest(input.OldPassword, input.NewPassword));

    /// <summary>
    /// Turns the account's two-factor setting on or off. At login, two-factor is still skipped
    /// unless EnableTwoFactor is also on.
    /// </summary>
    public async Task<Result<CommandResult>> SetUserTwoFactor(string userId, bool value)
        => await _requestDispatcher.SendCommand(new SetUserTwoFactorRequest(userId, value));

    /// <summary>
    /// Sets the banned flag that LoginOrRegisterWithoutPassword checks before it issues an OTP or
    /// sets two-factor state.
    /// </summary>
    public async Task<Result<CommandResult>> SetUserIsBanned(string userId, bool value)
        => await _requestDispatcher.SendCommand(new SetUserIsBannedRequest(userId, value));
}
