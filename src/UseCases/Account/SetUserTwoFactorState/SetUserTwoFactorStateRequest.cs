/*
 * Names a user by id and the TwoFactorState value to give that user.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserTwoFactorState;

/// <summary>
/// Carries a TwoFactorState value rather than a boolean.
/// </summary>
internal class SetUserTwoFactorStateRequest : BaseCommand
{
    public SetUserTwoFactorStateRequest(
        string userId,
        TwoFactorState twoFactorState)
    {
        UserId = userId;
        TwoFactorState = twoFactorState;
    }

    public string UserId { get; }

    /// <summary>
    /// The handler passes this value unchanged to User.SetTwoFactorState, and no validation
    /// attribute limits it here.
    /// </summary>
    public TwoFactorState TwoFactorState { get; }
}
