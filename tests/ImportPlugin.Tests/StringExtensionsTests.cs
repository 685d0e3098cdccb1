/*
 * Checks that FilePathToUri keeps '#' and '?' as part of the path, so that the URI's fragment and
 * query both stay empty.
 */
using System;
using Belvoto.Plugins.ImportPlugin.Extensions;
using Xunit;

namespace ImportPlugin.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void FileUriKeepsHashAndQuestionMarkInThePath()
        {
            Uri uri = @"C:\Images\case #1\what?\scan 1.jpg".FilePathToUri();
            Assert.Equal("", uri.Fragment);
            Assert.Equal("", uri.Query);
            Assert.EndsWith("C:/Images/case #1/what?/scan 1.jpg", Uri.UnescapeDataString(uri.AbsolutePath));
        }
    }
}
