/*
 * Tests of the rating extensions against the live redis-server that REDIS_HOST and REDIS_PORT name
 * (localhost and 6379 when unset). Each test writes boards of its own, under a new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obravel.Redis.Rating.Base.Enums;
using Obravel.Redis.Rating.Models;
using ServiceStack.Redis;
using Xunit;

namespace Obravel.Redis.Rating.Tests
{
    /// <summary>
    /// A board whose write rule is chosen per instance and whose key parts are added in a chain, so
    /// one test can build boards of any RatingType.
    /// </summary>
    public class TestRating : BaseRating
    {
        public TestRating(RatingType type)
        {
            Type = type;
        }

        /// <summary>
        /// Has no setter, so the rule given to the constructor stays fixed for the board's life.
        /// </summary>
        public override RatingType Type { get; }
        public override string Item => "test";

        public TestRating Append(object value)
        {
            AppendToKey(value);
            return this;
        }

        /// <summary>
        /// A string argument binds to this overload instead of the object one.
        /// </summary>
        public TestRating Append(string value)
        {
            AppendToKey(value);
            return this;
        }
    }

    public sealed class RedisRatingExtTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new class instance for each test, so each test opens its own connection,
        /// which Dispose closes.
        /// </summary>
        private readonly RedisClient redisClient = new RedisClient(
            Environment.GetEnvironmentVariable("REDIS_HOST") ?? "localhost",
            int.Parse(Environment.GetEnvironmentVariable("REDIS_PORT") ?? "6379"));

        public void Dispose() => redisClient.Dispose();

        /// <summary>
        /// A board under a new key where user i + 1 holds scores[i]
        /// </summary>
        private TestRating Board(RatingType type, params double[] scores)
        {
            // The new Guid gives each board a key that no other test or earlier run has used, so
            // boards start empty and never share members.
            var board = new TestRating(type).Append(Guid.NewGuid());
            for (var i = 0; i < scores.Length; i++)
            {
                // User ids start at 1, so Board(type, 10, 30, 20) leaves user 1 with 10, user 2
                // with 30 and user 3 with 20. No scores means no write, so the key does not exist.
                redisClient.AddOrUpdateRating(board, i + 1, scores[i]);
            }

            return board;
        }

        [Fact]
        public void KeyStartsWithThePrefixAndIsRebuiltOnEveryRead()
        {
            var board = new TestRating(RatingType.Max).Append(5);
            // The "test" Item does not appear in the expected key.
            Assert.Equal("urn:Rating:5", board.Key);
            // Appending after Key was read still changes the next read.
            board.Append("week");
            Assert.Equal("urn:Rating:5:week", board.Key);
        }

        /// <summary>
        /// Each user gets 40, 55 and 30 with default 100: Min keeps 30, Max keeps 55, IncreaseBy
        /// gives 100 + 40 + 55 + 30 = 225, and Wins keeps the last value, 30.
        /// </summary>
        [Theory]
        [InlineData(RatingType.Min, 30)]
        [InlineData(RatingType.Max, 55)]
        [InlineData(RatingType.IncreaseBy, 225)]
        [InlineData(RatingType.Wins, 30)]
        public void AddOrUpdateRatingFollowsTheBoardsRuleForBothIdKinds(RatingType type, double expected)
        {
            var board = Board(type);
            foreach (var value in new double[] { 40, 55, 30 })
            {
                redisClient.AddOrUpdateRating(board, 7L, value, 100);
                // The string id "8" takes the same rule as the long id 7.
                redisClient.AddOrUpdateRating(board, "8", value, 100);
            }

            Assert.Equal(expected, redisClient.GetRatingScore(board, 7));
            Assert.Equal(expected, redisClient.GetRatingScore(board, 8));
        }

        [Fact]
        public void AddOrUpdateRatingStartsATotalAtZeroWithoutADefault()
        {
            // Users 1 and 2 each start at 5, and adding 5 more to user 1 gives 10, so the first
            // write counted from zero.
            var board = Board(RatingType.IncreaseBy, 5, 5);
            redisClient.AddOrUpdateRating(board, 1, 5);
            Assert.Equal(10, redisClient.GetRatingScore(board, 1));
        }

        [Fact]
        public void AddOrUpdateRatingThrowsForAverageAndUnknownTypes()
        {
            Assert.Throws<NotSupportedException>(() => redisClient.AddOrUpdateRating(Board(RatingType.Average), 1, 5));
            // 99 is no member of RatingType, which calls for a different exception than Average.
            Assert.Throws<ArgumentOutOfRangeException>(() => redisClient.AddOrUpdateRating(Board((RatingType)99), "1", 5));
        }

        [Fact]
        public void IncreaseRatingSeedsANewMemberThenAdds()
        {
            var board = Board(RatingType.IncreaseBy);
            // The key and string overload seeds user "7" with 100, then adds 5. The next call by
            // BaseRating and long id reaches that same member and gives 110, while user 8 is
            // seeded on its own.
            Assert.Equal(105, redisClient.IncreaseRating(board.Key, "7", 5, 100));
            Assert.Equal(110, redisClient.IncreaseRating(board, 7, 5, 100));
            Assert.Equal(105, redisClient.IncreaseRating(board, 8, 5, 100));
        }

        [Fact]
        public void SetMaxRatingKeepsTheHigherScore()
        {
            var board = Board(RatingType.Max);
            // 40 is written to an empty slot, 30 is lower and leaves 40, and 55 beats it.
            Assert.Equal(new double[] { 40, 40, 55 }, new double[] { 40, 30, 55 }.Select(x => redisClient.SetMaxRating(board.Key, "7", x)));
            Assert.Equal(new double[] { 40, 40, 55 }, new double[] { 40, 30, 55 }.Select(x => redisClient.SetMaxRating(board, 8, x)));
        }

        [Fact]
        public void SetMinRatingKeepsTheLowerScore()
        {
            var board = Board(RatingType.Min);
            Assert.Equal(new double[] { 40, 40, 30 }, new double[] { 40, 55, 30 }.Select(x => redisClient.SetMinRating(board.Key, "7", x)));
            Assert.Equal(new double[] { 40, 40, 30 }, new double[] { 40, 55, 30 }.Select(x => redisClient.SetMinRating(board, 8, x)));
        }

        [Fact]
        public void GetRatingRankCountsFromTheHighestScore()
        {
            var board = Board(RatingType.Wins, 10, 30, 20);
            // With users 1, 2, 3 holding 10, 30, 20, the order from the top is user 2, user 3,
            // user 1, so the ranks are 2, 0, 1.
            Assert.Equal(new long[] { 2, 0, 1 }, new long[] { 1, 2, 3 }.Select(x => redisClient.GetRatingRank(board, x)));
        }

        [Fact]
        public void GetRatingScoreReadsTheStoredScore()
        {
            Assert.Equal(20.5, redisClient.GetRatingScore(Board(RatingType.Wins, 10, 20.5), 2));
        }

        [Fact]
        public void GetRatingRankScoreCutsTheScoreAndReadsTheRankOnlyWhenItIsPositive()
        {
            // User 2's 12.7 cuts to 12 with rank 1 behind 30. User 3 is on the board, yet 0.5 cuts
            // to 0, so its rank stays -1.
            var board = Board(RatingType.Wins, 30, 12.7, 0.5);
            var second = redisClient.GetRatingRankScore(board, 2);
            Assert.Equal((12, 1), (second.Score, second.Rank));
            var last = redisClient.GetRatingRankScore(board, 3);
            Assert.Equal((0, -1), (last.Score, last.Rank));
        }

        [Fact]
        public void GetRatingTopWithScoreGivesTheRangeDescending()
        {
            var board = Board(RatingType.Wins, 10, 30, 20, 40);
            // Both sides go through ToList, so the order of the entries is checked as well as
            // their content.
            Assert.Equal(new Dictionary<string, double> { ["2"] = 30, ["3"] = 20 }.ToList(),
                redisClient.GetRatingTopWithScore(board, 1, 2).ToList());
        }

        [Fact]
        public void GetRatingTopGivesTheIdsOfTheRange()
        {
            // The descending order is 4 (40), 2 (30), 3 (20), 1 (10), so ranks 0 to 1 give "4" and
            // "2".
            Assert.Equal(new[] { "4", "2" }, redisClient.GetRatingTop(Board(RatingType.Wins, 10, 30, 20, 40), 0, 1));
        }

        [Fact]
        public void GetRatingGivesTheWholeBoardAscending()
        {
            Assert.Equal(new Dictionary<string, double> { ["1"] = 10, ["3"] = 20, ["2"] = 30 }.ToList(),
                redisClient.GetRating(Board(RatingType.Wins, 10, 30, 20)).ToList());
        }

        [Fact]
        public void GetRatingCountCountsMembersAndIsZeroForNoBoard()
        {
            Assert.Equal(3, redisClient.GetRatingCount(Board(RatingType.Wins, 10, 30, 20)));
            Assert.Equal(0, redisClient.GetRatingCount(Board(RatingType.Wins)));
        }

        [Fact]
        public void CleanRatingDeletesTheBoard()
        {
            var board = Board(RatingType.Wins, 10, 30);
            redisClient.CleanRating(board);
            Assert.Equal(0, redisClient.GetRatingCount(board));
        }

        [Fact]
        public void IntersectRatingKeepsCommonMembersWithSummedScores()
        {
            // Users 1 and 2 are in both sources, with 3 + 4 = 7 and 1 + 0 = 1. User 3 is only in
            // the second source and drops out. The target's own 1s are not added in, so it is
            // overwritten.
            var target = Board(RatingType.Wins, 1, 1, 1);
            redisClient.IntersectRating(target, Board(RatingType.Wins, 3, 1), Board(RatingType.Wins, 4, 0, 2));
            Assert.Equal(new Dictionary<string, double> { ["2"] = 1, ["1"] = 7 }.ToList(), redisClient.GetRating(target).ToList());
        }

        // CleanRatings deletes every board, so these stay in this class: xunit runs a class's tests
        // one at a time.
        [Fact]
        public void CleanRatingsDeletesEveryBoardAndNoOtherKey()
        {
            var boards = new[] { Board(RatingType.Wins, 10), Board(RatingType.Max, 20, 30) };
            // This key lies outside the "urn:Rating:" prefix, so it shows that keys other than
            // boards are left alone, and the test deletes it itself.
            var other = "test:" + Guid.NewGuid();
            redisClient.AddItemToSortedSet(other, "1", 10);
            redisClient.CleanRatings();
            Assert.All(boards, x => Assert.Equal(0, redisClient.GetRatingCount(x)));
            Assert.Equal(1, redisClient.GetSortedSetCount(other));
            redisClient.Remove(other);
        }

        [Fact]
        public void RemoveFromRatingsRemovesTheUserFromEveryBoardOnly()
        {
            var boards = new[] { Board(RatingType.Wins, 10, 20), Board(RatingType.Max, 30, 40) };
            var other = "test:" + Guid.NewGuid();
            redisClient.AddItemToSortedSet(other, "1", 10);
            redisClient.RemoveFromRatings(1);
            // A rank range ending at -1 runs to the last member, so this reads each whole board,
            // where only user 2 is left.
            Assert.All(boards, x => Assert.Equal(new[] { "2" }, redisClient.GetRatingTop(x, 0, -1)));
            Assert.Equal(1, redisClient.GetSortedSetCount(other));
            redisClient.Remove(other);
        }
    }
}
