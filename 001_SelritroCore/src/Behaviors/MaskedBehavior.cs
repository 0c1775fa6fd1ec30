/*
 * Applies a configurable mask to an Entry. Each 'X' in Mask is a free slot, and every other
 * character is a literal inserted into the text once typing reaches its index. Setting Mask
 * rebuilds the literal positions. The TextChanged handler caps the length, can reject a trailing
 * non-digit, and inserts the literals. Unlike the card and expiry behaviors, it has no separate
 * path for deletions.
 */
using System.Collections.Generic;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace Selritro.Core.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask
        {
            get { return mask; }
            set
            {
                // Setting Mask recomputes positions at once. A null or empty mask leaves positions
                // null, and the handler then sets the Entry text to null on every change.
                mask = value;
                SetPositions();
            }
        }

        public bool OnlyNumbers { get; set; } = true;

        string mask = "";
        IDictionary<int, char> positions;

        public MaskedBehavior()
        {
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
            if (string.IsNullOrEmpty(Mask))
            {
                positions = null;
                return;
            }

            positions = new Dictionary<int, char>();
            for (var i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                {
                    positions.Add(i, Mask[i]);
                }
            }
        }

        private void OnEntryTextChanged ( object sender, TextChangedEventArgs args )
        {
            var maskedEntry = sender as Entry;

            string text = maskedEntry.Text;
            if (string.IsNullOrWhiteSpace(text) || positions == null)
            {
                maskedEntry.Text = null;
                return;
            }

            // One character past the mask length is undone by dropping the last character.
            if(text.Length > mask.Length)
            {
                maskedEntry.Text = text.Remove(text.Length - 1);
                return;
            }

            // With mask "XX-XX", backspacing "12-3" leaves "12-". Its trailing '-' fails the digit
            // test and is removed, leaving "12".
            if (OnlyNumbers && !char.IsDigit (text[text.Length - 1]))
            {
                maskedEntry.Text = text.Remove (text.Length - 1);
                return;
            }

            foreach(var position in positions)
            {
                //If the cursor is before a masked position
                if(text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        // With mask "XX-XX", typing "123" puts '3' at index 2, so '-' is inserted
                        // there, giving "12-3".
                        text = text.Insert(position.Key, value);
                    }
                }
            }

            if(maskedEntry.Text != text)
            {
                maskedEntry.Text = text;
            }
        }
    }
}
