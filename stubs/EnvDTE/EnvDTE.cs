// Visual Studio stand-in. Visual Studio is the host program that loads BriviLix; it is not
// rebuilt here. This assembly holds only the automation types and members that BriviLix calls,
// under Visual Studio's namespaces (EnvDTE, EnvDTE80, Extensibility and
// Microsoft.VisualStudio.CommandBars). Its editor keeps each open file as a buffer of lines,
// its output pane writes to standard output, and its command dispatch asks the add-in's
// QueryStatus before calling Exec, as the host does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Extensibility
{
    public enum ext_ConnectMode { ext_cm_UISetup = 5 }
    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0 }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}

namespace Microsoft.VisualStudio.CommandBars
{
    public class CommandBar
    {
        public readonly List<EnvDTE.Command> Controls = new List<EnvDTE.Command>();
    }

    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> m_Bars = new Dictionary<string, CommandBar>();

        /// <summary>
        /// An unknown bar name yields a new empty bar in this stub, whereas Visual Studio's
        /// CommandBars holds only bars that exist.
        /// </summary>
        public CommandBar this[object Index]
        {
            get
            {
                string name = (string)Index;
                if (!m_Bars.ContainsKey(name))
                    m_Bars[name] = new CommandBar();
                return m_Bars[name];
            }
        }
    }
}

namespace EnvDTE
{
    public enum vsCommandStatus { vsCommandStatusUnsupported = 0, vsCommandStatusSupported = 1, vsCommandStatusEnabled = 2, vsCommandStatusLatched = 4 }
    public enum vsCommandStatusTextWanted { vsCommandStatusTextWantedNone = 0 }
    public enum vsCommandExecOption { vsCommandExecOptionDoDefault = 0 }
    public enum vsSaveChanges { vsSaveChangesPrompt = 3 }

    public interface IDTCommandTarget
    {
        void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText);
        void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled);
    }

    public delegate void _dispDocumentEvents_DocumentOpenedEventHandler(Document Document);

    public class DocumentEvents
    {
        public event _dispDocumentEvents_DocumentOpenedEventHandler DocumentOpened;

        internal void RaiseOpened(Document document)
        {
            if (DocumentOpened != null)
                DocumentOpened(document);
        }
    }

    public class Events
    {
        private readonly DocumentEvents m_DocumentEvents = new DocumentEvents();
        public DocumentEvents DocumentEvents { get { return m_DocumentEvents; } }
    }

    public class AddIn
    {
        public AddIn(string progID) { ProgID = progID; }
        public string ProgID { get; private set; }
        /// <summary>The add-in's own object, which receives QueryStatus and Exec.</summary>
        public object Object { get; set; }
    }

    public class Command
    {
        internal Command(AddIn addIn, string name) { AddIn = addIn; Name = name; }
        public string Name { get; private set; }
        public AddIn AddIn { get; private set; }

        public void AddControl(object Owner, int Position)
        {
            ((Microsoft.VisualStudio.CommandBars.CommandBar)Owner).Controls.Insert(Position - 1, this);
        }
    }

    public class Commands : IEnumerable
    {
        private readonly List<Command> m_Commands = new List<Command>();

        /// <summary>The command's full name is the add-in's ProgID, a dot and the name.</summary>
        public Command AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
        {
            // This stub ignores the button text, tooltip, bitmap, contexts and status flags. It
            // also adds a second command under a name already registered, which Visual Studio
            // refuses.
            Command command = new Command(AddInInstance, AddInInstance.ProgID + "." + Name);
            m_Commands.Add(command);
            return command;
        }

        public Command Item(object index)
        {
            Command command = m_Commands.Find(c => c.Name == (string)index);
            if (command == null)
                throw new ArgumentException("Command \"" + index + "\" is not valid.");
            return command;
        }

        public IEnumerator GetEnumerator() { return m_Commands.GetEnumerator(); }
    }

    public class OutputWindowPane
    {
        public void OutputString(string Text) { Console.Write(Text); }
        /// <summary>The stand-in has one console, which is always shown.</summary>
        public void Activate() { }
    }

    public class OutputWindowPanes
    {
        /// <summary>
        /// The pane name is ignored and every call returns a new pane; in Visual Studio the name
        /// labels the pane in the Output window.
        /// </summary>
        public OutputWindowPane Add(string Name) { return new OutputWindowPane(); }
    }

    public class OutputWindow
    {
        private readonly OutputWindowPanes m_Panes = new OutputWindowPanes();
        public OutputWindowPanes OutputWindowPanes { get { return m_Panes; } }
    }

    public class Project
    {
        internal Project(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The stand-in's project of a file is named after the file's folder.</summary>
    public class ProjectItem
    {
        internal ProjectItem(string fileName)
        {
            ContainingProject = new Project(System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(fileName)));
        }
        public Project ContainingProject { get; private set; }
    }

    public class Window
    {
        private readonly EnvDTE80.DTE2 m_Dte;

        internal Window(EnvDTE80.DTE2 dte, string kind, Document document) { m_Dte = dte; Kind = kind; Document = document; }
        public string Kind { get; private set; }
        public Document Document { get; private set; }
        /// <summary>The stand-in has no native window; 0 serves as a dialog's owner.</summary>
        public int HWnd { get { return 0; } }
        public void Activate() { m_Dte.SetActiveWindow(this); }
    }

    public class Document
    {
        private readonly EnvDTE80.DTE2 m_Dte;
        private readonly TextDocument m_Text;
        private readonly string m_NewLine;

        internal Document(EnvDTE80.DTE2 dte, string fileName)
        {
            m_Dte = dte;
            FullName = fileName;
            string text = File.ReadAllText(fileName);
            m_NewLine = text.Contains("\r\n") ? "\r\n" : "\n";
            m_Text = new TextDocument(this, text.Replace("\r\n", "\n").Split('\n'));
            Window = new Window(dte, "Document", this);
            ProjectItem = new ProjectItem(fileName);
            Saved = true;
            switch (System.IO.Path.GetExtension(fileName).ToLower())
            {
                case ".c": case ".cpp": case ".h": case ".hpp": case ".idl": case ".rc": case ".rc2":
                    Language = "C/C++"; break;
                case ".cs": Language = "CSharp"; break;
                case ".vb": Language = "Basic"; break;
                case ".htm": case ".html": case ".xhtml": case ".asp": case ".aspx": case ".ascx": case ".asmx": case ".asax":
                    Language = "HTML"; break;
                case ".xml": case ".xsl": Language = "XML"; break;
                default: Language = "Plain Text"; break;
            }
        }

        public string FullName { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(FullName); } }
        /// <summary>The document's folder, ending in the directory separator.</summary>
        public string Path { get { return System.IO.Path.GetDirectoryName(FullName) + System.IO.Path.DirectorySeparatorChar; } }
        public string Language { get; set; }
        public bool Saved { get; set; }
        public ProjectItem ProjectItem { get; private set; }
        internal Window Window { get; private set; }

        public void Activate() { Window.Activate(); }

        public object Object(string ModelKind) { return ModelKind == "TextDocument" ? m_Text : null; }

        public void Save()
        {
            File.WriteAllText(FullName, string.Join(m_NewLine, m_Text.Lines));
            Saved = true;
        }

        /// <summary>With Prompt, a modified document asks on the console whether to save it;
        /// any answer but yes closes it unsaved.</summary>
        public void Close(vsSaveChanges Save)
        {
            // The Save argument is not read here: any unsaved document is always asked about on
            // the console.
            if (!Saved)
            {
                Console.Write("Save changes to " + FullName + "? (y/n) ");
                string answer = Console.In.ReadLine();
                if (answer != null && answer.Trim().ToLower().StartsWith("y"))
                    this.Save();
            }
            m_Dte.CloseDocument(this);
        }
    }

    public class Documents : IEnumerable
    {
        private readonly List<Document> m_Documents = new List<Document>();

        internal void Add(Document document) { lock (m_Documents) m_Documents.Add(document); }
        internal void Remove(Document document) { lock (m_Documents) m_Documents.Remove(document); }

        /// <summary>Enumerates a copy, so that a document opened meanwhile does not break it.</summary>
        public IEnumerator GetEnumerator() { lock (m_Documents) return m_Documents.ToArray().GetEnumerator(); }

        public void SaveAll()
        {
            foreach (Document document in this)
                if (!document.Saved)
                    document.Save();
        }
    }

    public class TextDocument
    {
        internal readonly List<string> Lines;

        internal TextDocument(Document parent, string[] lines)
        {
            Parent = parent;
            Lines = new List<string>(lines);
            Selection = new TextSelection(this);
        }

        internal Document Parent { get; private set; }
        public string Language { get { return Parent.Language; } }
        public TextPoint StartPoint { get { return new TextPoint(this, 1, 1); } }
        public TextSelection Selection { get; private set; }
    }

    public class TextPoint
    {
        protected readonly TextDocument m_Text;

        internal TextPoint(TextDocument text, int line, int lineCharOffset) { m_Text = text; Line = line; LineCharOffset = lineCharOffset; }
        /// <summary>1-based, as both offsets are.</summary>
        public int Line { get; protected set; }
        public int LineCharOffset { get; protected set; }
        public EditPoint CreateEditPoint() { return new EditPoint(m_Text, Line, LineCharOffset); }
        internal bool Before(TextPoint other) { return Line < other.Line || (Line == other.Line && LineCharOffset < other.LineCharOffset); }
    }

    public class EditPoint : TextPoint
    {
        internal EditPoint(TextDocument text, int line, int lineCharOffset) : base(text, line, lineCharOffset) { }

        private string Text { get { return m_Text.Lines[Line - 1]; } set { m_Text.Lines[Line - 1] = value; m_Text.Parent.Saved = false; } }

        public int LineLength { get { return Text.Length; } }
        public bool AtEndOfDocument { get { return Line == m_Text.Lines.Count && LineCharOffset > LineLength; } }

        public void StartOfDocument() { Line = 1; LineCharOffset = 1; }

        /// <summary>Past the last line, the point stops at the end of the document.</summary>
        public void LineDown(int Count)
        {
            bool past = Line + Count > m_Text.Lines.Count;
            Line = Math.Min(Line + Count, m_Text.Lines.Count);
            LineCharOffset = past ? LineLength + 1 : Math.Min(LineCharOffset, LineLength + 1);
        }

        public void MoveToLineAndOffset(int Line, int Offset)
        {
            if (Line < 1 || Line > m_Text.Lines.Count || Offset < 1 || Offset > m_Text.Lines[Line - 1].Length + 1)
                throw new ArgumentException("The line or offset is out of range.");
            this.Line = Line;
            LineCharOffset = Offset;
        }

        /// <summary>Text from this point on its line.</summary>
        public string GetText(int Count)
        {
            return Text.Substring(LineCharOffset - 1, Math.Min(Count, LineLength - LineCharOffset + 1));
        }

        public void Delete(int Count)
        {
            // Count is clamped at the line's end here, so a line break is never deleted; in Visual
            // Studio the count runs on into following lines.
            Text = Text.Remove(LineCharOffset - 1, Math.Min(Count, LineLength - LineCharOffset + 1));
        }

        public void Insert(string Text)
        {
            this.Text = this.Text.Insert(LineCharOffset - 1, Text);
            LineCharOffset += Text.Length;
        }

        internal EditPoint CharRight(int Count)
        {
            // The offset stops at the end of the line here, while Visual Studio's selection moves
            // on to the next line.
            return new EditPoint(m_Text, Line, Math.Min(LineCharOffset + Count, LineLength + 1));
        }
    }

    public class TextSelection
    {
        private EditPoint m_Anchor;
        private EditPoint m_Active;

        internal TextSelection(TextDocument text) { m_Anchor = m_Active = new EditPoint(text, 1, 1); }

        public TextPoint TopPoint { get { return m_Active.Before(m_Anchor) ? m_Active : m_Anchor; } }

        public void MoveToPoint(TextPoint Point, bool Extend)
        {
            m_Active = Point.CreateEditPoint();
            if (!Extend)
                m_Anchor = m_Active;
        }

        public void CharRight(bool Extend, int Count)
        {
            m_Active = m_Active.CharRight(Count);
            if (!Extend)
                m_Anchor = m_Active;
        }
    }
}

namespace EnvDTE80
{
    using EnvDTE;

    public class ToolWindows
    {
        private readonly OutputWindow m_OutputWindow = new OutputWindow();
        public OutputWindow OutputWindow { get { return m_OutputWindow; } }
    }

    public class DTE2
    {
        private readonly Documents m_Documents = new Documents();
        private readonly Events m_Events = new Events();
        private readonly Commands m_Commands = new Commands();
        private readonly Microsoft.VisualStudio.CommandBars.CommandBars m_CommandBars = new Microsoft.VisualStudio.CommandBars.CommandBars();
        private readonly ToolWindows m_ToolWindows = new ToolWindows();

        public DTE2()
        {
            MainWindow = ActiveWindow = new Window(this, "MainWindow", null);
        }

        public Window MainWindow { get; private set; }
        public Window ActiveWindow { get; private set; }
        public Document ActiveDocument { get { return ActiveWindow.Document; } }
        public Documents Documents { get { return m_Documents; } }
        public Events Events { get { return m_Events; } }
        public Commands Commands { get { return m_Commands; } }
        public object CommandBars { get { return m_CommandBars; } }
        public ToolWindows ToolWindows { get { return m_ToolWindows; } }

        /// <summary>Reads the file, raises DocumentOpened and makes the document active.</summary>
        public Window OpenFile(string ViewKind, string FileName)
        {
            // The view kind is ignored, and opening a file that is already open makes a second
            // Document here. Visual Studio instead activates the open one.
            Document document = new Document(this, FileName);
            m_Documents.Add(document);
            m_Events.DocumentEvents.RaiseOpened(document);
            document.Activate();
            return document.Window;
        }

        /// <summary>Runs a registered command as the host does: QueryStatus first, and Exec only
        /// when the command is enabled.</summary>
        public void ExecuteCommand(string CommandName, string CommandArgs = "")
        {
            IDTCommandTarget target = (IDTCommandTarget)m_Commands.Item(CommandName).AddIn.Object;
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            target.QueryStatus(CommandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                throw new ArgumentException("Command \"" + CommandName + "\" is not available.");
            object varIn = CommandArgs, varOut = null;
            bool handled = false;
            target.Exec(CommandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
        }

        internal void SetActiveWindow(Window window) { ActiveWindow = window; }

        internal void CloseDocument(Document document)
        {
            m_Documents.Remove(document);
            if (ActiveWindow == document.Window)
            {
                ActiveWindow = MainWindow;
                foreach (Document open in m_Documents)
                    ActiveWindow = open.Window;
            }
        }
    }
}
