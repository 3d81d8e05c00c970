/*
 * Carries the email address to confirm. The use case finds the user by this address rather than by
 * the signed-in user; the attributes require the address and check its format.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserEmail
{
    internal class ConfirmUserEmailRequest : BaseCommand
    {
        public ConfirmUserEmailRequest(string email)
        {
            Email = email;
        }

        [Display(Name = nameof(IdentityResource.User_Email), ResourceType = typeof(IdentityResource))]
        [Required(ErrorMessageResourceName = nameof(CoreResource.Required),
            ErrorMessageResourceType = typeof(CoreResource))]
        [ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid),
            ErrorMessageResourceType = typeof(CoreResource))]
        public string Email { get; }
    }
}
