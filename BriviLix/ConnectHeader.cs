/*
 * Connect is a Visual Studio add-in command target that adds five editor commands and changes the
 * language of some files as they open. QueryStatus enables or greys out each command from the
 * active document's extension or file state, and Exec sends the same command names to their
 * handlers. ToggleHandCPP opens a companion file, and FormatCML closes a CAMEL file and hands it
 * to a worker thread that formats it and reopens it. SpellChecker picks the text to check from the
 * document type that GetLanguageSpecifications sets, and CheckSentence sends each word to the Word
 * wrapper and writes any replacement into the editor. All status and error messages go to the
 * m_Output pane.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE;
using EnvDTE80;

namespace BriviLix
{
	public partial class Connect : Extensibility.IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// Root automation object; every lookup of the active window, active document, open
		/// documents and file opening goes through it.
		/// </summary>
		private DTE2 _applicationObject;
		private AddIn _addInInstance;
		/// <summary>
		/// Output pane that receives every message, including those from the catch blocks, so it
		/// must be set before any command or event arrives.
		/// </summary>
		private OutputWindowPane m_Output;
		private DocumentEvents m_DocEvents;
		/// <summary>
		/// Created on the first SpellChecker call and kept afterwards; if it exists but is not
		/// valid, DocumentSupportsSpellCheck disables the spelling command.
		/// </summary>
		private WordWrapper m_objSpelling;
		private Microsoft.Office.Interop.Word.Dictionary m_Dictionary;
		private System.Threading.Thread m_WorkerThread;
		/// <summary>
		/// Lower-cased path of the last file sent to the formatter.
		/// </summary>
		private string m_CAMELFilename;
		private Queue m_MyCommands = new Queue();

		private enum DocType
		{
			Code,		// code files.  No additional support for code
			Interface,	// IDL files.  no additional support for code
			Text,		// plain text files.  Use more advanced parsing techniques
			Tagged,		// Any file with embedded tags, like HTML and XML
			Resource	// rc & rc2 file.
		}

		public Connect()
		{
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		/// <summary>
		/// The status is set only when no command text is requested; an unknown command name leaves
		/// status as it came in.
		/// </summary>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			try
			{
				if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
				{
					if (commandName == "BriviLix.Connect.ToggleHandCPP")
					{
						// Supported without Enabled keeps the command visible but greyed out for
						// files it cannot handle.
						if (DocumentSupportsToggleHandCPP())
							status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
						else
							status = vsCommandStatus.vsCommandStatusSupported;
						return;
					}
					if (commandName == "BriviLix.Connect.ToggleReadonly")
					{
						bool isReadOnly = false;
						// Latched shows the command as checked while the file on disk is
						// read-only.
						if (DocumentSupportsReadonly(ref isReadOnly))
							status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled |
								(isReadOnly ? vsCommandStatus.vsCommandStatusLatched : vsCommandStatus.vsCommandStatusUnsupported);
						else
							status = vsCommandStatus.vsCommandStatusSupported;
						return;
					}
					if (commandName == "BriviLix.Connect.FormatCML")
					{
						if (DocumentSupportsFormatCML())
							status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
						else
							status = vsCommandStatus.vsCommandStatusSupported;
						return;
					}
					if (commandName == "BriviLix.Connect.CheckSpelling")
					{
						if (DocumentSupportsSpellCheck())
							status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
						else
							status = vsCommandStatus.vsCommandStatusSupported;
						return;
					}
					if (commandName == "BriviLix.Connect.OpenContainingFolder")
					{
						Document doc = GetActiveDocument();
						// With no active document the status is left unchanged.
						if (doc != null)
						{
							if (File.Exists(doc.FullName))
								status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
							else
								status = vsCommandStatus.vsCommandStatusSupported;
						}
						return;
					}
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString("An unexpected error occurred in QueryStatus:\n" + ex.ToString() + "\n");
			}
		}

		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Stays false for any name or option not matched below, so the host can route the
			// command elsewhere.
			handled = false;
			try
			{
				if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
				{
					if (commandName == "BriviLix.Connect.ToggleHandCPP")
					{
						ToggleHandCPP();
						handled = true;
						return;
					}
					if (commandName == "BriviLix.Connect.ToggleReadonly")
					{
						ToggleReadOnly();
						handled = true;
						return;
					}
					if (commandName == "BriviLix.Connect.FormatCML")
					{
						FormatCML();
						handled = true;
						return;
					}
					if (commandName == "BriviLix.Connect.CheckSpelling")
					{
						SpellChecker();
						handled = true;
						return;
					}
					if (commandName == "BriviLix.Connect.OpenContainingFolder")
					{
						OpenContainingFolder();
						handled = true;
						return;
					}
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString("An unexpected error occurred in Exec:\n" + ex.ToString() + "\n");
				m_Output.Activate();
			}
		}

		public void DocumentOpened(Document d)
		{
			try
			{
				if (d != null)
				{
					string extension = Path.GetExtension(d.Name);
					// Only documents the IDE opened as plain text are changed; the language and
					// extension comparisons ignore case.
					if (d.Language != null && string.Compare(d.Language, "plain text", true, CultureInfo.CurrentCulture) == 0)
					{
						if (string.Compare(extension, ".cml", true, CultureInfo.CurrentCulture) == 0)
						{
							m_Output.OutputString("CAMEL source file opened: " + d.Name + " (" + d.Language + "). Setting Language to C++ to enable syntax highlighting.\n");
							d.Language = "C/C++";
						}
						else if (string.Compare(extension, ".cmh", true, CultureInfo.CurrentCulture) == 0)
						{
							m_Output.OutputString("CAMEL header file opened: " + d.Name + " (" + d.Language + "). Setting Language to C++ to enable syntax highlighting.\n");
							d.Language = "C/C++";
						}
						else if (string.Compare(extension, ".pcl", true, CultureInfo.CurrentCulture) == 0)
						{
							m_Output.OutputString("CAMEL PCL file opened: " + d.Name + " (" + d.Language + "). Setting Language to C++ to enable syntax highlighting.\n");
							d.Language = "C/C++";
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString("An unexpected error occurred in DocumentOpened:\n" + ex.ToString() + "\n");
			}
		}

		/// <summary>
		/// Returns ActiveDocument only while a document window is active, so a focused tool window
		/// gives null; any failure while reading the window also gives null.
		/// </summary>
		private Document GetActiveDocument()
		{
			try
			{
				Window window = _applicationObject.ActiveWindow;
				if (window != null && window.Kind != null && window.Kind.ToLower() == "document")
				{
					return _applicationObject.ActiveDocument;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		private bool DocumentSupportsToggleHandCPP()
		{
			string fileName = "<Unknown>";
			string extension = "<Unknown>";
			try
			{
				Document doc = GetActiveDocument();
				if (doc != null)
				{
					// The path is lower-cased, so the switch cases and the companion file names
					// built from it are all lower case.
					fileName = doc.FullName.ToLower();
					extension = Path.GetExtension(fileName);
					if (extension.Length > 0)
					{
						string baseName = fileName.Substring(0, fileName.Length - extension.Length);
						switch (extension)
						{
							case ".cpp":
							case ".cml":
							case ".cmh":
							case ".idl":
							case ".c":
							case ".h":
							case ".hpp":
							case ".rc":
							case ".rc2":
							case ".aspx":
							case ".ascx":
							case ".asmx":
							case ".asax":
								return true;
							// Code-behind files count only when a page with the same base name
							// exists, e.g. default.cs is enabled when default.aspx sits beside it;
							// otherwise control falls through to the final false.
							case ".cs":
							case ".vb":
								if (File.Exists(baseName + ".aspx"))
									return true;
								break;
							default:
								return false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString(string.Format("{0} An error has occurred in DocumentSupportsToggleHandCPP(): Document {1} Extension {2}\nException: {3}\n",
					DateTime.Now.ToString("G"), fileName, extension, ex.ToString()));
			}
			return false;
		}

		/// <summary>
		/// Returns true whenever there is an active document, and sets isReadOnly from the file's
		/// attribute; a file that is not on disk throws in GetAttributes and gives false.
		/// </summary>
		private bool DocumentSupportsReadonly(ref bool isReadOnly)
		{
			isReadOnly = false;
			try
			{
				Document doc = GetActiveDocument();
				if (doc != null)
				{
					if ((File.GetAttributes(doc.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						isReadOnly = true;
					return true;
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString(string.Format("{0} - An error has occurred in DocumentSupportsReadonly()\nException: {1}\n", DateTime.Now.ToString("G"), ex.ToString()));
			}
			return false;
		}

		private bool DocumentSupportsFormatCML()
		{
			Document doc = GetActiveDocument();
			if (doc != null)
			{
				string fileName = doc.FullName.ToLower();
				string extension = Path.GetExtension(fileName);
				if (extension == ".cml" || extension == ".cmh")
					return true;
			}
			return false;
		}

		/// <summary>
		/// Once the Word wrapper has failed, the command stays disabled without looking at the
		/// document.
		/// </summary>
		private bool DocumentSupportsSpellCheck()
		{
			if (m_objSpelling != null && !m_objSpelling.valid)
				return false;

			string documentName = "<Unknown>";
			try
			{
				Document doc = GetActiveDocument();
				if (doc != null)
				{
					string fileName = doc.FullName.ToLower();
					string extension = Path.GetExtension(fileName);
					if (extension.Length > 0)
					{
						switch (extension)
						{
							case ".cpp":
							case ".cml":
							case ".cmh":
							case ".idl":
							case ".c":
							case ".h":
							case ".hpp":
							case ".cs":
							case ".vb":
							case ".html":
							case ".xhtml":
							case ".xml":
							case ".xsl":
							case ".txt":
							case ".htm":
							case ".asp":
							case ".aspx":
							case ".ascx":
							case ".asmx":
							case ".asax":
							case ".rc":
							case ".rc2":
								return true;
							default:
								return false;
						}
					}
					m_Output.OutputString("Cant get extension from active document: " + doc.FullName + "\n");
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString(string.Format("{0} - An error has occurred in DocumentSupportsSpellCheck(). Document {1}\nException: {2}\n", DateTime.Now.ToString("G"), documentName, ex.ToString()));
			}
			return false;
		}

		/// <summary>
		/// Maps the active file's extension to a companion file in the same folder and activates
		/// it, reusing an open window when there is one.
		/// </summary>
		private void ToggleHandCPP()
		{
			Document doc = GetActiveDocument();
			if (doc == null)
				return;

			string fileName = doc.FullName.ToLower();
			int dot = fileName.LastIndexOf('.');
			// A dot at index 0 or no dot at all gives no extension, and only the message in the
			// else branch is written.
			if (dot > 0)
			{
				string extension = fileName.Substring(dot + 1);
				string basePath = fileName.Substring(0, dot);
				string alternate = "";

				switch (extension)
				{
					case "cpp":
					case "c":
					case "idl":
						if (File.Exists(basePath + ".h"))
							alternate = basePath + ".h";
						else if (File.Exists(basePath + ".hpp"))
							alternate = basePath + ".hpp";
						break;
					case "cml":
						if (File.Exists(basePath + ".cmh"))
							alternate = basePath + ".cmh";
						break;
					case "cmh":
						if (File.Exists(basePath + ".cml"))
							alternate = basePath + ".cml";
						break;
					case "h":
					case "hpp":
						if (File.Exists(basePath + ".cpp"))
							alternate = basePath + ".cpp";
						else if (File.Exists(basePath + ".c"))
							alternate = basePath + ".c";
						else
						{
							// Headers with no matching source fall back to the project's resource
							// script in the header's folder, e.g. c:\work\app\view.h in project
							// App looks for c:\work\app\app.rc and then app.rc2.
							int slash = basePath.LastIndexOf(Path.DirectorySeparatorChar);
							if (slash > 0)
							{
								string projectBase = basePath.Substring(0, slash + 1);
								projectBase += doc.ProjectItem.ContainingProject.Name.ToLower();
								if (File.Exists(projectBase + ".rc"))
									alternate = projectBase + ".rc";
								else if (File.Exists(projectBase + ".rc2"))
									alternate = projectBase + ".rc2";
							}
						}
						break;
					case "rc":
					case "rc2":
						// Resource scripts go to resource.h in the folder that doc.Path gives.
						if (File.Exists(doc.Path.ToLower() + "resource.h"))
							alternate = doc.Path.ToLower() + "resource.h";
						break;
					case "cs":
						if (File.Exists(basePath + ".aspx"))
							alternate = basePath + ".aspx";
						break;
					case "vb":
						if (File.Exists(basePath + ".aspx"))
							alternate = basePath + ".aspx";
						break;
					case "aspx":
					case "ascx":
					case "asmx":
					case "asax":
						if (File.Exists(basePath + ".cs"))
							alternate = basePath + ".cs";
						else if (File.Exists(basePath + ".vb"))
							alternate = basePath + ".vb";
						break;
				}

				if (alternate.Length > 0)
				{
					// Both sides are lower-cased, so an already open companion is matched and
					// activated instead of being opened a second time.
					foreach (Document openDoc in _applicationObject.Documents)
					{
						if (openDoc.FullName.ToLower() == alternate)
						{
							openDoc.Activate();
							return;
						}
					}
					try
					{
						Window window = _applicationObject.OpenFile(null, alternate);
						window.Activate();
					}
					catch (Exception)
					{
						m_Output.OutputString(string.Format("{0} - Unable to open {1}\n", DateTime.Now.ToString("G"), alternate));
						m_Output.Activate();
					}
				}
				else
				{
					m_Output.OutputString(string.Format("{0} - Can't find alternate file for {1}\n", DateTime.Now.ToString("G"), doc.Name));
					m_Output.Activate();
				}
			}
			else
			{
				m_Output.OutputString(string.Format("{0} - Can't get an active window\n", DateTime.Now.ToString("G")));
				m_Output.Activate();
			}
		}

		/// <summary>
		/// Flips only the ReadOnly bit and keeps the other attributes, then reports the new state.
		/// </summary>
		private void ToggleReadOnly()
		{
			Document doc = GetActiveDocument();
			if (doc != null)
			{
				FileAttributes attributes = File.GetAttributes(doc.FullName);
				if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					attributes &= ~FileAttributes.ReadOnly;
				else
					attributes |= FileAttributes.ReadOnly;
				File.SetAttributes(doc.FullName, attributes);
				m_Output.OutputString(doc.FullName + " is now " + ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "read-only" : "writeable") + "\n");
			}
		}

		/// <summary>
		/// The file is closed first so the formatter works on the saved file on disk; the worker
		/// thread starts only if doc.Saved is true after the close.
		/// </summary>
		private void FormatCML()
		{
			if (DocumentSupportsFormatCML())
			{
				Window window = _applicationObject.ActiveWindow;
				if (window.Kind.ToLower() == "document")
				{
					Document doc = _applicationObject.ActiveDocument;
					m_CAMELFilename = doc.FullName.ToLower();
					doc.Close(vsSaveChanges.vsSaveChangesPrompt);
					if (doc.Saved)
					{
						// Formatting runs on a separate thread. It is handed its own copy of the
						// name, so another FormatCML started before this one finishes does not
						// change the file that this thread formats and reopens.
						m_WorkerThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(WorkerThreadFunction));
						m_WorkerThread.Name = "CAMEL Formatter Thread";
						m_WorkerThread.Start(m_CAMELFilename);
					}
				}
			}
		}

		private void OpenContainingFolder()
		{
			try
			{
				Document doc = GetActiveDocument();
				if (doc != null)
				{
					string folder = Path.GetDirectoryName(doc.FullName);
					System.Diagnostics.Process process = new System.Diagnostics.Process();
					process.StartInfo.FileName = "explorer.exe";
					// The folder is quoted so paths that contain spaces reach explorer as one
					// argument.
					process.StartInfo.Arguments = "\"" + folder + "\"";
					process.Start();
				}
			}
			catch (Exception ex)
			{
				m_Output.OutputString(string.Format("{0} - An unexpected exception occurred in OpenContainingFolder:\n{1}\n", DateTime.Now.ToString("G"), ex.ToString()));
				m_Output.Activate();
			}
		}

		/// <summary>
		/// Runs on the worker thread: formats the given file, then reopens it in the editor; a
		/// failure to reopen is written to the output pane.
		/// </summary>
		private void WorkerThreadFunction(object filename)
		{
			m_Output.OutputString("Starting Formatter Thread\n");
			CAMELFormatter formatter = new CAMELFormatter();
			formatter.FormatCAMELFile((string)filename, m_Output);
			Window window = null;
			try
			{
				window = _applicationObject.OpenFile(null, (string)filename);
				window.Activate();
			}
			catch (Exception ex)
			{
				m_Output.OutputString(string.Format("{0} - Error re-opening CAMEL file.\n{1}\n", DateTime.Now.ToString("G"), ex.ToString()));
			}
		}

		/// <summary>
		/// Fills the caller's ignore list, delimiter array and document type from the file
		/// extension; an extension matching no case leaves the delimiters and type as the caller
		/// set them, and the result is true for every input.
		/// </summary>
		private bool GetLanguageSpecifications(string filename, ref StringCollection IgnoreList, ref char[] cStringDelim, ref DocType Type)
		{
			string extension = Path.GetExtension(filename.ToLower());

			// CAMEL files get their keyword entries first and then also the code entries from the
			// switch below.
			if (extension == ".cml" || extension == ".cmh")
			{
				IgnoreList.Add(" is ");
				IgnoreList.Add("using ");
				IgnoreList.Add("valset ");
				IgnoreList.Add("module ");
				IgnoreList.Add("version ");
			}

			switch (extension)
			{
				case ".cml":
				case ".cmh":
				case ".vb":
				case ".cpp":
				case ".cs":
				case ".c":
				case ".h":
				case ".hpp":
					IgnoreList.Add("#include");
					IgnoreList.Add("import");
					IgnoreList.Add("namespace");
					IgnoreList.Add("<param name=");
					cStringDelim = new char[] { ' ', '\t', '-', '+', '/', '*', '(', ')', '[', ']', '<', '>', '=', '&', '|', '^', '%', '~', ',', ':', ';', '.', '!', '&', '#', '{', '}', '?' };
					Type = DocType.Code;
					break;
				case ".idl":
					IgnoreList.Add("#include");
					IgnoreList.Add("import");
					cStringDelim = new char[] { ' ', '\t', '-', '+', '/', '*', '(', ')', '[', ']', '<', '>', '=', '&', '|', '^', '%', '~', ',', ':', ';', '.', '!', '&', '#', '{', '}', '?' };
					Type = DocType.Interface;
					break;
				case ".txt":
					Type = DocType.Text;
					cStringDelim = new char[] { ' ', '\t', '-', '+', '/', '\\', '*', '(', ')', '[', ']', '<', '>', '=', '&', '|', '^', '%', '~', ',', ':', ';', '.', '!', '&', '#', '{', '}', '?', '"' };
					break;
				case ".html":
				case ".htm":
				case ".xhtml":
				case ".xhtm":
				case ".xml":
				case ".xsl":
				case ".asp":
				case ".aspx":
				case ".ascx":
				case ".asmx":
				case ".asax":
					Type = DocType.Tagged;
					IgnoreList.Add("nbsp");
					// Entity names and URL schemes are ignored as words, so that &lt; and link
					// text are not flagged.
					IgnoreList.Add("lt");
					IgnoreList.Add("gt");
					IgnoreList.Add("http");
					IgnoreList.Add("ftp");
					IgnoreList.Add("www");
					IgnoreList.Add("email");
					cStringDelim = new char[] { ' ', '\t', '-', '+', '/', '*', '(', ')', '[', ']', '<', '>', '=', '&', '|', '^', '%', '~', ',', ':', ';', '.', '!', '&', '#', '{', '}', '?' };
					break;
				case ".rc":
				case ".rc2":
					IgnoreList.Add("#include");
					IgnoreList.Add("afxres.h");
					IgnoreList.Add("companyname");
					IgnoreList.Add("filedescription");
					IgnoreList.Add("fileversion");
					IgnoreList.Add("internalname");
					IgnoreList.Add("legalcopyright");
					IgnoreList.Add("originalfilename");
					IgnoreList.Add("productname");
					IgnoreList.Add("productversion");
					IgnoreList.Add("specialbuild");
					IgnoreList.Add("stringfileinfo");
					IgnoreList.Add("varfileinfo");
					IgnoreList.Add("resource1");
					Type = DocType.Resource;
					break;
			}
			return true;
		}

		/// <summary>
		/// Creates the Word wrapper on first use, then walks the active document line by line,
		/// checking string literals, whole lines or tag-free text by document type, and ends with
		/// the selection back where it started.
		/// </summary>
		public void SpellChecker()
		{
			if (m_objSpelling == null)
			{
				m_objSpelling = WordWrapper.GetWordWrapper();
				if (m_objSpelling != null)
				{
					if (m_objSpelling.valid)
					{
						m_Output.OutputString("Successfully created " + m_objSpelling.ToString() + ".\n\n");
					}
					else
					{
						m_Output.OutputString("Unable to create Word Spellchecker object - Unable to run the spelling checker.\n\n");
						return;
					}
				}
				else
				{
					m_Output.OutputString("Unable to find any supported version of Microsoft Office. Unable to run the spelling checker.\n\n");
					return;
				}
			}

			Document doc = _applicationObject.ActiveDocument;
			int wordsReplaced = 0;
			m_Output.Activate();
			m_Output.OutputString(string.Format("Beginning spelling check for strings in '{0}'.\n", _applicationObject.ActiveDocument.Name, m_objSpelling.ToString()));

			StringCollection ignoreList = new StringCollection();
			char[] delimiters = new char[0];
			DocType docType = DocType.Code;
			// The caller's defaults are an empty ignore list, no delimiters and Code.
			GetLanguageSpecifications(_applicationObject.ActiveDocument.Name, ref ignoreList, ref delimiters, ref docType);

			TextDocument textDoc = (TextDocument)doc.Object("TextDocument");
			if (textDoc == null)
			{
				m_Output.Activate();
				m_Output.OutputString("Error. The active document has no textual selection object. Unable to continue checking spelling.\nIf applicable, please open the object in text mode.\n\n");
				return;
			}

			TextPoint originalPoint = null;
			try
			{
				// The starting point is kept so the selection, which CheckSentence moves to each
				// word, can be put back at the end.
				originalPoint = textDoc.Selection.TopPoint.CreateEditPoint();
			}
			catch (Exception)
			{
				m_Output.Activate();
				if (textDoc.Language.StartsWith("HTML"))
					m_Output.OutputString("Error. The active document has no textual selection object.\nPlease switch to HTML view before spell checking.\n\n");
				else
					m_Output.OutputString("Error. The active document has no textual selection object. Unable to continue checking spelling.\n\n");
				return;
			}

			EditPoint ep = textDoc.StartPoint.CreateEditPoint();
			ep.StartOfDocument();
			bool inTag = false;
			bool inBody = false;

			while (!ep.AtEndOfDocument)
			{
				string line = ep.GetText(ep.LineLength);

				switch (docType)
				{
					case DocType.Code:
					case DocType.Interface:
					case DocType.Resource:
					{
						// For code, interface and resource files only text inside double quotes is
						// checked, so lines with no quote are skipped.
						int firstQuote = line.IndexOf('"');
						if (firstQuote <= -1)
							break;

						string work = line.Replace('\t', ' ');
						bool ignoreLine = false;
						foreach (string ignore in ignoreList)
						{
							// A line is skipped when an ignore entry appears before its first
							// quote, e.g. #include "stdafx.h" is not checked.
							if (work.IndexOf(ignore) > -1 && work.IndexOf(ignore) < firstQuote)
							{
								ignoreLine = true;
								break;
							}
						}
						if (ignoreLine)
							break;

						// Each two-character escape becomes two spaces, so offsets in work still
						// match line and an escaped quote is not taken as a string's end.
						work = work.Replace("\\\"", "  ");
						work = work.Replace("\\n", "  ");
						work = work.Replace("\\l", "  ");
						work = work.Replace("\\r", "  ");
						work = work.Replace("\\x", "  ");
						work = work.Replace("\\t", "  ");

						// IndexOf returns -1 when there is no quote, which makes start 0 and ends
						// the loop.
						int start = work.IndexOf('"', 0) + 1;
						while (start > 0)
						{
							int stop = work.IndexOf('"', start);
							// A string that is not closed on the same line is not checked.
							if (stop == -1)
								break;
							string sentence = work.Substring(start, stop - start);
							// line is passed by reference so that a replacement can update the
							// copy of the line; stop stays the closing quote's offset in work,
							// while start is moved to the string's offset in line, which earlier
							// replacements on this line have lengthened or shortened. A return of
							// -1 means the user cancelled.
							start += line.Length - work.Length;
							int replaced = CheckSentence(sentence, textDoc, ref line, ref start, ref stop, ep, delimiters, ignoreList);
							if (replaced == -1)
							{
								m_Output.OutputString(string.Format("Spell check aborted, {0} words replaced.\n", wordsReplaced));
								m_Output.Activate();
								return;
							}
							wordsReplaced += replaced;
							// Searching from the closing quote takes the next pair of quotes on
							// the line as the next string.
							start = work.IndexOf('"', stop + 1) + 1;
						}
						break;
					}
					case DocType.Text:
					{
						int start = 0;
						int stop = 0;
						// Plain text is checked as one sentence starting at offset 0 of the line.
						int replaced = CheckSentence(line, textDoc, ref line, ref start, ref stop, ep, delimiters, ignoreList);
						if (replaced == -1)
						{
							m_Output.OutputString(string.Format("Spell check aborted, {0} words replaced.\n", wordsReplaced));
							m_Output.Activate();
							return;
						}
						wordsReplaced += replaced;
						break;
					}
					case DocType.Tagged:
					{
						int textStart = 0;
						if (inTag)
						{
							// A tag left open on an earlier line ends at the first '>' here; a
							// line with no '>' is all tag, so the loop moves down itself, because
							// continue skips the LineDown at the bottom.
							textStart = line.IndexOf('>') + 1;
							if (textStart == 0)
							{
								ep.LineDown(1);
								continue;
							}
							inTag = false;
						}

						int tagStart = line.IndexOf('<', textStart);
						// Tags and the text before textStart are blanked, not dropped, so that text
						// keeps the line's offsets and a word is found where it stands in the line.
						string text = new string(' ', textStart);
						if (tagStart == -1)
						{
							text += line.Substring(textStart);
						}
						else
						{
							// Starting at textStart makes the first copy take the text between the
							// end of an earlier tag and this line's first '<'.
							int tagEnd = textStart;
							while (tagStart > -1)
							{
								text += line.Substring(tagEnd, tagStart - tagEnd);
								tagEnd = line.IndexOf('>', tagStart);
								if (tagEnd == -1)
									break;
								string tag = line.Substring(tagStart + 1, tagEnd - (tagStart + 1));
								tag = tag.ToLower();
								// A tag named body, opening or closing, flips inBody, so only
								// text between them is checked. Other tags, such as tbody, do not.
								if (tag.TrimStart('/').Split(' ', '\t')[0] == "body")
									inBody = !inBody;
								// The blanks cover '<' up to the character before '>', and the
								// next copy starts at '>', so text stays as long as line; e.g.
								// <b>Helo</b> becomes two spaces, >Helo, three spaces and >, all
								// eleven characters.
								text += new string(' ', tagEnd - tagStart);
								tagStart = line.IndexOf('<', tagEnd + 1);
							}
							// A tag with no '>' on this line leaves tagEnd at -1, so the rest of
							// the line is dropped and the next line starts inside a tag.
							if (tagEnd > 0)
								text += line.Substring(tagEnd);
							else
								inTag = true;
						}

						// inBody starts false, so a file with no body tag has nothing checked.
						if (inBody)
						{
							int start = 0;
							int stop = 0;
							int replaced = CheckSentence(text, textDoc, ref line, ref start, ref stop, ep, delimiters, ignoreList);
							if (replaced == -1)
							{
								m_Output.OutputString(string.Format("Spell check aborted, {0} words replaced.\n", wordsReplaced));
								m_Output.Activate();
								return;
							}
							wordsReplaced += replaced;
						}
						break;
					}
				}

				ep.LineDown(1);
			}

			// Puts the selection back at the point saved before the first word was selected.
			textDoc.Selection.MoveToPoint(originalPoint, false);
			m_Output.OutputString(string.Format("Spell check complete, {0} words replaced.\n", wordsReplaced));
			m_Output.Activate();
			doc.Activate();
		}

		/// <summary>
		/// Checks each token of strSentence and writes replacements into both the editor and the
		/// caller's copy of the line; returns the number replaced, or -1 once the wrapper returns
		/// null.
		/// </summary>
		private int CheckSentence(string strSentence, TextDocument doc, ref string line, ref int nStart, ref int nStop, EditPoint ep, char[] cStringDelim, StringCollection IgnoreList)
		{
			int replaced = 0;
			Tokens tokens = new Tokens(strSentence, cStringDelim);
			foreach (string word in tokens)
			{
				// The ignore list is matched against the lower-cased whole token, and
				// one-character tokens are never checked.
				if (!IgnoreList.Contains(word.ToLower()) && word.Length > 1)
				{
					// The word stands in the current copy of the line at nStart, which follows
					// the tokens through the sentence from the string's start offset.
					int position = nStart;
					EditPoint wordPoint = ep.CreateEditPoint();
					try
					{
						// MoveToLineAndOffset counts from 1, so the zero-based position is moved
						// up by one; if the move fails, wordPoint stays at ep's position.
						wordPoint.MoveToLineAndOffset(ep.Line, position + 1);
					}
					catch (Exception)
					{
					}
					doc.Selection.MoveToPoint(wordPoint, false);
					// Selecting the word shows the user which word the spelling prompt is about.
					doc.Selection.CharRight(true, word.Length);
					// LineCharOffset counts from 1, so one is taken off to give a zero-based
					// column in the location text.
					string location = string.Format("{0}({1},{2}):", _applicationObject.ActiveDocument.FullName, wordPoint.Line, wordPoint.LineCharOffset - 1);
					string replacement = m_objSpelling.CheckWord(word, m_Output, (IntPtr)_applicationObject.MainWindow.HWnd, location);
					if (replacement == null)
						return -1;
					if (replacement != word)
					{
						replaced++;
						// The line copy is changed in step with the editor so later offsets on the
						// same line stay right for the caller.
						line = line.Remove(position, word.Length);
						line = line.Insert(position, replacement);
						wordPoint.Delete(word.Length);
						wordPoint.Insert(replacement);
						// A change in length moves later words, e.g. replacing seperete (8
						// letters) with separate (8) moves nothing, while replacing wierdd (6)
						// with weird (5) moves them one place left.
						nStart += replacement.Length - word.Length;
					}
				}
				// Each token is followed by one delimiter, so nStart moves to the next token.
				nStart += word.Length + 1;
			}
			return replaced;
		}
	}
}
