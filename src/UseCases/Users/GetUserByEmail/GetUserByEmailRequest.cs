/*
 * A query for one user by email address that yields a GetUserDto. Its options default to null and
 * are passed straight to the base query.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Users;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUserByEmail
{
    internal class GetUserByEmailRequest : BaseQuery<GetUserDto>
    {
        public GetUserByEmailRequest(string email, QueryOptions options = null) : base(options)
        {
            Email = email;
        }

        public string Email { get; }
    }
}
