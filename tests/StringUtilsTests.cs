/*
 * Pins StringUtils' behaviour down by example.
 */
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class StringUtilsTests
    {
        [Fact]
        public void SubStringsAreTheShortestTextsBetweenTheMarkers()
        {
            Assert.Equal(new[] { "a", "b" }, StringUtils.GetSubStrings("x[a][b]y", "[", "]"));
            Assert.Equal(new[] { "1.2" }, StringUtils.GetSubStrings("v(1.2)", "(", ")"));
        }

        [Fact]
        public void HashStringIsTheMd5HexCutToTheLengthAndAtMostThirtyDigits()
        {
            // MD5("abc") = 900150983cd24fb0d6963f7d28e17f72
            Assert.Equal("90015098", StringUtils.GetHashString("abc", 8));
            // Per these cases a length of 9 still gives 8 digits and 64 gives only the first 30,
            // in upper case.
            Assert.Equal("90015098", StringUtils.GetHashString("abc", 9));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F", StringUtils.GetHashString("abc", 64));
        }

        [Fact]
        public void TrimmingAndCaseRules()
        {
            // SubstringSafe keeps the first n characters, or the whole string when n exceeds its
            // length.
            Assert.Equal("ab", StringUtils.SubstringSafe("abc", 2));
            Assert.Equal("abc", StringUtils.SubstringSafe("abc", 10));
            // Only trailing whitespace goes; the leading space stays.
            Assert.Equal(" a b", " a b \t ".TrimStringWhiteSpace());
            Assert.True(" \t".IsTrimmedStringNullOrEmpty());
            Assert.False(" a ".IsTrimmedStringNullOrEmpty());
            // Both conversions lower the case; the first turns ® into (R), the second (R) into ®.
            Assert.Equal("intel(r) sba", "Intel® SBA".ToLowerReplaceCopyrights());
            Assert.Equal("intel® sba", "Intel(R) SBA".ToLowerReplaceWithCopyrights());
            Assert.True("Small Business".ContainsIgnoreCase("BUSINESS"));
            // The four parts are joined with dots in the order given.
            Assert.Equal("11.8.50.3425", StringUtils.HeciVersionFromUintsToString(11, 8, 50, 3425));
        }
    }
}
