using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.GetOperator;

/// <summary>
/// Request to retrieve an operator (staff) by its unique identifier.
/// </summary>
internal class GetOperatorRequest : BaseQuery<GetOperatorDto>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetOperatorRequest"/> class.
    /// </summary>
    /// <param name="id">The operator's unique identifier.</param>
    /// <param name="options">Optional query options.</param>
    public GetOperatorRequest(string id, QueryOptions? options = default) : base(options)
    {
        // The identifier alone is kept; the handler checks that it belongs to an operator.
        Id = id;
    }

    /// <summary>
    /// Gets the operator's unique identifier.
    /// </summary>
    public string Id { get; }
} 
