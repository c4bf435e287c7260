/*
 * Wraps one CardFormatInfo for the card formats list, adding nothing to its base.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CardFormatsListItemViewModel : InfoViewModel<CardFormatInfo>
    {
        public CardFormatsListItemViewModel(CardFormatInfo cardFormat)
            : base(cardFormat)
        {
        }
    }
}
