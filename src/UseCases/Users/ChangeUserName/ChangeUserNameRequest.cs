/*
 * Carries the new display name for a change-name command. Name is required and labelled through
 * the identity resources, and no format rule is applied to it.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserName
{
    internal class ChangeUserNameRequest : BaseCommand
    {
        public ChangeUserNameRequest(string name)
        {
            Name = name;
        }

        [Display(Name = nameof(IdentityResource.Name), ResourceType = typeof(IdentityResource))]
        [Required(ErrorMessageResourceName = nameof(CoreResource.Required),
            ErrorMessageResourceType = typeof(CoreResource))]
        public string Name { get; }
    }
}
