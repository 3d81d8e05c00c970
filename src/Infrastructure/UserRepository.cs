/*
 * Stores and queries User documents in the MongoDB collection from IdentityDbContext.Users. It
 * adds lookups by email, mobile and OTP id, uniqueness checks, role counts and a paged search to
 * the base aggregate repository. SearchAsync and CountAsync build their criteria through
 * GetFilter, so a page and its total count use the same conditions. GetFilter ANDs a user-type
 * match with optional role, creation-date, account-flag and text conditions.
 */
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Helpers;
using SeldeLia.DevKit.Infrastructure.Database;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.Infrastructure
{
    internal class UserRepository : MongoDbBaseAggregateRepository<User>, IUserRepository
    {
        private readonly IMongoCollection<User> _users;


        public UserRepository(IdentityDbContext dbContext) : base(dbContext.Users)
        {
            _users = dbContext.Users;
        }


        #region Query Methods

        /// <summary>
        /// Matches the stored email exactly and returns the first match or null.
        /// </summary>
        public async Task<User?> GetByEmailAsync(string email)
        {
            return await _users.Find(u => u.Email == email).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Finds the user whose embedded Otps array holds an element with this id.
        /// </summary>
        public async Task<User?> GetByOtpIdAsync(string otpId)
        {
            return await _users.Find(u => u.Otps.Any(otp => otp.Id == otpId)).FirstOrDefaultAsync();
        }

        public async Task<User?> GetByMobileAsync(string mobile)
        {
            return await _users.Find(u => u.Mobile == mobile).FirstOrDefaultAsync();
        }

        #endregion Query Methods


        #region Validation Methods

        /// <summary>
        /// Returns true when no user other than userId has this email, so a user re-saving their
        /// own email still passes. The query runs synchronously.
        /// </summary>
        public bool EmailIsUnique(string userId, string email)
        {
            var filter = Builders<User>.Filter.And(
                Builders<User>.Filter.Eq(u => u.Email, email),
                Builders<User>.Filter.Ne(u => u.Id, userId)
            );

            return !_users.Find(filter).Any();
        }


        public bool MobileIsUnique(string userId, string mobile)
        {
            var filter = Builders<User>.Filter.And(
                Builders<User>.Filter.Eq(u => u.Mobile, mobile),
                Builders<User>.Filter.Ne(u => u.Id, userId)
            );

            return !_users.Find(filter).Any();
        }

        #endregion Validation Methods

        /// <summary>
        /// Counts users whose Roles array contains the role name.
        /// </summary>
        public async Task<long> CountByRoleAsync(string role)
        {
            return await _users.CountDocumentsAsync(u => u.Roles.Contains(role));
        }


        public async Task<IEnumerable<User>> GetByRoleName(string roleName)
        {
            var filter = Builders<User>.Filter.AnyEq(u => u.Roles, roleName);
            return await _users.Find(filter).ToListAsync();
        }


        /// <summary>
        /// Results are ordered by creation time, and the page number is 1-based. For example, page
        /// 3 with 20 records per page skips 40 and returns at most 20.
        /// </summary>
        public async Task<IEnumerable<User>> SearchAsync(UserType userType, UserFilter? userFilter, string? roleName, string? term, int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime)
        {
            var filter = GetFilter(userType, userFilter, roleName, term, fromDateTime, toDateTime);
            var sort = sortOrder == SortOrder.Descending ? Builders<User>.Sort.Descending(u => u.CreationTime.DateTime) : Builders<User>.Sort.Ascending(u => u.CreationTime.DateTime);
            return await _users.Find(filter).Sort(sort).Skip(recordsPerPage * (pageNumber - 1)).Limit(recordsPerPage).ToListAsync();
        }


        /// <summary>
        /// Counts only users of type User, with no other condition.
        /// </summary>
        public async Task<long> GetUsersCount()
        {
            var filter = Builders<User>.Filter.Eq(t => t.Type, UserType.User);
            return await _users.CountDocumentsAsync(filter);
        }


        public async Task<long> CountAsync(UserType userType, UserFilter? userFilter, string? roleName, string? term, DateTime? fromDateTime, DateTime? toDateTime)
        {
            var filter = GetFilter(userType, userFilter, roleName, term, fromDateTime, toDateTime);
            return await _users.CountDocumentsAsync(filter);
        }


        #region Helper Method

        /// <summary>
        /// The list always starts with the user-type condition, and every added condition is
        /// combined with AND.
        /// </summary>
        private FilterDefinition<User> GetFilter(UserType userType, UserFilter? userFilter, string? roleName, string? term, DateTime? fromDateTime, DateTime? toDateTime)
        {
            var builder = Builders<User>.Filter;

            var filters = new List<FilterDefinition<User>>
            {
                builder.Eq(t => t.Type, userType)
            };


            if (!roleName.IsNullOrEmptyOrWhiteSpace())
            {
                filters.Add(builder.AnyEq(u => u.Roles, roleName));
            }


            // Both date bounds are inclusive and converted to UTC before they are compared with
            // the stored creation time.
            if (fromDateTime.HasValue)
            {
                filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
            }


            if (toDateTime.HasValue)
            {
                filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
            }


            // Each filter value adds one account flag that must be true; any other value adds
            // nothing.
            if (userFilter != null)
            {
                switch (userFilter)
                {
                    case UserFilter.Banned:
                        filters.Add(builder.Eq(u => u.Account.IsBanned, true));
                        break;

                    case UserFilter.EnabledTwoFactor:
                        filters.Add(builder.Eq(u => u.Account.TwoFactorEnabled, true));
                        break;

                    case UserFilter.ConfirmedEmail:
                        filters.Add(builder.Eq(u => u.Account.EmailConfirmed, true));
                        break;

                    case UserFilter.ConfirmedMobile:
                        filters.Add(builder.Eq(u => u.Account.MobileConfirmed, true));
                        break;
                }
            }


            // The term is escaped so it matches as literal text. For example, "a.b" becomes
            // "a\.b". The match is case-insensitive and can occur anywhere in the id, email,
            // mobile or name.
            if (!term.IsNullOrEmptyOrWhiteSpace())
            {
                var pattern = Regex.Escape(term!);
                filters.Add(builder.Or
                    (
                        builder.Regex(u => u.Id, new BsonRegularExpression(pattern, "i")),
                        builder.Regex(u => u.Email, new BsonRegularExpression(pattern, "i")),
                        builder.Regex(u => u.Mobile, new BsonRegularExpression(pattern, "i")),
                        builder.Regex(u => u.Name, new BsonRegularExpression(pattern, "i"))
                    )
                );
            }


            return filters.Count > 0 ? builder.And(filters) : builder.Empty;
        }

        #endregion Helper Method
    }
}
