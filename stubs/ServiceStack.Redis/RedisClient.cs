/*
 * Stand-in for ServiceStack.Redis's RedisClient, which no registry here serves: it connects to a
 * real Redis server and hands each call on to StackExchange.Redis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StackExchange.Redis;

namespace ServiceStack.Redis
{
    /// <summary>
    /// Client of the Redis server at host and port, on its default database
    /// </summary>
    public class RedisClient : IRedisClient, IDisposable
    {
        private readonly ConnectionMultiplexer connection;
        private readonly IDatabase database;

        public RedisClient(string host, int port)
        {
            // Connects at once, so a server that cannot be reached throws here, while
            // ServiceStack's RedisClient opens its socket only on the first command.
            connection = ConnectionMultiplexer.Connect($"{host}:{port}");
            database = connection.GetDatabase();
        }

        public bool Remove(string key) => database.KeyDelete(key);

        public List<string> SearchKeys(string pattern)
            => connection.GetServer(connection.GetEndPoints()[0]).Keys(pattern: pattern).Select(x => (string)x).ToList();

        public void RemoveAll(IEnumerable<string> keys) => database.KeyDelete(keys.Select(x => (RedisKey)x).ToArray());

        public bool SortedSetContainsItem(string setId, string value) => database.SortedSetScore(setId, value).HasValue;

        public bool AddItemToSortedSet(string setId, string value, double score) => database.SortedSetAdd(setId, value, score);

        public double IncrementItemInSortedSet(string setId, string value, double incrementBy)
            => database.SortedSetIncrement(setId, value, incrementBy);

        public bool RemoveItemFromSortedSet(string setId, string value) => database.SortedSetRemove(setId, value);

        public double GetItemScoreInSortedSet(string setId, string value) => database.SortedSetScore(setId, value) ?? double.NaN;

        public long GetItemIndexInSortedSetDesc(string setId, string value)
            => database.SortedSetRank(setId, value, Order.Descending) ?? -1;

        public IDictionary<string, double> GetRangeWithScoresFromSortedSetDesc(string setId, int fromRank, int toRank)
            => ToDictionary(database.SortedSetRangeByRankWithScores(setId, fromRank, toRank, Order.Descending));

        public IList<string> GetRangeFromSortedSetDesc(string setId, int fromRank, int toRank)
            => database.SortedSetRangeByRank(setId, fromRank, toRank, Order.Descending).ToStringArray();

        public IDictionary<string, double> GetAllWithScoresFromSortedSet(string setId)
            => ToDictionary(database.SortedSetRangeByRankWithScores(setId));

        public long GetSortedSetCount(string setId) => database.SortedSetLength(setId);

        public long StoreIntersectFromSortedSets(string intoSetId, params string[] setIds)
            => database.SortedSetCombineAndStore(SetOperation.Intersect, intoSetId, setIds.Select(x => (RedisKey)x).ToArray());

        public void Dispose() => connection.Dispose();

        /// <summary>
        /// Keeps the order that Redis gave the entries in
        /// </summary>
        private static IDictionary<string, double> ToDictionary(SortedSetEntry[] entries)
            => new OrderedDictionary<string, double>(entries.Select(x => KeyValuePair.Create((string)x.Element, x.Score)));
    }
}
