// Stand-in for ABP's Volo.Abp.Users current user (a sign-in service, not served here): the Guid of
// the NameIdentifier claim of Thread.CurrentPrincipal, or null without one.
using System;
using System.Security.Claims;
using System.Threading;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    public class CurrentUser : ICurrentUser, ITransientDependency
    {
        public Guid? Id => Guid.TryParse((Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
    }
}
