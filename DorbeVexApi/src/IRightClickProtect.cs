/*
 * COM-visible dual interface whose single method takes an array of paths to protect.
 */
using System;
using System.Runtime.InteropServices;
using DorbeVex.Api.Online.Recover;

namespace DorbeVex.Api
{
    [Guid("571705b2-0509-11e0-b88e-001d60af2322")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IRightClickProtect
    {
        void Protect(string[] pathList);
    }
}
