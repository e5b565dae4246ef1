/*
 * Posts a workshop review with a fixed star count under the requesting viewer's name. The abstract
 * base does all the work in Start: it retries when ratings are unavailable or the game loop isn't
 * running, wraps the subclass's sentences in a ReviewComment and passes its star count. Subclasses
 * only supply stars, sentences and the UI message.
 */
using ConnectorLib.JSON;
using Restory.Data.Email;
using Restory.Gameplay.WorkshopRatings;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Both review effects below are thin wrappers around AddReview against RS.Ratings, posting
    /// a review with a fixed star count attributed to the viewer's display name.
    /// </summary>
    public abstract class LeaveReviewEffect : Effect
    {
        protected LeaveReviewEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected abstract int Stars { get; }
        protected abstract string[] Sentences { get; }
        protected abstract string StartMessage { get; }

        public override EffectResponse Start(EffectRequest request)
        {
            var ratings = RS.Ratings;
            if (ratings == null || !RS.InGameLoop)
            {
                return EffectResponse.Retry(request.id, "The shop isn't open right now.");
            }

            // "the crowd" is passed as the fallback name. The same string fills both the contact's
            // localization key and its address, the same way HypeTrain attributes its reviews.
            string name = request.GetViewerDisplayName("the crowd");
            // Unlike HypeTrain, this call has no try/catch, so if AddReview throws, the UI message
            // and the Success response are skipped.
            ratings.AddReview(
                new EmailContact { NameLocalizationKey = name, EmailAddress = name },
                new ReviewComment(Sentences),
                Stars);

            Mod.ShowGameUiMessage(StartMessage);
            return new EffectResponse(request.id, EffectStatus.Success);
        }
    }

    [Effect("one_star_review")]
    public class OneStarReview : LeaveReviewEffect
    {
        public OneStarReview(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected override int Stars => 1;
        /// <summary>
        /// A new array is built on each read and handed to ReviewComment as the review's text.
        /// </summary>
        protected override string[] Sentences => new[]
        {
            "Took my device in and gave it back in worse shape than I brought it.",
            "Would not recommend this place to anyone."
        };
        protected override string StartMessage => "Ouch - a one-star review!";
    }

    [Effect("five_star_review")]
    public class FiveStarReview : LeaveReviewEffect
    {
        public FiveStarReview(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        protected override int Stars => 5;
        protected override string[] Sentences => new[]
        {
            "Brought in an old handset I'd given up on and got it back like new.",
            "Fast, careful work at a fair price. Highly recommended.",
        };
        protected override string StartMessage => "Five stars! Someone left a glowing review.";
    }
}
