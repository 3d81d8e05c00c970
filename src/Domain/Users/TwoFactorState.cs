/*
 * States of the two-factor flow: none, code awaiting sending, code awaiting verification.
 */
namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public enum TwoFactorState
    {
        None,
        CodeSendingPending,
        CodeVerificationPending,
    }
}
