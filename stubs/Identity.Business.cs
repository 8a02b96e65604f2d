// Stand-in for the SERP framework, which no registry serves: user save and delete hooks (nothing calls a member).
namespace SERP.Identity.Business;

public interface IUserBeforeSaveInterceptor
{
}

public interface IUserAfterDeletedInterceptor
{
}

public interface IUserAfterSavedInterceptor
{
}
