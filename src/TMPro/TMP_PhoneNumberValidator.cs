/*
 * Accepts only digit keystrokes and builds a "(555) 123-4567" style string by appending each digit
 * plus any punctuation its position needs. The current text length picks the case. The loop visits
 * every index up to that length, but only the index equal to the length appends, and pos keeps the
 * caret value of that last case.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function that only allows digits
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            // Allow Digits only
            if (ch < '0' || ch > '9') return (char)0;


            // Format Phone Number
            int length = text.Length;

            for (int i = 0; i <= length; i++) // Need to account for the last addition "+ 1"
            {
                switch (i)
                {
                    case 0:
                        // With empty text, the opening parenthesis is added along with the first
                        // digit, so '5' gives "(5" and pos 2.
                        if (i == length) text = "(" + ch;
                        pos = 2;
                        break;
                    case 1:
                        if (i == length) text = text + ch;
                        pos = 2;
                        break;
                    case 2:
                        if (i == length) text = text + ch;
                        pos = 3;
                        break;
                    case 3: 
                        // The third area digit closes the group: "(55" plus '5' gives "(555) "
                        // with pos 6, just past the space.
                        if (i == length) text = text + ch + ") ";
                        pos = 6;
                        break;
                    case 4: 
                        // Cases 4 and 5 add the missing ") " or space when the text stops right
                        // after the area digits or right after the parenthesis.
                        if (i == length) text = text + ") " + ch;
                        pos = 7;
                        break;
                    case 5: 
                        if (i == length) text = text + " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == length) text = text + ch;
                        pos = 7;
                        break;
                    case 7: 
                        if (i == length) text = text + ch;
                        pos = 8;
                        break;
                    case 8: 
                        // At length 8, "(555) 12" plus '3' adds the dash, giving "(555) 123-" with
                        // pos 10.
                        if (i == length) text = text + ch + "-";
                        pos = 10;
                        break;
                    case 9: 
                        if (i == length) text = text + "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == length) text = text + ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == length) text = text + ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == length) text = text + ch;
                        pos = 13;
                        break;
                    case 13:
                        // Length 13 takes the last digit, giving the full 14-character form with
                        // pos 14; longer text matches no case and is left as it is.
                        if (i == length) text = text + ch;
                        pos = 14;
                        break;
                }
            }
            return ch;
            
        }

    }
}
