/*
 * Answers whether an email is registered by loading the user with that address and reporting
 * whether one came back.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Domain.Users;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.IsEmailRegistered
{
    internal class IsEmailRegisteredUseCase : BaseQueryHandler,
        IRequestHandler<IsEmailRegisteredRequest, bool>
    {
        private readonly IUserRepository _userRepository;

        public IsEmailRegisteredUseCase(IMapper mapper,
            IUserRepository userRepository,
            ILogger<IsEmailRegisteredUseCase> logger) : base(mapper, logger)
        {
            _userRepository = userRepository;
        }

        public async Task<bool> Handle(IsEmailRegisteredRequest request, CancellationToken cancellationToken)
        {
            var entity = await _userRepository.GetByEmailAsync(request.Email);
            // Unlike the get-by-email handler, a missing user gives false here instead of
            // throwing.
            return entity != null;
        }
    }
}
