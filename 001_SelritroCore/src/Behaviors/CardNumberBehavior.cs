/*
 * Formats a card number typed into a Xamarin.Forms Entry by inserting spaces as the digits arrive.
 * Attaching the behavior subscribes it to TextChanged. Each growing edit is capped in length,
 * loses a trailing non-digit, and is checked for a 34 or 37 prefix to choose between 4-4-4-4 and
 * 4-6-5 grouping. Spaces are then inserted at the separator indexes of that mask. Shrinking edits
 * are left alone. This also keeps the handler from reprocessing its own trims, since each
 * assignment to Text raises TextChanged again.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Selritro.Core.Behaviors
{
    public class CardNumberBehavior : Behavior<Entry>
    {
        private const string DEFAULT_MASK = "XXXX XXXX XXXX XXXX";
        private const string AMEX_MASK = "XXXX XXXXXX XXXXX";
        private string currentMask;

        /// <summary>
        /// Maps each non-'X' index of the current mask to the character inserted there: spaces at
        /// 4, 9 and 14 for the default mask, and at 4 and 11 for the 4-6-5 one.
        /// </summary>
        private IDictionary<int, char> positions;

        public CardNumberBehavior()
        {
            currentMask = DEFAULT_MASK;
            SetMask(DEFAULT_MASK);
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

        /// <summary>
        /// Must run whenever the mask changes, because the handler reads positions and not the mask
        /// string.
        /// </summary>
        private void SetMask(string mask)
        {
            currentMask = mask;
            positions = new Dictionary<int, char>();
            for (var i = 0; i < mask.Length; i++)
            {
                if (mask[i] != 'X')
                {
                    positions.Add(i, mask[i]);
                }
            }
        }

        private void OnEntryTextChanged ( object sender, TextChangedEventArgs args )
        {
            var maskedEntry = sender as Entry;
            var text = maskedEntry.Text;
            if (string.IsNullOrWhiteSpace(text) || positions == null)
            {
                maskedEntry.Text = null;
                return;
            }

            //If the text lenght is lower that the new text masked that means users is on deletion mode
            //We do nothing and leave
            if (args.NewTextValue == null || args.OldTextValue != null && args.NewTextValue.Length <= args.OldTextValue.Length)
            {
                return;
            }

            // The cap uses the mask chosen on the previous keystroke. Trimming one character makes
            // the text shorter, so the re-raised TextChanged returns at the deletion check.
            if (text.Length > currentMask.Length)
            {
                maskedEntry.Text = text.Remove(text.Length - 1);
                return;
            }

            // Only the last character is tested, so a non-digit earlier in pasted text stays.
            if (!char.IsDigit (text[text.Length - 1]))
            {
                maskedEntry.Text = text.Remove (text.Length - 1);
                return;
            }

            if (IsAmericanExpress(text))
            {
                if (currentMask != AMEX_MASK)
                {
                    SetMask(AMEX_MASK);
                }
            }
            else
            {
                if (currentMask != DEFAULT_MASK)
                {
                    SetMask(DEFAULT_MASK);
                }
            }

            // Typing a fifth digit gives "12345". Index 4 holds '5', not ' ', so a space is
            // inserted there, giving "1234 5". A separator appears only once a character lands on
            // its index, so "1234" gets no trailing space.
            foreach (var position in positions)
            {
                //If the cursor is before a masked position
                if (text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        text = text.Insert(position.Key, value);
                    }
                }
            }

            // Assigning only on a real change avoids an extra TextChanged round trip.
            if (maskedEntry.Text != text)
            {
                maskedEntry.Text = text;
            }
        }

        /// <summary>
        /// Needs at least two characters, so a lone "3" keeps the default mask.
        /// </summary>
        private bool IsAmericanExpress(string cardNumber)
        {
            return cardNumber.Length > 1 && (cardNumber.StartsWith("34") || cardNumber.StartsWith("37"));
        }
    }
}
