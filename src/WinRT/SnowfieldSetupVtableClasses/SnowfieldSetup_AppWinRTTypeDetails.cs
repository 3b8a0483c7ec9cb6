/*
 * Supplies the COM interface table for App, which names this class in its WinRTExposedType
 * attribute: one entry pairs the IApplicationOverrides IID with its ABI vtable, so native XAML can
 * call App's overrides.
 */
using ABI.Microsoft.UI.Xaml;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WinRT;

namespace WinRT.SnowfieldSetupVtableClasses
{
    internal sealed class SnowfieldSetup_AppWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new ComWrappers.ComInterfaceEntry[]
            {
                new ComWrappers.ComInterfaceEntry
                {
                    IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr
                },
            };
        }
    }
    

}
