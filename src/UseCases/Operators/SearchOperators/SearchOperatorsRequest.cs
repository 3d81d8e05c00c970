using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.SearchOperators;

/// <summary>
/// Request to search for operators (staff).
/// </summary>
internal class SearchOperatorsRequest : BaseQuery<SearchOutputDto<GetOperatorDto>>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SearchOperatorsRequest"/> class.
    /// </summary>
    /// <param name="roleName">The role name filter.</param>
    /// <param name="term">The search term.</param>
    /// <param name="pageNumber">The page number.</param>
    /// <param name="recordsPerPage">The number of records per page.</param>
    /// <param name="sortOrder">The sort order.</param>
    /// <param name="fromDateTime">Optional start date for date range filtering.</param>
    /// <param name="toDateTime">Optional end date for date range filtering.</param>
    /// <param name="options">Optional query options.</param>
    public SearchOperatorsRequest(string roleName,
        string term,
        int pageNumber,
        int recordsPerPage,
        SortOrder sortOrder,
        DateTime? fromDateTime,
        DateTime? toDateTime,
        QueryOptions? options = default ) : base(options)
    {
        // Filters are passed to the repository unchanged; their meaning for empty or null values
        // is decided there.
        RoleName = roleName;
        Term = term;
        RecordsPerPage = recordsPerPage;
        PageNumber = pageNumber;
        SortOrder = sortOrder;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    /// <summary>
    /// Gets the sort order.
    /// </summary>
    public SortOrder SortOrder { get; }

    /// <summary>
    /// Gets the role name filter.
    /// </summary>
    public string RoleName { get; }

    /// <summary>
    /// Gets the search term.
    /// </summary>
    public string Term { get; }

    /// <summary>
    /// Gets the number of records per page.
    /// </summary>
    public int RecordsPerPage { get; }

    /// <summary>
    /// Gets the page number.
    /// </summary>
    public int PageNumber { get; }

    /// <summary>
    /// Gets the optional start date for date range filtering.
    /// </summary>
    public DateTime? FromDateTime { get; }

    /// <summary>
    /// Gets the optional end date for date range filtering.
    /// </summary>
    public DateTime? ToDateTime { get; }
}
