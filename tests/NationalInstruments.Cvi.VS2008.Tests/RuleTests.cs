/*
 * Pins down small rules with plain inputs: how setting Target adjusts Runtime, how StringUtil adds
 * and removes semicolon-separated values, and how VcLanguage turns a name into an identifier.
 */
using Xunit;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ALibraryHasNoRuntimeAndAnExeNoLabViewRuntime()
        {
            CviProjectWizardOptions options = new CviProjectWizardOptions();
            options.Target = TargetOption.Lib;
            // Lib forces Runtime to None, and switching to Dll afterwards gives Full.
            Assert.Equal(RtSupportOption.None, options.Runtime);
            options.Target = TargetOption.Dll;
            Assert.Equal(RtSupportOption.Full, options.Runtime);

            // A Dll keeps an explicitly chosen LvRt, but Exe replaces it with Full.
            options.Runtime = RtSupportOption.LvRt;
            options.Target = TargetOption.Dll;
            Assert.Equal(RtSupportOption.LvRt, options.Runtime);
            options.Target = TargetOption.Exe;
            Assert.Equal(RtSupportOption.Full, options.Runtime);
        }

        [Fact]
        public void DelimitedValuesAreAddedOnceAndRemovedEverywhere()
        {
            // Adding ignores case and drops empty edge entries, so ";a;B;" plus "b" gives "a;B".
            // Removing strips every case-insensitive match but keeps an inner empty entry, so
            // "a;B;;b;c" gives "a;;c".
            Assert.Equal("a;B", StringUtil.HandleDelimitedValues(";a;B;", "b", true));
            Assert.Equal("a;B;c", StringUtil.HandleDelimitedValues("a;B", "c", true));
            Assert.Equal("c", StringUtil.HandleDelimitedValues(string.Empty, "c", true));
            Assert.Equal("a;;c", StringUtil.HandleDelimitedValues("a;B;;b;c", "b", false));
        }

        [Fact]
        public void ASafeNameKeepsLettersDigitsAndUnderscoresAndStartsWithALetter()
        {
            // Every character other than a letter, digit or underscore is dropped. A result that
            // doesn't start with a letter is prefixed with "My", so "-.-" leaves just "My".
            Assert.Equal("my_dll2", VcLanguage.CreateSafeName("my_dll 2!"));
            Assert.Equal("My2go", VcLanguage.CreateSafeName("2go"));
            Assert.Equal("My", VcLanguage.CreateSafeName("-.-"));
        }
    }
}
