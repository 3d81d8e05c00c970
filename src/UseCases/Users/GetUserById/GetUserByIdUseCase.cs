/*
 * Answers the get-user-by-id query. It loads the user and maps the entity to a GetUserDto. It then
 * sets the paid order count and the active subscription flag from the order and subscription
 * accessors, which are called one after the other.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Exceptions;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.GetUserById
{
    internal class GetUserByIdUseCase : BaseQueryHandler, IRequestHandler<GetUserByIdRequest, GetUserDto>
    {
        private readonly IUserRepository _userRepository;
        private readonly IOrderAccessorService _orderAccessorService;
        private readonly ISubscriptionAccessorService _subscriptionAccessorService;

        public GetUserByIdUseCase(IMapper mapper,
            IUserRepository userRepository,
            ILogger<GetUserByIdUseCase> logger,
            IOrderAccessorService orderAccessorService,
            ISubscriptionAccessorService subscriptionAccessorService) : base(mapper, logger)
        {
            _userRepository = userRepository;
            _orderAccessorService = orderAccessorService;
            _subscriptionAccessorService = subscriptionAccessorService;
        }

        public async Task<GetUserDto> Handle(GetUserByIdRequest request, CancellationToken cancellationToken)
        {
            var user = await _userRepository.GetByIdAsync(request.Id);

            // An unknown id throws with that id, rather than returning null.
            if (user == null) throw AuthorizationExceptions.UserNotFound(request.Id);


            var userDto = _mapper.Map<GetUserDto>(user);

            // The stored user's id, not the request id, is used for the two enrichment lookups,
            // which are awaited in sequence.
            userDto.OrdersCount = await _orderAccessorService.PaidOrdersCountByUserId(user.Id);
            userDto.HasAnyActiveSubscription = await _subscriptionAccessorService.UserHasAnyActiveSubscription(user.Id);

            return userDto;
        }
    }
}
