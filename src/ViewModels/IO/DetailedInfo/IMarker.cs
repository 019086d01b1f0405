using System.ComponentModel;

namespace HUDPClient.ViewModels.IO.DetailedInfo
{
    /// <summary>
    /// Метка
    /// </summary>
    public interface IMarker
    {
        /// <summary>
        /// Значение в точке
        /// </summary>
        [DisplayName("Метка")]
        object Value { get; }

        /// <summary>
        /// Получить значение в виде числа
        /// </summary>
        /// <returns>Значение в виде числа</returns>
        decimal GetValue();
    }
}
