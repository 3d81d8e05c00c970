using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactorState;

/// <summary>
/// Carries a TwoFactorState value rather than a boolean; the constructor parameter twoFactorStatus
/// fills the TwoFactorState property.
/// </summary>
internal class SetUserTwoFactorStateRequest : BaseCommand
{
    public SetUserTwoFactorStateRequest(
        string userId,
        TwoFactorState twoFactorStatus)
    {
        UserId = userId;
        TwoFactorState = twoFactorStatus;
    }

    public string UserId { get; }

    public TwoFactorState TwoFactorState { get; }
}
