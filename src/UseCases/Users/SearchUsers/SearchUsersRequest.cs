/*
 * Carries the inputs of a user search: a free-text term, paging by page number and page size, a
 * sort order, an optional date window given by FromDateTime and ToDateTime, and an optional
 * UserFilter. Every value is stored exactly as passed, and no range or order checks are made here.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Helpers;
using MediatR;

namespace SeldeLia.DevKit.Identity.UseCases.Users.SearchUsers
{
    internal class SearchUsersRequest : BaseQuery<SearchOutputDto<GetUserDto>>
    {
        public SearchUsersRequest(string term, int pageNumber, int recordsPerPage, SortOrder sortOrder,
            DateTime? fromDateTime, DateTime? toDateTime, UserFilter? filter, QueryOptions options = null) : base(options)
        {
            Term = term;
            RecordsPerPage = recordsPerPage;
            PageNumber = pageNumber;
            SortOrder = sortOrder;
            FromDateTime = fromDateTime;
            ToDateTime = toDateTime;
            Filter = filter;
        }

        /// <summary>
        /// A null filter is passed through to the repository as it is.
        /// </summary>
        public UserFilter? Filter { get; } 

        public SortOrder SortOrder { get; }
        public string Term { get; }

        public int RecordsPerPage { get; }

        public int PageNumber { get; }

        public DateTime? FromDateTime { get; }

        public DateTime? ToDateTime { get; }
    }
}
