/*
 * Wraps a user's leaderboard in one sorted set of the key-value store, with the member being the
 * user id as text and the member's score being the rating. Every method reads baseRating.Key, so
 * all calls for one BaseRating touch the same set. AddOrUpdateRating picks the write rule from
 * baseRating.Type: keep the lowest, keep the highest, or add to a running total. Reads give the
 * zero-based rank with the highest score first, the score, descending ranges, all entries, or the
 * member count. CleanRating deletes the whole set, and IntersectRating writes the members common
 * to several sets into the target set.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obravel.Redis.Rating.Base.Structs;
using Obravel.Redis.Rating.Models;

namespace Obravel.Redis.Rating
{
    /// <summary>
    /// Methods that take the BaseRating of one board: user writes, reads, clean and intersect
    /// </summary>
    public static partial class RedisRatingExt
    {
        /// <summary>
        /// Increase rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <param name="incrementBy"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double IncreaseRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId, double incrementBy,
            double defaultValue)
        {
            // A member that is not yet in the set is seeded with defaultValue first, so the
            // increment starts from that base instead of from zero. For example, defaultValue 100
            // and incrementBy 5 give 105 on the first call and 110 on the next.
            if (!redisClient.SortedSetContainsItem(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture)))
            {
                redisClient.AddItemToSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture), defaultValue);
            }
            // Returns the new score after the increment is applied.
            return redisClient.IncrementItemInSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture), incrementBy);
        }

        /// <summary>
        /// Set max rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public static double SetMaxRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId, double score)
        {
            // Adding an existing member to a sorted set replaces its score, so the current score
            // is read first and only beaten scores are written. For example, with 40 stored, a
            // score of 55 replaces it but a score of 30 leaves 40.
            if (redisClient.SortedSetContainsItem(baseRating.Key, userId.ToString()))
            {
                var last = GetRatingScore(redisClient, baseRating, userId);
                if (score > last)
                {
                    redisClient.AddItemToSortedSet(baseRating.Key, userId.ToString(), score);
                }
            }
            else
            {
                redisClient.AddItemToSortedSet(baseRating.Key, userId.ToString(), score);
            }

            // The score is read again so the caller gets the kept score, whether or not it
            // changed.
            return GetRatingScore(redisClient, baseRating, userId);
        }

        /// <summary>
        /// Set min rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <param name="score"></param>
        /// <returns></returns>
        public static double SetMinRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId, double score)
        {
            // Mirrors SetMaxRating with the comparison reversed. For example, with 40 stored, a
            // score of 30 replaces it but a score of 55 leaves 40.
            if (redisClient.SortedSetContainsItem(baseRating.Key, userId.ToString()))
            {
                var last = GetRatingScore(redisClient, baseRating, userId);
                if (score < last)
                {
                    redisClient.AddItemToSortedSet(baseRating.Key, userId.ToString(), score);
                }
            }
            else
            {
                redisClient.AddItemToSortedSet(baseRating.Key, userId.ToString(), score);
            }
            return GetRatingScore(redisClient, baseRating, userId);
        }

        /// <summary>
        /// Get Rating rank 
        /// The rank is the zero-based position in descending score order, so the top player gets 0.
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static long GetRatingRank(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId)
        {
            // The rank is the zero-based position with scores sorted from high to low, so the best
            // score has rank 0.
            return redisClient.GetItemIndexInSortedSetDesc(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Get Rating score
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static double GetRatingScore(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId)
        {
            return redisClient.GetItemScoreInSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Get Rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static RatingRankScore GetRatingRankScore(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, long userId)
        {
            // The score is cut down to an int, so 12.9 becomes 12.
            var result = new RatingRankScore
            {
                Score = (int)redisClient.GetItemScoreInSortedSet(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture)),
                Rank = -1
            };
            // Rank is looked up only when the cut-down score is above zero. A score of 0.5 becomes
            // 0, so Rank stays -1, as for a user who is not on the board.
            if (result.Score > 0)
            {
                result.Rank = (int)redisClient.GetItemIndexInSortedSetDesc(baseRating.Key, userId.ToString(CultureInfo.InvariantCulture));
            }
            return result;
        }

        /// <summary>
        /// Get Rating Top by range
        /// fromRank and toRank are zero-based positions in descending order, and both ends are
        /// included, so 0 to 9 gives the top ten with their scores.
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="fromRank"></param>
        /// <param name="toRank"></param>
        /// <returns></returns>
        public static IDictionary<string, double> GetRatingTopWithScore(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, int fromRank, int toRank)
        {
            // fromRank and toRank are zero-based positions from the highest score, and both ends
            // are included. For example, 0 and 9 return the top ten members with their scores.
            return redisClient.GetRangeWithScoresFromSortedSetDesc(baseRating.Key, fromRank, toRank);
        }

        /// <summary>
        /// Get Rating Top by range
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="fromRank"></param>
        /// <param name="toRank"></param>
        /// <returns></returns>
        public static IList<string> GetRatingTop(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, int fromRank, int toRank)
        {
            // Returns the same descending range as GetRatingTopWithScore, but only the user ids.
            return redisClient.GetRangeFromSortedSetDesc(baseRating.Key, fromRank, toRank);
        }

        /// <summary>
        /// Get Rating Tops
        /// This returns every member of the board with its score, with no range limit.
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <returns></returns>
        public static IDictionary<string, double> GetRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating)
        {
            // Returns every member with its score, in ascending score order.
            return redisClient.GetAllWithScoresFromSortedSet(baseRating.Key);
        }

        /// <summary>
        /// Get amount of member in rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <returns></returns>
        public static long GetRatingCount(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating)
        {
            // A rating key that does not exist gives a count of 0.
            return redisClient.GetSortedSetCount(baseRating.Key);
        }

        /// <summary>
        /// Remove rating
        /// The whole key is deleted, so the board loses all its players at once.
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        public static void CleanRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating)
        {
            // Deletes the whole key, so every member and score in this rating is gone.
            redisClient.Remove(baseRating.Key);
        }

        /// <summary>
        /// Intersect rating
        /// The keys of the given boards are passed to StoreIntersectFromSortedSets, and the result is
        /// written under baseRating's key.
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="baseRating"></param>
        /// <param name="sets"></param>
        public static void IntersectRating(this ServiceStack.Redis.IRedisClient redisClient, BaseRating baseRating, params BaseRating[] sets)
        {
            // Passes on only the keys of the source ratings. The target rating's key receives the
            // result.
            IntersectRating(redisClient, baseRating.Key, sets.Select(x => x.Key).ToArray());
        }
        /// <summary>
        /// Intersect rating
        /// </summary>
        /// <param name="redisClient"></param>
        /// <param name="intoSetId"></param>
        /// <param name="setIds"></param>
        private static void IntersectRating(this ServiceStack.Redis.IRedisClient redisClient, string intoSetId, params string[] setIds)
        {
            // The stored result holds only the members found in every source set, and it replaces
            // whatever the target key held. By default the scores are summed: a user with 3 in one
            // set and 4 in the other gets 7.
            redisClient.StoreIntersectFromSortedSets(intoSetId, setIds);
        }
    }
}
