/*
 * Carries the mobile number to confirm. The use case finds the user by this number rather than by
 * the signed-in user; the attributes require the number and check its format.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ConfirmUserMobile
{
    internal class ConfirmUserMobileRequest : BaseCommand
    {
        public ConfirmUserMobileRequest(string mobile)
        {
            Mobile = mobile;
        }

        [Display(Name = nameof(IdentityResource.User_Mobile), ResourceType = typeof(IdentityResource))]
        [Required(ErrorMessageResourceName = nameof(CoreResource.Required),
            ErrorMessageResourceType = typeof(CoreResource))]
        [ValidateMobile(ErrorMessageResourceName = nameof(CoreResource.Invalid),
            ErrorMessageResourceType = typeof(CoreResource))]
        public string Mobile { get; }
    }
}
