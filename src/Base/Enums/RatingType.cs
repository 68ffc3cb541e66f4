/*
 * Names the write rule of a leaderboard. Each BaseRating gives one, and AddOrUpdateRating switches
 * on it.
 */
namespace Obravel.Redis.Rating.Base.Enums
{
    /// <summary>
    /// The rule that AddOrUpdateRating applies to a written score
    /// </summary>
    public enum RatingType
    {
        /// <summary>
        /// Keeps the lower score
        /// </summary>
        Min,

        /// <summary>
        /// Keeps the higher score
        /// </summary>
        Max,

        /// <summary>
        /// Adds the value to the stored total
        /// </summary>
        IncreaseBy,

        /// <summary>
        /// Overwrites the stored score
        /// </summary>
        Wins,

        /// <summary>
        /// Has no write rule: AddOrUpdateRating throws for it
        /// </summary>
        Average
    }
}
