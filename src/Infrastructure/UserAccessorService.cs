/*
 * Exposes user lookups and registration to other modules through IUserAccessorService, reading
 * users from the repository and mapping them to contract DTOs. Lookups come in two forms: one
 * throws a UserNotFound authorization exception when no user matches, while the IfExists form
 * returns an empty string for blank input or a missing user. Registration is passed on to
 * IUserService.
 */
using AutoMapper;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Exceptions;
using SeldeLia.DevKit.Identity.Services.Users;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Identity.Infrastructure
{
    internal class UserAccessorService : IUserAccessorService
    {
        private readonly IUserRepository _userRepository;
        private readonly IUserService _userService;
        private readonly IMapper _mapper;


        public UserAccessorService(IUserRepository userRepository, IUserService userService, IMapper mapper)
        {
            _userRepository = userRepository;
            _userService = userService;
            _mapper = mapper;
        }


        /// <summary>
        /// Returns null rather than throwing when the id matches no user; otherwise the user is
        /// mapped to the contract DTO.
        /// </summary>
        public async Task<GetUserContractDto?> GetUserById(string userId)
        {
            var user = await _userRepository.GetByIdAsync(userId);
            if (user == null) return null;

            return _mapper.Map<GetUserContractDto>(user);
        }


        /// <summary>
        /// Wraps the three values in a RegisterUserDto and returns the user service's result
        /// unchanged, so that service's rules still apply.
        /// </summary>
        public async Task<Result<CommandResult>> RegisterUser(string name, string email, string password)
        {
            var dto = new RegisterUserDto
            {
                Name = name,
                Email = email,
                Password = password
            };

            return await _userService.RegisterUser(dto);
        }


        /// <summary>
        /// The exception carries the id that was looked up.
        /// </summary>
        public async Task<string> GetEmailByUserId(string userId)
        {
            var user = await _userRepository.GetByIdAsync(userId);

            if (user == null)
            {
                throw AuthorizationExceptions.UserNotFound(userId);
            }

            return user.Email;
        }


        /// <summary>
        /// A blank id returns an empty string without querying the repository, so callers can treat
        /// an empty string as "no email".
        /// </summary>
        public async Task<string> GetEmailByUserIdIfExists(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return string.Empty;
            }

            var user = await _userRepository.GetByIdAsync(userId);

            if (user == null)
            {
                return string.Empty;
            }

            return user.Email;
        }


        /// <summary>
        /// Throws when no user has this exact email; the exception carries the email.
        /// </summary>
        public async Task<string> GetUserIdByEmail(string email)
        {
            var user = await _userRepository.GetByEmailAsync(email);

            if (user == null)
            {
                throw AuthorizationExceptions.UserNotFound(email);
            }

            return user.Id;
        }


        /// <summary>
        /// Same as GetUserIdByEmail, except that a blank email or a missing user gives an empty
        /// string instead of an exception.
        /// </summary>
        public async Task<string> GetUserIdByEmailIfExists(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return string.Empty;
            }

            var user = await _userRepository.GetByEmailAsync(email);

            if (user == null)
            {
                return string.Empty;
            }

            return user.Id;
        }


        public async Task<long> OperatorsCountByRole(string roleName)
        {
            return await _userRepository.CountByRoleAsync(roleName);
        }

    }
}
