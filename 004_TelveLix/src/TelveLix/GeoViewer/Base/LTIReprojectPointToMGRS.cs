namespace TelveLix.GeoViewer.Base;

using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TelveLix.GeoViewer.Types;

public class LTIReprojectPointToMGRS : IDisposable
{
    protected unsafe global::TelveLix.LTIReprojectPointToMGRS* NativePointer;

    private unsafe void DisposeNative()
    {
        var imp = NativePointer;
        if (imp != null)
        {
            // Release before freeing; reversed, the release call would touch freed memory.
            Module1.DisposeMgrsReprojector(imp);
            Module1.delete((void*)imp);
        }

        // Cleared so a second Dispose finds null and skips the native release.
        NativePointer = null;
    }

    private unsafe void FinalizeNative()
    {
        var imp = NativePointer;
        if (imp != null)
        {
            Module1.DisposeMgrsReprojector(imp);
            Module1.delete((void*)imp);
        }

        NativePointer = null;
    }

    public unsafe double distance(LTIGeomDblPoint pt1, LTIGeomDblPoint pt2)
    {
        return Module1.ComputeMgrsDistance(NativePointer, pt1.x, pt1.y, pt2.x, pt2.y);
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
        // True when called from the public Dispose; both branches free the same native object.
        if (A_0)
        {
            DisposeNative();
        }
        else
        {
            FinalizeNative();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
