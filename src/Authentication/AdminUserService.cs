/*
 * Extends the identity UserService with its own username lookup. The constructor passes every
 * dependency unchanged to the base class and also keeps the user repository for itself. The
 * override of FindByUsernameAsync then sends the application id and username straight to that
 * repository's FindUserByUsernameAsync.
 */
using SERP.Identity._2FA;
using SERP.Identity.Business;
using SERP.Identity.Business.AspNetUserLogins;
using SERP.Identity.Business.Services;
using SERP.Identity.DB.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Narwhal.Fe.InfrastructureMvc.Business.Authentication;

public class AdminUserService : UserService
{
    /// <summary>
    /// This is the same instance given to the base constructor, so the override and the inherited
    /// members query one repository.
    /// </summary>
    private readonly IUserRepository _userRepository;

    public AdminUserService(IUserRepository userRepository,
        IUserMapRoleService userMapRoleService,
        IUserAppService userAppService,
        IAspNetUserLoginRepository aspNetUserLoginRepository,
        ITwoFactorAuthenticationResolver twoFactorAuthenticationResolver,
        IEnumerable<IUserBeforeSaveInterceptor> userBeforeSaveInterceptors,
        IEnumerable<IUserAfterDeletedInterceptor> userAfterDeletedInterceptors,
        IEnumerable<IUserAfterSavedInterceptor> userAfterSavedInterceptors,
        IConfiguration configuration,
        ILogger<UserService> logger)
        : base(userRepository, userMapRoleService, userAppService,
            aspNetUserLoginRepository,
            twoFactorAuthenticationResolver,
            userBeforeSaveInterceptors,
            userAfterDeletedInterceptors,
            userAfterSavedInterceptors,
            configuration, logger)
    {
        _userRepository = userRepository;
    }
    /// <summary>
    /// Returns the repository's result unchanged. No extra checks or interceptors run in this
    /// method, even when no user matches.
    /// </summary>
    public async override Task<IdmUser> FindByUsernameAsync(Guid applicationId, string username)
    {
        return await _userRepository.FindUserByUsernameAsync(applicationId, username);
    }
}
