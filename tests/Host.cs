using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BriviLix.Tests
{
    /// <summary>
    /// Loads Connect into the Visual Studio stand-in as the start does, with its files in a new
    /// folder, Office found as the given version ("12.0", "11.0" or none), and the output pane
    /// captured. The registry and the user's dictionary folder are this test run's own.
    /// </summary>
    sealed class Host : IDisposable
    {
        static Host()
        {
            string root = Path.Combine(Path.GetTempPath(), "brivilix" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        }

        public readonly DTE2 Dte = new DTE2();
        public readonly Connect Connect = new Connect();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "proj" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Asked = new List<string>();
        private readonly StringWriter m_Out = new StringWriter();
        private readonly TextWriter m_OldOut = Console.Out;

        public Host(string office = "12.0")
        {
            Directory.CreateDirectory(Folder);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Office", false);
            if (office != null)
                Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Office\\" + office + "\\Common\\InstallRoot", "Path", Folder);
            Console.SetOut(m_Out);
            AddIn addIn = new AddIn("BriviLix.Connect");
            addIn.Object = Connect;
            Array custom = new object[0];
            Connect.OnConnection(Dte, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);
        }

        public string Output { get { return m_Out.ToString(); } }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public Document Open(string name, string text)
        {
            Dte.OpenFile(null, Write(name, text));
            return Dte.ActiveDocument;
        }

        /// <summary>The file's text after the host's Save All.</summary>
        public string Saved(string name)
        {
            Dte.Documents.SaveAll();
            return File.ReadAllText(Path.Combine(Folder, name));
        }

        public vsCommandStatus Status(string command)
        {
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            Connect.QueryStatus("BriviLix.Connect." + command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return status;
        }

        /// <summary>Runs the command through the stand-in. Each spelling dialog is answered in
        /// turn from a timer on this thread while it is modal, by Ignore when the answers run out;
        /// the words that it asked about are kept in Asked.</summary>
        public void Run(string command, params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Form form = Application.OpenForms.OfType<SpellCheckerForm>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    Asked.Add(form.Controls["Word"].Text);
                    (queue.Count > 0 ? queue.Dequeue() : Press("IgnoreButton"))(form);
                };
                timer.Start();
                Dte.ExecuteCommand("BriviLix.Connect." + command);
            }
        }

        /// <summary>Waits up to ten seconds for work that another thread or process does.</summary>
        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                System.Threading.Thread.Sleep(50);
        }

        public static Action<Form> Press(string button, string text = null)
        {
            return form =>
            {
                if (text != null)
                    form.Controls["Word"].Text = text;
                ((Button)form.Controls[button]).PerformClick();
            };
        }

        public void Dispose()
        {
            Array custom = new object[0];
            Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Console.SetOut(m_OldOut);
            Directory.Delete(Folder, true);
        }
    }
}
