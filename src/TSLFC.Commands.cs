using System;
using System.Runtime.InteropServices;
using Cobra.Common.MailManager.Interfaces;

namespace PelmeVo
{
  /// <summary>
  /// Command handler module registered with the host application.
  /// </summary>
  [ComVisible(true), Guid("9FAD0DA8-02A4-4EF8-BF00-D0F04A089F6A"), ProgId("TSLFC.Commands")]
  public class Commands : PUBIFLib.ICommandHandler, PUBIFLib.IAPModuleAdmin, PUBIFLib.IAPUserInterfaceDef
  {
    #region IAPCommand Member

    /// <summary>
    /// Handler for processing commands.
    /// </summary>
		/// <param name="cmdName">Command name</param>
    /// <param name="arg">Optional parameters (in, out)</param>
    public void OnCommand(string cmdName, object arg)
    {
      if (!string.IsNullOrEmpty(cmdName))
      {
        cmdName = cmdName.ToUpper();

        switch (cmdName)
        {
          case "DBOPEN":
          case "$SYS_MODMSG_DATABASEOPENED":

            InitalizeMail();

            break;
        }
      }
    }

    private void InitalizeMail()
    {
      IMailManagerControllerBridge controller = Cobra.Common.CobraMain.Container.ResolveType<IMailManagerControllerBridge>();

      if (controller.CurrentClient != null)
      {
        controller.CheckClient();
      }
    } 

    /// <summary>
    /// Status query Command/user interface.
    /// </summary>
    /// <param name="cmdName">The command string.</param>
    /// <param name="pCmdUi">Command/user interface state</param>
    public void OnCommandUI(string cmdName, PUBIFLib.ICommandUI pCmdUi)
    {
    }

    #endregion

    #region IAPModuleAdmin Member

    /// <summary>
    /// CobraCom calls this command after the module load time. 
    /// </summary>
		public void Install(PUBIFLib.IAPCommandManagerInstall pCmdMan)
    {
    }

		/// <summary>
		/// CobraCom calls this command before the module is completely removed from memory.
		/// </summary>
		public void Deinstall(PUBIFLib.IAPCommandManagerInstall pCmdMan)
		{
		}

		/// <summary>
		/// Returns Module for Install if installed or not
		/// </summary>
		public void IsInstalled(PUBIFLib.IAPCommandManagerInstall pCmdMan)
		{

		}

    #endregion

		#region IAPModuleInfo Member

		public string CLSID
		{
			get { return "9FAD0DA8-02A4-4EF8-BF00-D0F04A089F6A"; }
		}

    public string ModuleType
    {
      get { return "TSLFC.Commands"; }
    }

    #endregion

		#region IAPModuleCommand member


		public void DoShutDown()
		{
		}

		public void Init()
		{
		}

		#endregion

		#region IAPUserInterfaceDef Members

		public Int32 GetCommandCount()
		{
			return 0;
		}

		public PUBIFLib.IAPCommandDef GetCommandDef(Int32 commandIndex)
		{
			return null;
		}

		public Int32 GetToolbarCount()
		{
			return 0;
		}

		public PUBIFLib.IAPToolbarDef GetToolbarDef(Int32 toolbarIndex)
		{
			return null;
		}

		public Int32 GetMenuCount()
    {
      return 0;
    }

    public PUBIFLib.IAPMenuDef GetMenuDef(Int32 menuIndex)
    {
			return null;
    }

		#endregion
	}
}
