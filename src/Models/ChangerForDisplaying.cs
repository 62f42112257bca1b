/*
 * Extends the Changers row with positive and negative feedback counts, and derives from them
 * whether each count is above zero and which color to show it in.
 */
using Xamarin.Forms;

namespace ObbeVan.Models
{
    public class ChangerForDisplaying : Changer
    {
        public int FeedbackPositive { get; set; }
        public int FeedbackNegative { get; set; }
        public bool IsNegativeExists => FeedbackNegative > 0;
        public bool IsPositiveExists => FeedbackPositive > 0;

        /// <summary>
        /// A count of zero shows black; for example, 3 positives show green and 0 negatives show
        /// black.
        /// </summary>
        public Color PositiveFeedbackCountColor => IsPositiveExists ? Color.Green : Color.Black;
        public Color NegativeFeedbackCountColor => IsNegativeExists ? Color.Red : Color.Black;
    }
}
