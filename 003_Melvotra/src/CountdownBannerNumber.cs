/*
 * Writes a numeric string into a row of digit labels, filling from the most significant slot and
 * padding unused high slots with zeros or hiding them. A value longer than the row shows '+' in
 * every slot.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class CountdownBannerNumber : MonoBehaviour
{
    [Tooltip("Array of digits from the least significant to the most significant")]
    public Text[] Digits;

    public bool hasLeadingZeros = true;
    
    private const char OVERFLOW_CHAR = '+';

    public void SetValue(string value)
    {
        if (value.Length > Digits.Length)
        {
            value = new string(OVERFLOW_CHAR, Digits.Length);
        }

        // Example: with four slots and "12", slots 3 and 2 are padded, then '1' goes to slot 1 and
        // '2' to slot 0.
        var digitIndex = Digits.Length - 1;
        for (int i = Digits.Length - 1; i >= value.Length; i--)
        {
            if (hasLeadingZeros)
            {
                SetDigit(Digits[i], '0');
            }
            else
            {
                SetDigit(Digits[i], null);
            }
            
            digitIndex = i - 1;
        }
        foreach (var character in value)
        {
            SetDigit(Digits[digitIndex], character);
            digitIndex--;
        }
    }

    /// <summary>
    /// Toggles the label's parent, so a hidden digit hides its whole container.
    /// </summary>
    private void SetDigit(Text digit, char? value)
    {
        if (value != null)
        {
            digit.transform.parent.gameObject.SetActive(true);
            digit.text = value.Value.ToString();
        }
        else
        {
            digit.transform.parent.gameObject.SetActive(false);
        }
    }
}
