/*
 * Answers the user-count query by returning the repository's count unchanged. The request's
 * options play no part in the call.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Domain.Users;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUsersCount
{
    internal class GetUsersCountUseCase : BaseQueryHandler, IRequestHandler<GetUsersCountRequest, long>
    {
        private readonly IUserRepository _userRepository;

        public GetUsersCountUseCase(IMapper mapper,
            IUserRepository userRepository,
            ILogger<GetUsersCountUseCase> logger)
            : base(mapper, logger)
        {
            _userRepository = userRepository;
        }

        public async Task<long> Handle(GetUsersCountRequest request, CancellationToken cancellationToken)
        {
            // No user type or filter is passed here, whereas the search handler restricts its
            // count to UserType.User.
            return await _userRepository.GetUsersCount();
        }
    }
}
