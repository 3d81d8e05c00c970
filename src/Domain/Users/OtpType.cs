/*
 * Purpose of a one-time password; the email and SMS handlers pick their templates by it.
 */
namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public enum OtpType
    {
        TwoFactor,
        Confirmation,
        ResetPassword,
    }
}
