/*
 * Stand-in for ServiceStack's ICacheClient, which no registry here serves for .NET 10: only the
 * member that this library calls. RedisClient implements it.
 */
namespace ServiceStack.CacheAccess
{
    /// <summary>
    /// A cache whose entries are removed by key
    /// </summary>
    public interface ICacheClient
    {
        /// <summary>
        /// Deletes the key; true when it existed
        /// </summary>
        bool Remove(string key);
    }
}
