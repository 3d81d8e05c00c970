/*
 * Verifies one-time passwords and issues new ones by chaining dispatcher queries and commands.
 * VerifyOtp loads the OTP, then its owner, and validates the supplied password. It then applies
 * the side effect for the OTP's type, marks the OTP used, records the login time and returns the
 * user and OTP as a successful authentication. A failed step returns that step's errors and stops
 * the chain, so no later command runs. Sending a code is a single CreateOtpRequest, and the type
 * set there decides how VerifyOtp treats the code later.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.UseCases.Account.LockoutUser;
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactorState;
using SeldeLia.DevKit.Identity.UseCases.Account.SetUserLastLoginTime;
using SeldeLia.DevKit.Identity.UseCases.Otps.CreateOtp;
using SeldeLia.DevKit.Identity.UseCases.Otps.GetOtpById;
using SeldeLia.DevKit.Identity.UseCases.Otps.SetOtpAsUsed;
using SeldeLia.DevKit.Identity.UseCases.Otps.ValidateOtp;
using SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserEmail;
using SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserMobile;
using SeldeLia.DevKit.Identity.UseCases.Users.GetUserById;
using SeldeLia.DevKit.Identity.Dtos.Users;

namespace SeldeLia.DevKit.Identity.Services.Otps
{
    internal class OtpService : ApplicationService, IOtpService
    {
        public OtpService(IRequestDispatcher requestDispatcher)
        : base(requestDispatcher) { }

        /// <summary>
        /// The OTP is looked up before the user because the user id comes from the stored OTP
        /// record, not from the caller; otpId is the only key the caller supplies.
        /// </summary>
        public async Task<Result<GetAuthenticationDto>> VerifyOtp(string otpId, VerifyOtpDto input)
        {
            var getOtpByIdResult = await _requestDispatcher.SendQuery(new GetOtpByIdRequest(otpId));
            
            if (!getOtpByIdResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(getOtpByIdResult.Errors);
            }

            var otp = getOtpByIdResult.Value;

            var getUserResult = await _requestDispatcher.SendQuery(new GetUserByIdRequest(otp.UserId));

            if (!getUserResult.IsSuccess)
            {
                return Result.Failure<GetAuthenticationDto>(getUserResult.Errors);
            }

            var user = getUserResult.Value;

            // Validation is keyed by the OTP's own user id and id, together with the submitted
            // password.
            var verifyOtpResult = await _requestDispatcher.SendQuery(new ValidateOtpRequest(otp.UserId, otp.Id, input.Password));

            if (!verifyOtpResult.IsSuccess)
            {
                // A rejected password sends a lockout request for the user's email before the
                // validation errors are returned. The lockout command's own result is not used.
                await _requestDispatcher.SendCommand(new LockoutUserRequest(user.Email));

                return Result.Failure<GetAuthenticationDto>(verifyOtpResult.Errors);
            }

            // A two-factor OTP clears the user's two-factor state both through a command and on
            // the already loaded user object, so the returned DTO shows TwoFactorState.None
            // without a reload.
            if (getOtpByIdResult.Value.Type == OtpType.TwoFactor)
            {
                var setUserTwoFactorStateResult = await _requestDispatcher.SendCommand(
	                new SetUserTwoFactorStateRequest(user.Id, TwoFactorState.None));

                user.Account.TwoFactorState = TwoFactorState.None;

                if (!setUserTwoFactorStateResult.IsSuccess)
                {
	                return Result.Failure<GetAuthenticationDto>(setUserTwoFactorStateResult.Errors);
                }
            }

            if (getOtpByIdResult.Value.Type == OtpType.Confirmation)
            {
                if (otp.Contact == user.Email)
                {
                    var confirmUserEmailResult = await _requestDispatcher.SendCommand(new ConfirmUserEmailRequest(otp.Contact));
                    // The in-memory flag is set so the returned user reflects the confirmation
                    // without being reloaded.
                    user.Account.EmailConfirmed = true;

	                if (!confirmUserEmailResult.IsSuccess)
                    {
                        return Result.Failure<GetAuthenticationDto>(confirmUserEmailResult.Errors);
                    }
                }
                else
                {
                    var confirmUserMobileResult = await _requestDispatcher.SendCommand(new ConfirmUserMobileRequest(otp.Contact));
                    user.Account.MobileConfirmed = true;

	                if (!confirmUserMobileResult.IsSuccess)
                    {
                        return Result.Failure<GetAuthenticationDto>(confirmUserMobileResult.Errors);
                    }
                }
            }

            // Marking the OTP used comes only after validation and any type-specific step have
            // succeeded, so an OTP whose follow-up command failed is not marked used here.
            await _requestDispatcher.SendCommand(new SetOtpAsUsedRequest(otp.UserId, otp.Id));

            // The login time is recorded for the loaded user's id once the OTP has been consumed.
            await _requestDispatcher.SendCommand(new SetUserLastLoginTimeRequest(user.Id));

            return Result.Success(new GetAuthenticationDto
            {
	            User = user,
	            Otp = otp,
	            LoginStatus = LoginStatus.Success
            });
        }

        public async Task<Result<GetOtpDto>> GetOtpById(string otpId)
        {
            return await _requestDispatcher.SendQuery(new GetOtpByIdRequest(otpId));
        }

        /// <summary>
        /// Two-factor and confirmation codes differ only in the OtpType set here. The contact is
        /// passed as supplied, and VerifyOtp later compares it with the user's email.
        /// </summary>
        public async Task<Result<CommandResult>> SendTwoFactorOtp(SendOtpDto input)
        {
            return await _requestDispatcher.SendCommand(new CreateOtpRequest(input.UserId, input.Contact, OtpType.TwoFactor));
        }

        public async Task<Result<CommandResult>> SendConfirmationOtp(SendOtpDto input)
        {
            return await _requestDispatcher.SendCommand(new CreateOtpRequest(input.UserId, input.Contact, OtpType.Confirmation));
        }
    }
}
