/*
 * Checks that the embedded English word list reads back byte for byte as the repository's resource
 * file, and that an unknown list name throws ArgumentNullException.
 */
using System;
using System.IO;
using TorbeNor.RapidSpell;
using Xunit;

namespace Zallavio.Tests
{
    public class RapidSpellTests
    {
        [Fact]
        public void ReadAllReturnsTheEmbeddedWordListByteForByte()
        {
            byte[] expected = File.ReadAllBytes(Repo.At("002_TorbeNorRapidSpell", "resources", "English.txt"));
            Assert.Equal(expected, WordList.ReadAll("English.txt"));
        }

        [Fact]
        public void ReadAllFailsForAnUnknownName()
        {
            Assert.Throws<ArgumentNullException>(() => WordList.ReadAll("Klingon.txt"));
        }
    }
}
