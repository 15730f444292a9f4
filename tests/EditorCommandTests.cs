using System;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using Xunit;

namespace BriviLix.Tests
{
    public class EditorCommandTests
    {
        /// <summary>
        /// Masking a status with this and comparing to 0 tests that the command is disabled,
        /// whatever other bits are set.
        /// </summary>
        const vsCommandStatus Enabled = vsCommandStatus.vsCommandStatusEnabled;

        [Fact]
        public void LoadingRegistersTheFiveCommandsOnTheToolsBar()
        {
            using (Host host = new Host())
            {
                string[] names = { "BriviLix.Connect.ToggleHandCPP", "BriviLix.Connect.ToggleReadonly", "BriviLix.Connect.FormatCML",
                    "BriviLix.Connect.CheckSpelling", "BriviLix.Connect.OpenContainingFolder" };
                // Both orders match the add-in's name array: each command is inserted at position
                // Count, 1 to 5, so each lands at the end of the Tools bar.
                Assert.Equal(names, host.Dte.Commands.Cast<Command>().Select(c => c.Name));
                Assert.Equal(names, ((CommandBars)host.Dte.CommandBars)["Tools"].Controls.Select(c => c.Name));
            }
        }

        [Theory]
        [InlineData("a.cml", "C/C++", "CAMEL source file opened: a.cml (Plain Text)")]
        [InlineData("a.cmh", "C/C++", "CAMEL header file opened: a.cmh (Plain Text)")]
        [InlineData("a.pcl", "C/C++", "CAMEL PCL file opened: a.pcl (Plain Text)")]
        [InlineData("a.txt", "Plain Text", "")]
        public void CamelFilesOpenedAsPlainTextSwitchToCpp(string name, string language, string message)
        {
            using (Host host = new Host())
            {
                Assert.Equal(language, host.Open(name, "x\n").Language);
                if (message.Length > 0)
                    Assert.StartsWith(message, host.Output);
                else
                    Assert.Empty(host.Output);
            }
        }

        [Theory]
        [InlineData("a.cpp", "a.h")]
        [InlineData("a.c", "a.hpp")]
        [InlineData("a.h", "a.c")]
        [InlineData("a.hpp", "{project}.rc2")]
        [InlineData("a.cml", "a.cmh")]
        [InlineData("a.cmh", "a.cml")]
        [InlineData("a.rc", "resource.h")]
        [InlineData("a.cs", "a.aspx")]
        [InlineData("a.asmx", "a.vb")]
        public void ToggleHandCPPOpensTheAlternate(string name, string alternate)
        {
            using (Host host = new Host())
            {
                alternate = alternate.Replace("{project}", Path.GetFileName(host.Folder));
                // Only the expected alternate exists on disk, so the command has no other
                // candidate to find.
                host.Write(alternate, "");
                host.Open(name, "");
                host.Run("ToggleHandCPP");
                Assert.Equal(Path.Combine(host.Folder, alternate), host.Dte.ActiveDocument.FullName);
            }
        }

        [Fact]
        public void ToggleHandCPPActivatesAnOpenAlternateAndReportsAMissingOne()
        {
            using (Host host = new Host())
            {
                Document header = host.Open("a.h", "");
                host.Open("a.cpp", "");
                host.Run("ToggleHandCPP");
                // An alternate that is already open is activated, not opened a second time; the
                // count of 2 proves it.
                Assert.Same(header, host.Dte.ActiveDocument);
                Assert.Equal(2, host.Dte.Documents.Cast<Document>().Count());

                host.Open("b.cpp", "");
                host.Run("ToggleHandCPP");
                // A missing alternate is reported in the output rather than raised, so Run does
                // not fail.
                Assert.Contains("Can't find alternate file for b.cpp", host.Output);

                // Code-behind without a page is not toggled.
                host.Open("c.cs", "");
                // With no page beside c.cs, QueryStatus leaves Enabled clear, and running the
                // command would throw ArgumentException.
                Assert.Equal((vsCommandStatus)0, host.Status("ToggleHandCPP") & Enabled);
            }
        }

        [Fact]
        public void ToggleReadonlyFlipsTheAttributeAndIsLatchedWhileReadOnly()
        {
            using (Host host = new Host())
            {
                Document doc = host.Open("a.txt", "");
                Assert.Equal(vsCommandStatus.vsCommandStatusSupported | Enabled, host.Status("ToggleReadonly"));
                host.Run("ToggleReadonly");
                Assert.True(new FileInfo(doc.FullName).IsReadOnly);
                Assert.Contains(doc.FullName + " is now read-only", host.Output);
                // The Latched bit is added only while the file is read-only; the second toggle
                // clears the attribute again.
                Assert.Equal(vsCommandStatus.vsCommandStatusSupported | Enabled | vsCommandStatus.vsCommandStatusLatched, host.Status("ToggleReadonly"));
                host.Run("ToggleReadonly");
                Assert.False(new FileInfo(doc.FullName).IsReadOnly);
                Assert.Contains(doc.FullName + " is now writeable", host.Output);
            }
        }

        [Fact]
        public void FormatCMLReformatsKeepingABackupAndReopens()
        {
            using (Host host = new Host())
            {
                string path = host.Open("f.cml", "algorithm\nif a\nb = 1;\nendif\n").FullName;
                host.Run("FormatCML");
                // The command closes and then reopens the document, so the test polls instead of
                // reading ActiveDocument right after Run.
                Host.WaitFor(() => host.Dte.ActiveDocument != null);
                Assert.Equal(path, host.Dte.ActiveDocument.FullName);
                Assert.Equal("algorithm\n\tif a\n\t\tb = 1;\n\tendif\n", File.ReadAllText(path).Replace("\r\n", "\n"));
                Assert.Equal("algorithm\nif a\nb = 1;\nendif\n", File.ReadAllText(path + ".bak"));
                Assert.Contains("CAMEL Format: Complete.", host.Output);

                // A backup that cannot be made leaves the source as it is.
                path = host.Open("h.cml", "if a\nb\n").FullName;
                // A non-empty folder at the backup's path stops the .bak from being written, and
                // the source must then stay as it was.
                Directory.CreateDirectory(path + ".bak/x");
                host.Run("FormatCML");
                Host.WaitFor(() => host.Dte.ActiveDocument.FullName == path);
                Assert.Equal("if a\nb\n", File.ReadAllText(path));

                host.Open("a.txt", "");
                Assert.Equal((vsCommandStatus)0, host.Status("FormatCML") & Enabled);
            }
        }

        [Fact]
        public void FormatCMLLeavesAModifiedFileThatTheUserDidNotSave()
        {
            using (Host host = new Host())
            {
                Document doc = host.Open("g.cml", "if a\nb\nendif\n");
                ((TextDocument)doc.Object("TextDocument")).StartPoint.CreateEditPoint().Insert("x");
                TextReader oldIn = Console.In;
                Console.SetIn(new StringReader("n\n"));
                try
                {
                    host.Run("FormatCML");
                }
                finally
                {
                    Console.SetIn(oldIn);
                }
                Assert.False(doc.Saved);
                // With no other document open, closing leaves the main window active, whose
                // Document is null.
                Assert.Null(host.Dte.ActiveDocument);
                Assert.Equal("if a\nb\nendif\n", File.ReadAllText(doc.FullName));
                Assert.False(File.Exists(doc.FullName + ".bak"));
            }
        }

        [Fact]
        public void OpenContainingFolderStartsExplorerOnTheFolder()
        {
            using (Host host = new Host())
            {
                string bin = Path.Combine(host.Folder, "bin");
                Directory.CreateDirectory(bin);
                string script = Path.Combine(bin, "explorer.exe");
                // A script named explorer.exe, placed first on PATH, writes its first argument to
                // "asked", so the test sees which folder the command asked for. The echo adds the
                // trailing "\n".
                File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/asked\"\n");
                System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                try
                {
                    host.Open("a.txt", "");
                    host.Run("OpenContainingFolder");
                    string asked = Path.Combine(bin, "asked");
                    Host.WaitFor(() => File.Exists(asked));
                    Assert.Equal(host.Folder + "\n", File.ReadAllText(asked));
                }
                finally
                {
                    // PATH is restored even when an assertion fails, so later tests in the process
                    // do not find the fake explorer.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }
    }
}
