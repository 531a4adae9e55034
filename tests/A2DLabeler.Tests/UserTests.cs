/*
 * Tests how User derives FullName and Initials from possibly empty or null names, and which change
 * events a name change raises.
 */
using System.Collections.Generic;
using UnifiedUI.Models;
using Xunit;

namespace A2DLabeler.Tests
{
    public class UserTests
    {
        [Fact]
        public void BothNamesEmptyGivesTheDefaultUser()
        {
            var user = new User("", null);
            Assert.Equal("Unknown User", user.FullName);
            // The constructor gives the default user when neither name has text.
            Assert.Equal("UU", user.Initials);
        }

        [Fact]
        public void FullNameIsTrimmedWhenANameIsMissing()
        {
            Assert.Equal("Ada", new User("Ada", "").FullName);
            Assert.Equal("Lovelace", new User(null, "Lovelace").FullName);
        }

        /// <summary>
        /// Two names give the first letter of each, upper-cased. A single name gives its first two
        /// letters, or only one if it is that short.
        /// </summary>
        [Theory]
        [InlineData("ada", "lovelace", "AL")]
        [InlineData("ada", "", "AD")]
        [InlineData("", "lovelace", "LO")]
        [InlineData("a", "", "A")]
        [InlineData(null, "l", "L")]
        public void InitialsComeFromTheNamesThatAreGiven(string first, string last, string initials)
        {
            Assert.Equal(initials, new User(first, last).Initials);
        }

        [Fact]
        public void ChangingANameRaisesTheEventsOfWhatDependsOnIt()
        {
            var user = new User("Ada", "Lovelace");
            var raised = new List<string>();
            user.FirstNameChanged += (s, e) => raised.Add("First");
            user.LastNameChanged += (s, e) => raised.Add("Last");
            user.FullNameChanged += (s, e) => raised.Add("Full");
            user.InitialsChanged += (s, e) => raised.Add("Initials");
            user.FirstName = "Grace";
            // LastNameChanged is not raised, and the dependent events follow the name's own event
            // in this order.
            Assert.Equal(new[] { "First", "Full", "Initials" }, raised);
            raised.Clear();
            user.LastName = "Hopper";
            Assert.Equal(new[] { "Last", "Full", "Initials" }, raised);
            Assert.Equal("GH", user.Initials);
            user.FirstName = "";
            user.LastName = null;
            // After the constructor, clearing both names gives empty initials, not the "UU" of the
            // default user.
            Assert.Equal("", user.Initials);
        }
    }
}
