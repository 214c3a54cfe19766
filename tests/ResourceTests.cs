/*
 * Reads three resource strings by their keys and compares them with their text: the first with its
 * trailing space, the third by its start only.
 */
using Xunit;

namespace TORSATRA.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void Resource_strings_are_found_by_their_keys()
        {
            Assert.Equal("Add ", TORSATRA.Resource.Resource.Add);
            Assert.Equal("Something went wrong.", TORSATRA.Resource.Resource.Something_went_wrong);
            Assert.StartsWith("Log in to see your profile details", TORSATRA.Resource.Resource.login_para1);
        }
    }
}
