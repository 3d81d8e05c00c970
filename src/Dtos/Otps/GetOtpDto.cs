/*
 * Carries the owner's id, the contact value and the type of a stored one-time password.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.Dtos.Otps
{
    public class GetOtpDto : GetEntityDto
    {
        public string UserId { get; set; }
        public string Contact { get; set; }
        public OtpType Type { get; set; }
    }
}
