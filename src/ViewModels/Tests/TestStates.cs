using System.ComponentModel;

namespace HUDPClient.ViewModels.Tests
{
    /// <summary>
    /// Состояния теста
    /// </summary>
    public enum TestStates
    {
        /// <summary>
        /// Состояние неопределено
        /// </summary>
        [Description("")]
        None,
        /// <summary>
        /// Тест успешно выполнен
        /// </summary>
        [Description("ОК")]
        Passed,
        /// <summary>
        /// Выполнение теста не удалось
        /// </summary>
        [Description("Ошибка")]
        Failed,
        /// <summary>
        /// Выполняется тест
        /// </summary>
        [Description("Выполняется")]
        InProgress
    }
}
