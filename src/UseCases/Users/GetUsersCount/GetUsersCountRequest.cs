/*
 * A query with no inputs besides optional query options; it asks for the number of users as a
 * long.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUsersCount
{
    internal class GetUsersCountRequest : BaseQuery<long>
    {
        public GetUsersCountRequest(QueryOptions options = null) : base(options)
        {
        }
    }
}
