/*
 * Lists the mapper kinds, each with a Description attribute giving its display text.
 */
using System.ComponentModel;

namespace HUDPClient.ViewModels.IO.XMapper
{
    public enum XMapperType
    {
        [Description("Без преобразования")]
        DummyMapper,
        [Description("Уменьшение разрывов")]
        SectionsMapper
    }
}
