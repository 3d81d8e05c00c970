using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ValidateUserPassword;

/// <summary>
/// Request to validate a user's password.
/// </summary>
internal class ValidateUserPasswordRequest : BaseQuery<bool>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ValidateUserPasswordRequest"/> class.
    /// </summary>
    /// <param name="email">The user's email address.</param>
    /// <param name="password">The password to validate.</param>
    /// <param name="options">Optional query options.</param>
    public ValidateUserPasswordRequest(string email, string password, QueryOptions? options = default) : base(options)
    {
        // The Required and e-mail format attributes reject bad input; the password is marked so it
        // is kept out of logs.
        Email = email;
        Password = password;
    }

    /// <summary>
    /// Gets the user's email address.
    /// </summary>
    [Display(
        ResourceType = typeof(IdentityResource),
        Name = nameof(IdentityResource.User_Email))]
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    [ValidateEmail(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Invalid))]
    public string Email { get; }

    /// <summary>
    /// Gets the password to validate.
    /// </summary>
    [Display(
        ResourceType = typeof(IdentityResource),
        Name = nameof(IdentityResource.User_Password))]
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    [DoNotLog]
    public string Password { get; }
}
