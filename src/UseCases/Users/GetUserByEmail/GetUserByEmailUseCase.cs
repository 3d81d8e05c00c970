/*
 * Answers the get-user-by-email query. It loads the user by address and maps the entity to a
 * GetUserDto. It then overwrites two fields with values from other services: the paid order count
 * from the order accessor and the active subscription flag from the subscription accessor.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUserByEmail
{
    internal class GetUserByEmailUseCase : BaseQueryHandler, IRequestHandler<GetUserByEmailRequest, GetUserDto>
    {
        private readonly IUserRepository _userRepository;
        private readonly IOrderAccessorService _orderAccessorService;
        private readonly ISubscriptionAccessorService _subscriptionAccessorService;

        public GetUserByEmailUseCase(IMapper mapper,
            IUserRepository userRepository,
            ILogger<GetUserByEmailUseCase> logger,
            IOrderAccessorService orderAccessorService,
            ISubscriptionAccessorService subscriptionAccessorService) : base(mapper, logger)
        {
            _userRepository = userRepository;
            _orderAccessorService = orderAccessorService;
            _subscriptionAccessorService = subscriptionAccessorService;
        }

        public async Task<GetUserDto> Handle(GetUserByEmailRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByEmailAsync(request.Email);

            // An unknown email throws instead of returning null, so callers must expect an
            // exception for a missing user.
            if (user == null) throw AuthorizationExceptions.UserNotFound(request.Email);

            var userDto = _mapper.Map<GetUserDto>(user);


            // Both lookups are keyed by the stored user's id and are awaited one after the other;
            // a failure in either fails the whole query.
            userDto.OrdersCount = await _orderAccessorService.PaidOrdersCountByUserId(user.Id);
            userDto.HasAnyActiveSubscription = await _subscriptionAccessorService.UserHasAnyActiveSubscription(user.Id);

            return userDto;
        }
    }
}
