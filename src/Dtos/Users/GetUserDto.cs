/*
 * Read model of a user, combining profile fields, the nested account state, order count and
 * subscription flag.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;

namespace SeldeLia.DevKit.Identity.Dtos.Users
{
    public class GetUserDto : GetEntityDto
    {
        /// <summary>
        /// Account starts as an empty object so a new instance never has a null Account unless one
        /// is assigned later.
        /// </summary>
        public GetUserDto()
        {
            Account = new GetAccountDto();
        }

        public string? Name { get; set; }
        public string? Email { get; set; }
        public string? Mobile { get; set; }
        public GetAccountDto Account { get; set; }
        public long OrdersCount { get; set; }
        public UserType Type { get; set; }
        public bool HasAnyActiveSubscription { get; set; }
    }
}
