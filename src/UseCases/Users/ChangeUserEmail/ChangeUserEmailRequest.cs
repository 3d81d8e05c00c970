/*
 * Carries the new email address for a change-email command. The attributes on Email supply its
 * localized display name, a required check and an email format check, with error messages taken
 * from the shared core resources.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserEmail
{
    internal class ChangeUserEmailRequest : BaseCommand
    {
        public ChangeUserEmailRequest(string email)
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
