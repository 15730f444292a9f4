/*
 * Drives the BriviLix CheckSpelling command through Host, answering each spelling dialog in turn,
 * then checks the words asked, the saved file text and the output pane. Each test builds its own
 * Host, so Office version, folder and captured output are fresh.
 */
using System;
using System.IO;
using EnvDTE;
using Xunit;

namespace BriviLix.Tests
{
    public class SpellingTests
    {
        [Theory]
        [InlineData("12.0", "Office 2007 spell checker")]
        [InlineData("11.0", "Office 2003 spell checker")]
        public void CheckSpellingReplacesAMisspeltWordInAString(string office, string checker)
        {
            using (Host host = new Host(office))
            {
                host.Open("a.cpp", "x = \"Helo\"\nf(\"Frend\",\"wrld\");\ng(\"Freindly\",\"Titlle\");\n");
                host.Run("CheckSpelling", Host.Press("ReplaceButton", "Hello"), Host.Press("ReplaceButton", "Friends"), Host.Press("IgnoreButton"), Host.Press("ReplaceButton", "Fr"), Host.Press("ReplaceButton", "Title"));
                Assert.Equal(new[] { "Helo", "Frend", "wrld", "Freindly", "Titlle" }, host.Asked);
                Assert.Equal("x = \"Hello\"\nf(\"Friends\",\"wrld\");\ng(\"Fr\",\"Title\");\n", host.Saved("a.cpp"));
                Assert.Contains("Successfully created " + checker + ".", host.Output);
                Assert.Contains(Path.Combine(host.Folder, "a.cpp") + "(1,5): Replace 'Helo' with 'Hello'", host.Output);
                Assert.Contains("Spell check complete, 4 words replaced.", host.Output);

                // A word is replaced where it stands, not in a tag, an earlier word or a shorter
                // replacement; tbody is no body tag.
                host.Open("b.html", "<body><tbody><a title=\"wrld\">xwrld wrld wrld</a>\n");
                // The first answer ignores xwrld; the second turns the first standalone wrld into
                // w, and the third turns the next one into world.
                host.Run("CheckSpelling", Host.Press("IgnoreButton"), Host.Press("ReplaceButton", "w"), Host.Press("ReplaceButton", "world"));
                Assert.Equal("<body><tbody><a title=\"wrld\">xwrld w world</a>\n", host.Saved("b.html"));
            }
        }

        /// <summary>
        /// Each case names the words the checker must ask about, in order and comma-separated. A
        /// word missing from the list must not be offered at all for that file type.
        /// </summary>
        [Theory]
        [InlineData("a.cpp", "#include \"xqza.h\"\nusing namespace \"xqzb\";\nx = \"import xqzc\"; // xqzd\n", "xqzc")]
        [InlineData("a.cml", "module \"xqza\" is\nx = \"is xqzb\";\n", "xqzb")]
        [InlineData("a.idl", "import \"xqza.idl\";\nnamespace \"xqzb\"\n", "xqzb")]
        [InlineData("a.txt", "xqza, xqzb.\n\"xqzc\"\n", "xqza,xqzb,xqzc")]
        [InlineData("a.html", "<html><head><title>xqza</title></head>\n<body>\n<p>xqzb &nbsp;<a\nhref=\"xqzc\">xqzd</a></p>\n</body>\nxqze</html>\n", "xqzb,xqzd")]
        [InlineData("a.rc", "#include \"xqza.h\"\nIDS_A \"xqzb  xqzc\"\nVALUE \"CompanyName\", \"xqzd\"\n", "xqzb,xqzc,xqzd")]
        public void EachDocumentTypeChecksItsOwnText(string name, string text, string asked)
        {
            using (Host host = new Host())
            {
                host.Open(name, text);
                // With no answers given, every dialog is answered by Ignore, so nothing is
                // replaced.
                host.Run("CheckSpelling");
                Assert.Equal(asked.Split(','), host.Asked);
                Assert.Contains("Spell check complete, 0 words replaced.", host.Output);
            }
        }

        [Fact]
        public void IgnoreAllAndReplaceAllAreRemembered()
        {
            using (Host host = new Host())
            {
                host.Open("a.txt", "xqza xqzb\nxqza xqzb\n");
                // Ignore All goes to the first xqza and Replace All to the first xqzb. The second
                // line's words are then handled without being asked, giving two replacements.
                host.Run("CheckSpelling", Host.Press("IgnoreAllButton"), Host.Press("ReplaceAllButton", "word"));
                Assert.Equal(new[] { "xqza", "xqzb" }, host.Asked);
                Assert.Equal("xqza word\nxqza word\n", host.Saved("a.txt"));
                Assert.Contains("Spell check complete, 2 words replaced.", host.Output);

                // Neither xqza nor the replaced text is asked about again, so Asked keeps its two
                // earlier entries.
                host.Run("CheckSpelling");
                Assert.Equal(2, host.Asked.Count);
            }
        }

        [Fact]
        public void AddWritesTheCustomDictionary()
        {
            using (Host host = new Host())
            {
                host.Open("a.txt", "xqzadd\n");
                host.Run("CheckSpelling", Host.Press("Add"));
                // XDG_CONFIG_HOME points into this run's own temporary folder, set by Host's
                // static constructor. The dictionary is read as UTF-16 text.
                string dictionary = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "Microsoft", "UProof", "DalvizoUtils.dic");
                Assert.Contains("xqzadd", File.ReadAllLines(dictionary, System.Text.Encoding.Unicode));
                Assert.Contains("Add 'xqzadd' to custom dictionary...", host.Output);

                host.Run("CheckSpelling");
                // The added word is not offered on the second run, so Asked still holds only the
                // first entry.
                Assert.Single(host.Asked);
            }
        }

        [Fact]
        public void StopAbortsTheCheck()
        {
            using (Host host = new Host("11.0"))
            {
                host.Open("a.txt", "xqza\nxqzb\n");
                // Exit on the first dialog ends the check before xqzb is reached.
                host.Run("CheckSpelling", Host.Press("ExitButton"));
                Assert.Equal(new[] { "xqza" }, host.Asked);
                Assert.Contains("Spell check aborted, 0 words replaced.", host.Output);
            }
        }

        [Fact]
        public void WithoutOfficeOrWordTheCheckerReportsAndWordFailingDisablesIt()
        {
            // A null version leaves no InstallRoot value, since Host deletes the Office key first.
            using (Host host = new Host(null))
            {
                host.Open("a.txt", "xqza\n");
                host.Run("CheckSpelling");
                Assert.Contains("Unable to find any supported version of Microsoft Office.", host.Output);
            }
            // With DICPATH pointed at the temp folder, this test expects creating the Word checker
            // to fail.
            Environment.SetEnvironmentVariable("DICPATH", Path.GetTempPath());
            try
            {
                using (Host host = new Host())
                {
                    host.Open("a.txt", "xqza\n");
                    host.Run("CheckSpelling");
                    Assert.Contains("Unable to create Word Spellchecker object", host.Output);
                    // After that failure, the command's queried status is still Supported.
                    Assert.Equal(vsCommandStatus.vsCommandStatusSupported, host.Status("CheckSpelling"));
                }
            }
            finally
            {
                // DICPATH is cleared in finally so that later tests, which run one at a time, see
                // it unset.
                Environment.SetEnvironmentVariable("DICPATH", null);
            }
        }
    }
}
