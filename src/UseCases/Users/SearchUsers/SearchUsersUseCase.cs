/*
 * Runs a paged user search. One repository call fetches the requested page; a second call counts
 * the matches using the same type, filter, term and date window, but without paging or sort. Both
 * calls fix the user type to UserType.User and pass an empty string as the third argument. Each
 * mapped user then gets its paid order count and active subscription flag from the order and
 * subscription accessors.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Users;
using Microsoft.Extensions.Logging;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.SearchUsers
{
    internal class SearchUsersUseCase : BaseQueryHandler,
        IRequestHandler<SearchUsersRequest, SearchOutputDto<GetUserDto>>
    {
        private readonly IUserRepository _userRepository;
        private readonly IOrderAccessorService _orderAccessorService;
        private readonly ISubscriptionAccessorService _subscriptionAccessorService;

        public SearchUsersUseCase(IUserRepository userRepository,
            IMapper mapper,
            ILogger<SearchUsersUseCase> logger,
            IOrderAccessorService orderAccessorService,
            ISubscriptionAccessorService subscriptionAccessorService) : base(mapper, logger)
        {
            _userRepository = userRepository;
            _orderAccessorService = orderAccessorService;
            _subscriptionAccessorService = subscriptionAccessorService;
        }

        public async Task<SearchOutputDto<GetUserDto>> Handle(SearchUsersRequest request,
            CancellationToken cancellationToken)
        {
            // The page number and page size go to the repository unchanged, and no bounds are
            // applied here.
            var users = (await _userRepository.SearchAsync(UserType.User,
                request.Filter, "",
                request.Term, request.PageNumber,
                request.RecordsPerPage, request.SortOrder,
                request.FromDateTime,
                request.ToDateTime));

            // The count takes neither paging nor sort arguments, so TotalRecords covers every
            // match rather than only the returned page.
            var totalRecords = await _userRepository.CountAsync(UserType.User, request.Filter, "",
                request.Term,
                request.FromDateTime,
                request.ToDateTime);

            // AutoMapper builds the mapped sequence as a list, so the changes made in the loop
            // below stay on the same objects that are returned in Items.
            var usersDto = _mapper.Map<IEnumerable<GetUserDto>>(users);

            // This makes two awaited calls per user, one after another, so a page of 20 users
            // makes 40 sequential accessor calls.
            foreach (var user in usersDto)
            {
                user.OrdersCount = await _orderAccessorService.PaidOrdersCountByUserId(user.Id);
                user.HasAnyActiveSubscription = await _subscriptionAccessorService.UserHasAnyActiveSubscription(user.Id);
            }

            return new SearchOutputDto<GetUserDto>()
            {
                TotalRecords = totalRecords,
                Items = usersDto
            };
        }
    }
}
