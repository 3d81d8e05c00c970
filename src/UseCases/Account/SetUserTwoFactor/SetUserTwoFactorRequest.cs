/*
 * Names a user by id and whether two-factor authentication should be switched on (true) or off
 * (false).
 */
using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactor;

internal class SetUserTwoFactorRequest : BaseCommand
{
    public SetUserTwoFactorRequest(
        string userId,
        bool twoFactorEnabled)
    {
        UserId = userId;
        TwoFactorEnabled = twoFactorEnabled;
    }

    public string UserId { get; }

    public bool TwoFactorEnabled { get; }
}
