using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Identity.Resources;
using CoreResource = SeldeLia.DevKit.Core.Resources.CoreResource;

namespace SeldeLia.DevKit.Identity.Exceptions
{
    /// <summary>
    /// Localized errors of the use cases: what was looked for and not found, and the self-ban rule.
    /// The entity name resolves from IdentityResource and the searched value is put in as given.
    /// </summary>
    internal static class AuthorizationExceptions
    {
        public static DomainException UserNotFound(string idOrContact)
        {
            return NotFound(IdentityResource.User, idOrContact);
        }

        public static DomainException OperatorNotFound(string id)
        {
            return NotFound(IdentityResource.Operator, id);
        }

        public static DomainException RoleNotFound(string name)
        {
            return NotFound(IdentityResource.Role, name);
        }

        public static DomainException OtpNotFound(string id)
        {
            return NotFound(IdentityResource.User_Otp, id);
        }

        public static DomainException SelfBanIsNotAllowed()
        {
            return new DomainException("Self_Ban_Is_Not_Allowed", typeof(IdentityResource));
        }

        private static DomainException NotFound(string entity, string value)
        {
            return new DomainException("Not_Found", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(entity, typeof(IdentityResource)),
                MessagePlaceholder.CreatePlainText(value)
            });
        }
    }
}
