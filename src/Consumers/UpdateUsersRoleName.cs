/*
 * Handles a RoleNameChanged notification by passing its old and new role names, in that order, to
 * UpdateOperatorsRoleName on the internal operator service.
 */
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Identity.Services.Operators;
using MediatR;

namespace SeldeLia.DevKit.Identity.Consumers
{
    internal class UpdateUsersRoleName : INotificationHandler<RoleNameChanged>
    {
        private readonly IInternalOperatorService _operatorService;

        public UpdateUsersRoleName(IInternalOperatorService operatorService)
        {
            _operatorService = operatorService;
        }

        public async Task Handle(RoleNameChanged request, CancellationToken cancellationToken)
        {
            await _operatorService.UpdateOperatorsRoleName(request.OldName, request.NewName);
        }
    }
}
