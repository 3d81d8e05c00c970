/*
 * One-time password operations: verifying an OTP by id can return an authentication result, and
 * two-factor and confirmation codes are sent from a SendOtpDto.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Otps;

namespace SeldeLia.DevKit.Identity.Services.Otps
{
    public interface IOtpService
    {
        Task<Result<GetAuthenticationDto>> VerifyOtp(string otpId, VerifyOtpDto input);
        Task<Result<GetOtpDto>> GetOtpById(string otpId);
        Task<Result<CommandResult>> SendTwoFactorOtp(SendOtpDto input);
        Task<Result<CommandResult>> SendConfirmationOtp(SendOtpDto input);
    }
}
