/*
 * Names a user by id and says whether that account should be banned (true) or unbanned (false).
 */
using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserIsBanned;

internal class SetUserIsBannedRequest : BaseCommand
{
    public SetUserIsBannedRequest(
        string userId,
        bool isBanned)
    {
        UserId = userId;
        IsBanned = isBanned;
    }

    public string UserId { get; }

    public bool IsBanned { get; }
}
