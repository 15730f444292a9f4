using System.IO;
using EnvDTE;
using Xunit;

namespace BriviLix.Tests
{
    public class CAMELFormatterTests
    {
        static string Format(string text)
        {
            string path = Path.GetTempFileName();
            // The stale backup must be overwritten: the assertion below fails if the formatter
            // keeps an existing .bak.
            File.WriteAllText(path + ".bak", "an older backup");
            File.WriteAllText(path, text);
            Assert.True(new CAMELFormatter().FormatCAMELFile(path, new OutputWindowPane()));
            Assert.Equal(text, File.ReadAllText(path + ".bak"));
            string formatted = File.ReadAllText(path).Replace("\r\n", "\n");
            File.Delete(path);
            File.Delete(path + ".bak");
            return formatted;
        }

        [Fact]
        public void BlocksKeywordsElseStringsCommentsAndContinuationLines()
        {
            // By these expectations, "exports" and "algorithm" stay at column 0 with their
            // contents one tab in. An "endif" inside a string and "for"/"endfor" inside comments
            // leave the depth alone, "elseif" and "else" step back one level, and a blank line
            // gets the current depth's tabs. An endif with no open block stays at column 0.
            Assert.Equal(
                "module demo\n" +
                "exports\n" +
                "\tx is integer\n" +
                "algorithm\n" +
                "\tif (a = \"endif\") then // if\n" +
                "\t\tb = 1; /* for\n" +
                "\t\tendfor */ c = 2;\n" +
                "\telseif b then\n" +
                "\t\td = f(a,\n" +
                "\t\t\t\t\t\t\tb,\n" +
                "\t\t\t\t\t\t\tc)\n" +
                "\telse\n" +
                "\t\te = 3;\n" +
                "\tendif\n" +
                "\t\n" +
                "\twhile x do\n" +
                "\tendwhile\n" +
                "endif\n" +
                "\n",
                Format("module demo\n  exports\nx is integer\n algorithm\nif (a = \"endif\") then // if\nb = 1; /* for\n" +
                    "endfor */ c = 2;\nelseif b then\n   d = f(a,\nb,\nc)\nelse\ne = 3;\nendif\n\nwhile x do\nendwhile\nendif\n\n"));
        }

        [Fact]
        public void RawBlocksIndentByBracesAndEndRawRestoresTheDepth()
        {
            // Between beginraw and endraw, depth follows braces, ignoring one inside a string. The
            // brace left open before endraw does not carry past it, so "q = 1;" returns to one
            // tab.
            Assert.Equal(
                "algorithm\n" +
                "\tbeginraw\n" +
                "\t\tfunction f() {\n" +
                "\t\t\tif (x) {\n" +
                "\t\t\t\ty(\"}\");\n" +
                "\t\t\t} else {\n" +
                "\t\t\t\tz();\n" +
                "\t\t\t}\n" +
                "\t\t}\n" +
                "\t\tif (w) {\n" +
                "\tendraw\n" +
                "\tq = 1;\n",
                Format("algorithm\nbeginraw\nfunction f() {\nif (x) {\ny(\"}\");\n} else {\nz();\n}\n}\nif (w) {\nendraw\nq = 1;\n"));
        }
    }
}
