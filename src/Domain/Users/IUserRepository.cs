/*
 * User repository contract that extends the base aggregate repository with lookups by email,
 * mobile and OTP id, uniqueness checks, role counts and a filtered, paged search.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Identity.Helpers;

namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public interface IUserRepository : IBaseAggregateRepository<User>
    {
        Task<User> GetByEmailAsync(string email);
        Task<User> GetByOtpIdAsync(string otpId);
        Task<User> GetByMobileAsync(string mobile);    
        bool EmailIsUnique(string id, string email);
        bool MobileIsUnique(string id, string mobile);
        Task<long> CountByRoleAsync(string name);

        /// <summary>
        /// SearchAsync returns one page, while CountAsync takes the same filters without the paging
        /// and sort arguments, so calling both with equal filters gives a page and its total.
        /// </summary>
        Task<IEnumerable<User>> SearchAsync(
            UserType userType,
            UserFilter? userFilter,
            string roleName,
            string term,
            int pageNumber,
            int recordsPerPage,
            SortOrder sortOrder,
            DateTime? fromDateTime,
            DateTime? toDateTime);

        Task<long> CountAsync(
            UserType userType,
            UserFilter? userFilter,
            string roleName,
            string term,
            DateTime? fromDateTime,
            DateTime? toDateTime);

        Task<IEnumerable<User>> GetByRoleName(string roleName);
        Task<long> GetUsersCount();
    }
}
