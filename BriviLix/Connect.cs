using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace BriviLix
{
	public partial class Connect
	{
		private static readonly string[] m_CommandNames = { "ToggleHandCPP", "ToggleReadonly", "FormatCML", "CheckSpelling", "OpenContainingFolder" };

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			_applicationObject = (DTE2)application;
			_addInInstance = (AddIn)addInInst;
			m_Output = _applicationObject.ToolWindows.OutputWindow.OutputWindowPanes.Add("BriviLix");
			// The events object is kept in a field so that its handler stays hooked.
			m_DocEvents = _applicationObject.Events.DocumentEvents;
			m_DocEvents.DocumentOpened += new _dispDocumentEvents_DocumentOpenedEventHandler(DocumentOpened);

			// Commands are registered once, when the host sets up the add-in's user interface.
			// Their full names are then "BriviLix.Connect.<name>", as QueryStatus and Exec expect.
			if (connectMode == ext_ConnectMode.ext_cm_UISetup)
			{
				object[] contextGUIDS = new object[] { };
				CommandBar toolsBar = ((CommandBars)_applicationObject.CommandBars)["Tools"];
				foreach (string name in m_CommandNames)
				{
					Command command = _applicationObject.Commands.AddNamedCommand(_addInInstance, name, name, name, true, 59, ref contextGUIDS,
						(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
					m_MyCommands.Enqueue(command);
					command.AddControl(toolsBar, m_MyCommands.Count);
				}
			}
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			// Only a wrapper whose Word started has anything to quit.
			if (m_objSpelling != null && m_objSpelling.valid)
				m_objSpelling.Dispose();
		}
	}
}
