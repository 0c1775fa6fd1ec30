/*
 * Calls CardService's validators directly, without the app, each with true as the second argument,
 * and checks only Success. The file also sets the assembly-wide attribute that turns off xUnit's
 * parallel runs for every test class in the assembly.
 */
using System;
using Selritro.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selritro.Tests
{
    /// <summary>
    /// The card checks of the box's payment step: each harmless mistake fails with its message.
    /// </summary>
    public class CardRulesTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own CardService.
        /// </summary>
        private readonly CardService cards = new CardService();

        [Fact]
        public void CardNumberMustPassTheChecksumAndLength()
        {
            Assert.True(cards.ValidateNumber("4111111111111111", true).Success);
            Assert.True(cards.ValidateNumber("378282246310005", true).Success);
            // Changing the last digit of the valid number breaks the checksum.
            Assert.False(cards.ValidateNumber("4111111111111112", true).Success);
            Assert.False(cards.ValidateNumber("411111111111111", true).Success);
        }

        [Fact]
        public void HolderNeedsTwoWordsAndCvcThreeCharacters()
        {
            Assert.True(cards.ValidateName("Ana Ruiz", true).Success);
            Assert.False(cards.ValidateName("Ana", true).Success);
            Assert.True(cards.ValidateCvc("123", true).Success);
            Assert.False(cards.ValidateCvc("12", true).Success);
        }

        [Fact]
        public void ExpiryMustNotBePastNorFiftyYearsAhead()
        {
            // Expiry dates are built from today with the "MM/yy" format, so the cases stay valid
            // as time passes: next month passes, last month fails, month 13 fails, and 60 years
            // ahead fails.
            var next = DateTime.Now.AddMonths(1);
            Assert.True(cards.ValidateExpiry(next.ToString("MM/yy"), true).Success);
            Assert.False(cards.ValidateExpiry(DateTime.Now.AddMonths(-1).ToString("MM/yy"), true).Success);
            Assert.False(cards.ValidateExpiry("13/30", true).Success);
            Assert.False(cards.ValidateExpiry(DateTime.Now.AddYears(60).ToString("MM/yy"), true).Success);
        }
    }
}
