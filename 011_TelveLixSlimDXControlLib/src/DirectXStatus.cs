namespace TelveLix.SlimDXControlLib
{
    /// <summary>
    /// Outcome of starting DirectX in a SlimDXControl. Ok is another name for Success.
    /// </summary>
    public enum DirectXStatus
    {
        Success,
        Ok = Success,
        RemoteRuntimeError,
        HardwareRuntimeError,
        MissingRuntimeError,
        UnknownError
    }
}
