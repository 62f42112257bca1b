using ObbeVan.Resx;
using SQLite;
using Xamarin.Forms;

namespace ObbeVan.Models
{
    /// <summary>
    /// Columns shared by stored rates and display rows. Query results map onto these by column
    /// name.
    /// </summary>
    public class RateBase
    {
        /// <summary>
        /// Идентификатор обменника.
        /// </summary>
        public int ChangerId { get; set; }

        /// <summary>
        /// Значение отдаваемой валюты.
        /// </summary>
        public double CurrencyGiveValue { get; set; }

        /// <summary>
        /// Значение получаемой валюты.
        /// </summary>
        public double CurrencyReceiveValue { get; set; }

        /// <summary>
        /// Резерв.
        /// </summary>
        public double Reserve { get; set; }

        /// <summary>
        /// Положительные отзывы.
        /// </summary>
        public int FeedbackPositive { get; set; }

        /// <summary>
        /// Отрицательные отзывы.
        /// </summary>
        public int FeedbackNegative { get; set; }
    }

    /// <summary>
    /// Класс для данных в таблице "Rates"
    /// </summary>
    [Table("Rates")]
    public class Rate : RateBase
    {
        /// <summary>
        /// Идентификатор отдаваемой валюты.
        /// </summary>
        public int CurrencyGiveId { get; set; }

        /// <summary>
        /// Идентификатор получаемой валюты.
        /// </summary>
        public int CurrencyReceiveId { get; set; }
    }

    /// <summary>
    /// Данные для отображения курсов.
    /// </summary>
    public class RatesForDisplaying : RateBase
    {
        /// <summary>
        /// Имя обменника.
        /// </summary>
        public string ChangerName { get; set; }

        /// <summary>
        /// Есть ли отрицательные отзывы.
        /// </summary>
        public bool IsNegativeExists => FeedbackNegative > 0;

        /// <summary>
        /// Есть ли положительные отзывы.
        /// </summary>
        public bool IsPositiveExists => FeedbackPositive > 0;

        /// <summary>
        /// Цвет количества положительных отзывов.
        /// </summary>
        public Color PositiveFeedbackCountColor => IsPositiveExists ?
            Color.Green : Color.Black;

        /// <summary>
        /// Цвет отрицательных положительных отзывов.
        /// </summary>
        public Color NegativeFeedbackCountColor => IsNegativeExists ?
            Color.Red : Color.Black;

        /// <summary>
        /// Отдаваемая валюта в строчном варианте.
        /// </summary>
        public string CurrencyGiveValueToString =>
                    $"{AppResources.Give}:\n{CurrencyGiveValue:##,0.####}";

        /// <summary>
        /// Получаемая валюта в строчном варианте.
        /// </summary>
        public string CurrencyReceiveValueToString =>
                    $"{AppResources.Get}:\n{CurrencyReceiveValue:##,0.####}";
    }
}
