// Stand-in for cobra's COM type library PUBIFLib: the interfaces that a COM module of cobra implements
// (command handler, module administration, user interface definition) and the types in their signatures.
using System;
using System.Runtime.InteropServices;

namespace PUBIFLib
{
    [ComVisible(true), Guid("7EE79A5A-E3AC-4351-952E-36E8B1158546")]
    public interface ICommandUI
    {
    }

    [ComVisible(true), Guid("9E9DB6D7-DB85-47EE-8F55-BDE2EE36D37D")]
    public interface IAPCommandManagerInstall
    {
    }

    [ComVisible(true), Guid("4F809DC4-6750-49E6-82F7-3582FE39482F")]
    public interface IAPCommandDef
    {
    }

    [ComVisible(true), Guid("37325D4A-0B69-494E-82B6-29BC1928CF44")]
    public interface IAPToolbarDef
    {
    }

    [ComVisible(true), Guid("CFB65021-2F4B-4853-80EC-29E7DF769260")]
    public interface IAPMenuDef
    {
    }

    [ComVisible(true), Guid("2D3903F9-9863-41B2-BC5F-0A0A848A196D")]
    public interface ICommandHandler
    {
        void OnCommand(string cmdName, object arg);
        void OnCommandUI(string cmdName, ICommandUI pCmdUi);
    }

    [ComVisible(true), Guid("966E03CF-9A60-48C7-8217-8DB6086D7F5F")]
    public interface IAPModuleAdmin
    {
        void Install(IAPCommandManagerInstall pCmdMan);
        void Deinstall(IAPCommandManagerInstall pCmdMan);
        void IsInstalled(IAPCommandManagerInstall pCmdMan);
    }

    [ComVisible(true), Guid("0675A886-B046-45BE-B3E6-12AF8047E418")]
    public interface IAPUserInterfaceDef
    {
        Int32 GetCommandCount();
        IAPCommandDef GetCommandDef(Int32 commandIndex);
        Int32 GetToolbarCount();
        IAPToolbarDef GetToolbarDef(Int32 toolbarIndex);
        Int32 GetMenuCount();
        IAPMenuDef GetMenuDef(Int32 menuIndex);
    }
}
