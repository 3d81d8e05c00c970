/*
 * Read model of an account's state, with the lockout reduced to a single IsLockedOut flag and no
 * password data.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.Dtos.Account;

public class GetAccountDto
{
    public GetAccountDto()
    {
        LastLoginTime = null;
    }

    public bool MobileConfirmed { get; set; }
    public bool EmailConfirmed { get; set; }
    public bool TwoFactorEnabled { get; set; }
    public TwoFactorState TwoFactorState { get; set; }
    public bool IsLockedOut { get; set; }
    public bool IsBanned { get; set; }
    public TimestampDto LastLoginTime { get; set; }
}
