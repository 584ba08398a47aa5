/*
 * Loads texts with TextLoader from the test output folder in English and French. Each missing key
 * or missing language gives the placeholder text.
 */
using System;
using System.IO;
using IxviRix;
using Xunit;

namespace IxviRix.Tests
{
    public class TextLoaderTests
    {
        [Fact]
        public void GetTextGivesEachTextForEachLanguageFromTheOutputFolder()
        {
            // The texts are looked up from the working directory, so it is set to the output
            // folder first.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var loader = new TextLoader { LanguageID = "en" };
            Assert.Equal("Score:", loader.GetText("Score"));
            Assert.Equal("Final Score:", loader.GetText("FinalScore"));
            // A key that is not in the texts returns the placeholder.
            Assert.Equal("*** TEXT NOT FOUND ***", loader.GetText("Lives"));

            loader.LanguageID = "fr";
            Assert.Equal("Score :", loader.GetText("Score"));
            Assert.Equal("Score final :", loader.GetText("FinalScore"));

            loader.LanguageID = "de";
            // With no "de" texts, even a known key returns the placeholder.
            Assert.Equal("*** TEXT NOT FOUND ***", loader.GetText("Score"));
        }
    }
}
