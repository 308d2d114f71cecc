/*
 * Input validator that accepts only the digits 0 to 9, appending each to the end of the text and
 * moving the caret one step; any other character returns the null character.
 */
using System;
using UnityEngine;
using UnityEngine.Events;


namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function.
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text += ch.ToString();
                pos += 1;
                return ch;
            }

            return (char)0;
        }

    }

}
