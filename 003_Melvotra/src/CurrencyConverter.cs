/*
 * Converts a decimal amount string in one of a fixed set of currency codes into a US dollar amount
 * string, using a hardcoded table of dollars per one unit of each currency.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CurrencyConverter {
    /// <summary>
    /// Each value is the number of US dollars one unit of the keyed currency is worth, so USD maps
    /// to 1 and a conversion is one multiplication.
    /// </summary>
    static Dictionary<string, float> ExchangeRates = new Dictionary<string, float>() {
        {"USD", 1},
        {"CHF", 1.02f},
        {"EUR", 1.11f},
        {"GBP", 1.32f},
        {"CAD", 0.76f},
        {"JPY", 0.0096f},
        {"AUD", 0.75f},
        {"SEK", 0.12f},
        {"NOK", 0.12f},
        {"UAH", 0.038f},
        {"TRY", 0.33f},
        {"CNH", 0.15f},
        {"VND", 0.000045f},
        {"SGD", 0.75f},
        {"THB", 0.029f},
        {"MXP", 0.053f},
        {"ARS", 0.067f},
        {"ZAR", 0.071f},
        {"AED", 0.27f},
        {"BGN", 0.63f},
        {"BRL", 0.294f},
        {"CLP", 0.00167f},
        {"CNY", 0.159f},
        {"COP", 0.00036f},
        {"CZK", 0.0488f},
        {"DKK", 0.166f},
        {"EGP", 0.056f},
        {"HKD", 0.127f},
        {"HRK", 0.1667f},
        {"HUF", 0.00397f},
        {"IDR", 0.00007f},
        {"ILS", 0.285f},
        {"INR", 0.0153f},
        {"KZT", 0.003f},
        {"MXN", 0.0549f},
        {"MYR", 0.258f},
        {"NGN", 0.00277f},
        {"NZD", 0.737f},
        {"PEN", 0.308f},
        {"PHP", 0.019f},
        {"PKR", 0.0086f},
        {"PLN", 0.295f},
        {"QAR", 0.27f},
        {"RON", 0.265f},
        {"RUB", 0.0156f},
        {"SAR", 0.266f},
        {"TWD", 0.0342f},
        {"TZS", 0.00044f}

    };

    public static string ConvertToUSD(string amount, string currency) {
        foreach (KeyValuePair<string, float> pair in ExchangeRates) {
            if (pair.Key == currency) {
                // Parsing ignores the device locale, and the output is written the same way; for
                // example "100" with EUR gives 100 × 1.11, about 111. A non-numeric amount throws
                // here.
                return (float.Parse(amount, System.Globalization.CultureInfo.InvariantCulture) * pair.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        // An unknown, lowercase or null code ends up here without the amount being parsed, so a
        // bad amount does not throw in that case.
        return "";
    }
}
