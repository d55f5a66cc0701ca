/*
 * Checks that search keeps only records holding every key, ignoring case.
 */
namespace SelbeBex.Tests
{
    using SelbeBex.Search;
    using Xunit;

    public class SearchTests
    {
        [Fact]
        public void DoMatchesAllKeysIgnoringCase()
        {
            Program.Init();
            Assert.Equal("Apple pie with cinnamon and butter crust\nClassic apple PIE from grandmother's recipe",
                Program.Do("APPLE  pie"));
            Assert.Equal("", Program.Do("apple cherry"));
            // Whitespace alone splits into no keys, so nothing is returned.
            Assert.Equal("", Program.Do("   "));
        }
    }
}
