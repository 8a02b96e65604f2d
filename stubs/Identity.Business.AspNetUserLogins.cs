// Stand-in for the SERP framework, which no registry serves: no member is called.
namespace SERP.Identity.Business.AspNetUserLogins;

public interface IAspNetUserLoginRepository
{
}
