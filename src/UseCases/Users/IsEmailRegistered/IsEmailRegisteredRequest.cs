/*
 * A query asking whether an email address belongs to a stored user. It answers with a bool and
 * takes optional query options.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.IsEmailRegistered
{
    internal class IsEmailRegisteredRequest : BaseQuery<bool>
    {
        public IsEmailRegisteredRequest(string email, QueryOptions options = null) : base(options)
        {
            Email = email;
        }

        public string Email { get; }
    }
}
