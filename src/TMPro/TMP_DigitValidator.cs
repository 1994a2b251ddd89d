using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function that only allows digits
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Only ASCII 0-9 are appended; the text is added to the end and pos moves one past it.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            // Invalid character. Do not insert.
            return (char)0;
        }
    }
}
