/*
 * Login response holding a token, the user, OTP details and a login status; the constructor
 * creates empty User and Otp objects so neither starts null.
 */
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Identity.Dtos.Users;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class GetAuthenticationDto
{
    public GetAuthenticationDto()
    {
        User = new GetUserDto();
        Otp = new GetOtpDto();
    }

    public string Token { get; set; }
    public GetUserDto User { get; set; }
    public GetOtpDto Otp { get; set; }
    public LoginStatus LoginStatus { get; set; }
}
