/*
 * Formats a UnitsNet quantity as a short string with a scaled prefix and a Russian unit symbol.
 * ToFriendlyString first converts to a base unit. It then scales the value by 1024 for
 * information, or by 1000 otherwise, until it lies in [1, multiplier). The number of scaling steps
 * selects the prefix, and the quantity name selects the symbol. Only voltage, current, information
 * and frequency, with prefix steps from -3 to 3, are handled; anything else throws
 * NotImplementedException.
 */
using UnitsNet;
using UnitsNet.Units;

namespace HUDPClient.Extensions
{
    public static class IQuantityExtensions
    {
        public static string ToFriendlyString(this IQuantity quantity)
        {
            var baseQuantity = GetBaseQuantity(quantity);
            var dividedValue = (double)baseQuantity.Value;
            var quantityType = quantity.QuantityInfo.Name;
            int prefixIdx;
            //Для информации используем 1024, для всего остального 1000
            if (quantityType == "Information")
                HandleValue(ref dividedValue, 1024, out prefixIdx);
            else
                HandleValue(ref dividedValue, 1000, out prefixIdx);
            var unitName = GetUnitName(quantityType);
            var unitPrefix = GetUnitPrefix(prefixIdx);
            // Example: 1536 bytes becomes 1.5 with index 1, giving "1.5 КБ"; the format keeps at
            // most three decimals and drops trailing zeros.
            return $"{dividedValue:0.###} {unitPrefix}{unitName}";
        }

        private static IQuantity GetBaseQuantity(IQuantity quantity)
        {
            var quantityType = quantity.QuantityInfo.Name;
            // Information is converted to bytes; every other quantity is converted to its own base
            // unit.
            if (quantityType == "Information")
                return quantity.ToUnit(InformationUnit.Byte);
            else
                return quantity.ToUnit(quantity.QuantityInfo.BaseUnitInfo.Value);
        }

        private static void HandleValue(ref double val, double multiplier, out int prefixIdx)
        {
            // Zero is handled first because the upscaling loop below would never bring it up to 1.
            if (val == 0)
            {
                prefixIdx = 0;
                return;
            }
            prefixIdx = 0;
            while (System.Math.Abs(val) >= multiplier)
            {
                val /= multiplier;
                prefixIdx++;
            }
            // Example: 0.0025 V is multiplied once to 2.5 with index -1, which selects the "м"
            // prefix.
            while (System.Math.Abs(val) < 1)
            {
                val *= multiplier;
                prefixIdx--;
            }
        }

        private static string GetUnitName(string quantityType)
        {
            switch (quantityType)
            {
                case "ElectricPotential":
                    return "В";
                case "ElectricCurrent":
                    return "А";
                case "Information":
                    return "Б";
                case "Frequency":
                    return "Гц";
            }
            throw new System.NotImplementedException();
        }

        private static string GetUnitPrefix(int prefixIdx)
        {
            switch (prefixIdx)
            {
                case -3:
                    return "н";
                case -2:
                    return "мк";
                case -1:
                    return "м";
                case 0:
                    return "";
                case 1:
                    return "К";
                case 2:
                    return "М";
                case 3:
                    return "Г";
            }
            throw new System.NotImplementedException();
        }
    }
}
