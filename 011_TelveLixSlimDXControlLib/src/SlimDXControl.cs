using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SlimDX.Direct3D9;

namespace TelveLix.SlimDXControlLib
{
    /// <summary>
    /// WPF host for a render engine. It creates the Direct3D device when it is built, tells the
    /// engine when the device is created, lost or destroyed, and runs the engine's main loop once
    /// for each frame asked for. Image is the surface that shows the frame and takes the mouse.
    /// </summary>
    public class SlimDXControl : Decorator, INotifyPropertyChanged
    {
        private RenderEngine m_renderEngine;
        private bool m_renderPending;
        private DirectXStatus m_directXStatus;

        public SlimDXControl()
        {
            // Focusable so the viewer can give it keyboard focus on hover.
            Focusable = true;
            Image = new Border { Background = Brushes.Black };
            Child = Image;
            Initialize();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Device Device { get; private set; }

        public UIElement Image { get; private set; }

        public DirectXStatus DirectXStatus
        {
            get { return m_directXStatus; }
            private set
            {
                if (value == m_directXStatus) return;
                m_directXStatus = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DirectXStatus"));
            }
        }

        public void SetRenderEngine(RenderEngine renderEngine)
        {
            m_renderEngine = renderEngine;
            if (Device != null) m_renderEngine.HandleDeviceCreated(this, EventArgs.Empty);
        }

        /// <summary>Drops the device and starts DirectX again; true when it is usable.</summary>
        public bool ReInitialize()
        {
            Shutdown();
            Initialize();
            return DirectXStatus == DirectXStatus.Success;
        }

        /// <summary>
        /// Asks for a frame from any thread. It is drawn on the control's thread, and requests made
        /// before it is drawn give one frame.
        /// </summary>
        public void ForceRendering()
        {
            if (m_renderPending) return;
            m_renderPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Render));
        }

        public void Shutdown()
        {
            if (Device == null) return;
            if (m_renderEngine != null) m_renderEngine.HandleDeviceDestroyed(this, EventArgs.Empty);
            Device.Dispose();
            Device = null;
        }

        private void Initialize()
        {
            if (SystemParameters.IsRemoteSession)
            {
                DirectXStatus = DirectXStatus.RemoteRuntimeError;
                return;
            }

            try
            {
                DirectXStatus = CreateDevice();
            }
            catch (FileNotFoundException)
            {
                // the DirectX wrapper assembly is missing
                DirectXStatus = DirectXStatus.MissingRuntimeError;
            }
            catch (DllNotFoundException)
            {
                DirectXStatus = DirectXStatus.MissingRuntimeError;
            }
            catch (Exception)
            {
                DirectXStatus = DirectXStatus.UnknownError;
            }
        }

        /// <summary>
        /// Kept out of Initialize so that a missing DirectX assembly fails inside its try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DirectXStatus CreateDevice()
        {
            try
            {
                Device = new Device();
            }
            catch (Direct3D9Exception)
            {
                return DirectXStatus.HardwareRuntimeError;
            }

            if (m_renderEngine != null) m_renderEngine.HandleDeviceCreated(this, EventArgs.Empty);
            return DirectXStatus.Success;
        }

        private void Render()
        {
            m_renderPending = false;
            if (Device == null || m_renderEngine == null) return;

            Device.BeginScene();
            try
            {
                m_renderEngine.HandleMainLoop(this, EventArgs.Empty);
            }
            catch (Direct3D9Exception)
            {
                // The frame failed on the device; the engine drops its device resources and
                // rebuilds them on the next frame.
                m_renderEngine.HandleDeviceLost(this, EventArgs.Empty);
            }
            finally
            {
                Device.EndScene();
            }
            Device.Present();
        }
    }
}
