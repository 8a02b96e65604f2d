// Stand-in for the SERP framework, which no registry serves: the application repository, answering from
// the applications handed to its constructor.
using SERP.ApplicationMng.Entities;

namespace SERP.ApplicationMng.Business;

public interface IApplicationRepository
{
    Task<IEnumerable<SystemApplication>> ListAllAsync();
    Task<IEnumerable<SystemApplication>> ListByIdsAsync(IEnumerable<Guid> ids);
}

public class InMemoryApplicationRepository : IApplicationRepository
{
    private readonly List<SystemApplication> _applications;

    public InMemoryApplicationRepository(IEnumerable<SystemApplication> applications)
    {
        _applications = applications.ToList();
    }

    public Task<IEnumerable<SystemApplication>> ListAllAsync() => Task.FromResult<IEnumerable<SystemApplication>>(_applications);

    public Task<IEnumerable<SystemApplication>> ListByIdsAsync(IEnumerable<Guid> ids) =>
        Task.FromResult<IEnumerable<SystemApplication>>(_applications.Where(x => ids.Contains(x.Id)).ToList());
}
