// Stand-in for the SERP framework, which no registry serves: the cache service over IMemoryCache.
using Microsoft.Extensions.Caching.Memory;

namespace SERP.Framework.Cache;

public interface ICacheService
{
    Task Set<T>(string key, T value);
    Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
    void Remove(string key);
}

public class MemoryCacheService : ICacheService
{
    private readonly IMemoryCache _memoryCache;

    public MemoryCacheService(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    public Task Set<T>(string key, T value)
    {
        _memoryCache.Set(key, value);
        return Task.CompletedTask;
    }

    public Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory) => _memoryCache.GetOrCreateAsync(key, _ => factory());

    public void Remove(string key) => _memoryCache.Remove(key);
}
