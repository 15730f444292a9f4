using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Extensibility;

namespace BriviLix
{
    /// <summary>
    /// Does Visual Studio's part and no more: loads the add-in into the stand-in, opens the file
    /// named first, runs each command named after it, saves what was left modified and unloads.
    /// Usage: BriviLixHost FILE [COMMAND ...], COMMAND one of the add-in's five commands.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: BriviLixHost FILE [ToggleHandCPP|ToggleReadonly|FormatCML|CheckSpelling|OpenContainingFolder ...]");
                return 2;
            }
            DTE2 dte = new DTE2();
            AddIn addIn = new AddIn("BriviLix.Connect");
            Connect connect = new Connect();
            addIn.Object = connect;
            Array custom = new object[0];
            connect.OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);

            dte.OpenFile(null, Path.GetFullPath(args[0]));
            for (int i = 1; i < args.Length; i++)
            {
                try
                {
                    dte.ExecuteCommand("BriviLix.Connect." + args[i]);
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            dte.Documents.SaveAll();
            connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            return 0;
        }
    }
}
