using System;

namespace TelveLix.SlimDXControlLib
{
    /// <summary>
    /// What a SlimDXControl drives: told about the device's life and called once per frame, with
    /// the control as sender. The base does nothing; engines override what they need.
    /// </summary>
    public class RenderEngine
    {
        public virtual void HandleDeviceCreated(object sender, EventArgs e) { }

        public virtual void HandleDeviceDestroyed(object sender, EventArgs e) { }

        public virtual void HandleDeviceLost(object sender, EventArgs e) { }

        public virtual void HandleDeviceReset(object sender, EventArgs e) { }

        public virtual void HandleMainLoop(object sender, EventArgs e) { }
    }
}
