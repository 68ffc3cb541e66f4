/*
 * Stand-in for ServiceStack.Redis's IRedisClient, which no registry here serves: only the sorted-set
 * members that this library calls. RedisClient implements it on StackExchange.Redis.
 */
using System.Collections.Generic;
using ServiceStack.CacheAccess;

namespace ServiceStack.Redis
{
    /// <summary>
    /// Sorted-set commands of a Redis client. A set is named by setId, a member by value.
    /// </summary>
    public interface IRedisClient : ICacheClient
    {
        /// <summary>
        /// Keys that match the glob-style pattern
        /// </summary>
        List<string> SearchKeys(string pattern);

        void RemoveAll(IEnumerable<string> keys);

        bool SortedSetContainsItem(string setId, string value);

        /// <summary>
        /// Adds the member, or replaces its score when it is there
        /// </summary>
        bool AddItemToSortedSet(string setId, string value, double score);

        /// <summary>
        /// Adds incrementBy to the member's score and returns the new score
        /// </summary>
        double IncrementItemInSortedSet(string setId, string value, double incrementBy);

        bool RemoveItemFromSortedSet(string setId, string value);

        /// <summary>
        /// The member's score, or NaN when it is not in the set
        /// </summary>
        double GetItemScoreInSortedSet(string setId, string value);

        /// <summary>
        /// Zero-based rank with the highest score first, or -1 when the member is not in the set
        /// </summary>
        long GetItemIndexInSortedSetDesc(string setId, string value);

        /// <summary>
        /// Members from rank fromRank to toRank, both included, highest score first
        /// </summary>
        IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank);

        IList<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank);

        /// <summary>
        /// Every member with its score, lowest score first
        /// </summary>
        IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId);

        long GetSortedSetCount(string setId);

        /// <summary>
        /// Stores the members found in every set of setIds under intoSetId, scores summed, and
        /// returns their number
        /// </summary>
        long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds);
    }
}
