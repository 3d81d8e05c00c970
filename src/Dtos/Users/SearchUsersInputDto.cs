/*
 * Search input that adds an optional account-state filter to the shared search fields.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Helpers;

namespace SeldeLia.DevKit.Identity.Dtos.Users
{
    public class SearchUsersInputDto : SearchInputDto
    {
        public UserFilter? Filter { get; set; }
    }
}
