/*
 * A query for one user by id that yields a GetUserDto. Its options default to null and are passed
 * to the base query.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Users;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUserById
{
    internal class GetUserByIdRequest : BaseQuery<GetUserDto>
    {
        public GetUserByIdRequest(string id, QueryOptions options = null) : base(options)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
