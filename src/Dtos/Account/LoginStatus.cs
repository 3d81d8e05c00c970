/*
 * Outcomes of a login: success, or a required email confirmation or two-factor step.
 */
namespace SeldeLia.DevKit.Identity.Dtos.Account
{
    public enum LoginStatus
    {
        Success,
        EmailConfirmationIsRequired,
        TwoFactorAuthenticationIsRequired,
    }
}
