/*
 * Registers the AutoMapper maps from User, Account and Otp domain objects to their DTOs, mostly by
 * matching property names.
 */
using AutoMapper;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Contracts.Dtos;


namespace SeldeLia.DevKit.Identity.Infrastructure
{
    internal class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<User, GetUserDto>();
            CreateMap<User, GetUserContractDto>();
            CreateMap<User, GetOperatorDto>();
            // IsLockedOut has no matching source property, so it is computed by calling
            // IsLocked(). LastLoginTime is converted to the server's local time zone before it
            // reaches the DTO.
            CreateMap<Account, GetAccountDto>()
                .ForMember(dest => dest.IsLockedOut, opt => opt.MapFrom(src => src.IsLocked()))
                .ForMember(dest => dest.LastLoginTime, opt => opt.MapFrom(src => src.LastLoginTime.ToLocalTime()));
            CreateMap<Otp, GetOtpDto>();
        }
    }
}
