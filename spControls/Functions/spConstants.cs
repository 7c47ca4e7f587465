namespace spControls.Functions
{
    public static class spConstants
    {
        /// <summary>
        /// Month names in Russian, nominative, January first.
        /// </summary>
        public static readonly string[] Months =
        {
            "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь",
            "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"
        };
    }
}
