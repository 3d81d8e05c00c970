/*
 * Names by email the account to unlock; the parameterless constructor leaves Email null.
 */
using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Identity.UseCases.Account.UnlockUser;

internal class UnlockUserRequest : BaseCommand
{
  public UnlockUserRequest() { }

  public UnlockUserRequest(string email)
  {
    Email = email;
  }

  public string Email { get; }
}
