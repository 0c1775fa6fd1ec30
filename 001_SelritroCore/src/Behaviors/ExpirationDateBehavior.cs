/*
 * Formats a card expiry as "MM / YY" in an Entry. On a growing edit, the handler drops trailing
 * characters until only digits, spaces and slashes remain, caps the length at seven, and inserts "
 * / " at indexes 2 to 4. It also pads a first month digit above 1 with a zero and appends the
 * separator once two month digits exist. On a shrinking edit, it removes a trailing space or
 * slash, so that backspacing clears the whole separator. Each assignment to Text raises
 * TextChanged again, and the branches are arranged so these re-entries settle.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Selritro.Core.Behaviors
{
    public class ExpirationDateBehavior : Behavior<Entry>
    {
        private const string MASK = "XX / XX";

        /// <summary>
        /// Built from MASK as index 2 to ' ', 3 to '/' and 4 to ' '.
        /// </summary>
        private IDictionary<int, char> positions;

        public ExpirationDateBehavior()
        {
            SetPositions();
        }

        protected override void OnAttachedTo ( Entry entry )
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo ( entry );
        }
 
        protected override void OnDetachingFrom ( Entry entry )
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom ( entry );
        }

        private void SetPositions()
        {
            positions = new Dictionary<int, char>();
            for (var i = 0; i < MASK.Length; i++)
            {
                if (MASK[i] != 'X')
                {
                    positions.Add(i, MASK[i]);
                }
            }
        }

        private void OnEntryTextChanged ( object sender, TextChangedEventArgs args )
        {
            var maskedEntry = sender as Entry;
            var text = maskedEntry.Text;
            // Whitespace-only text, such as a lone space, is cleared to null.
            if (string.IsNullOrWhiteSpace(text) || positions == null)
            {
                maskedEntry.Text = null;
                return;
            }

            //If the text lenght is lower that the new text masked that means users is on deletion mode
            //We do nothing and leave
            if (args.NewTextValue != null && (args.OldTextValue == null || args.NewTextValue.Length > args.OldTextValue.Length))
            {
                //Remove invalid chars
                while (!Regex.IsMatch(text, "^[0-9 /]*$"))
                {
                    // Characters come off the end until the whole string matches, so an invalid
                    // character in the middle also takes every character after it. An empty string
                    // matches and ends the loop.
                    text = text.Remove (text.Length - 1);
                }

                //Set max lenght
                while(text.Length > MASK.Length)
                {
                    text = text.Remove(text.Length - 1);
                }

                //Add masked fields
                foreach (var position in positions)
                {
                    //If the cursor is before a masked position
                    if (text.Length >= position.Key + 1)
                    {
                        // Pasting "123" inserts ' ' at 2, then '/' at 3, then ' ' at 4, each
                        // insert shifting the rest right, which gives "12 / 3".
                        var value = position.Value.ToString();
                        if (text.Substring(position.Key, 1) != value)
                        {
                            text = text.Insert(position.Key, value);
                        }
                    }
                }

                // A first digit from 2 to 9 can only be a one-digit month, so "5" becomes "05",
                // and the block below then turns it into "05 / ".
                if (text.Length == 1 && int.TryParse(text[0].ToString(), out int month) && month > 1)
                {
                    text = text.Insert(0, "0");
                }

                if (text.Length == 2)
                {
                    // A "00" month is undone by setting the text back to "0". That assignment
                    // shrinks the text, so the re-raised event skips the growing branch.
                    if (text == "00")
                    {
                        maskedEntry.Text = text.Remove (text.Length - 1);
                        return;
                    }
                    // A two-digit value above 12 is read as a one-digit month followed by the
                    // first year digit: "13" becomes "013" and then "01 / 3".
                    if (int.TryParse(text.ToString(), out month) && month > 12)
                    {
                        text = text.Insert(0, "0").Insert(2, " / ");
                    }
                    else
                    {
                        // A valid month such as "12" gets the separator at once, giving "12 / ".
                        text = text + " / ";
                    }
                }

                if (maskedEntry.Text != text)
                {
                    maskedEntry.Text = text;
                }
            }
            else if (args.OldTextValue != null)
            {
                // Backspacing "12 / " leaves "12 /". Its trailing '/' is removed, giving "12 ".
                // The re-raised event then removes the space, giving "12". It stops there because
                // '2' is not a separator.
                char lastChar = args.OldTextValue[args.OldTextValue.Length - 1];
                if (
                    (char.IsDigit(lastChar) || lastChar == ' ' || lastChar == '/') &&
                    text.Length > 0 &&
                    (text[text.Length-1] == ' ' || text[text.Length-1] == '/'))
                {
                    maskedEntry.Text = text.Remove (text.Length - 1);
                }
            }
        }
    }
}
