/*
 * Draws a lidar point cloud with Direct3D 9 through SlimDX. On each main-loop call it either
 * clears the screen when there are no points, or calls Render. Render first builds the effect and
 * vertex declaration for the current device if needed. Then, holding the point cloud's lock, it
 * takes a snapshot of the display flags and rebuilds the vertex buffers for the boxes, points,
 * selection rectangle and axes. After releasing the lock it draws each enabled buffer. The device
 * lost, reset and destroyed handlers set m_d3dDevice to null, which makes the next Render dispose
 * everything and rebuild it. Everything is drawn at half brightness while the source is still
 * loading.
 */
using System;

using SlimDX;
using SlimDX.Direct3D9;

using TelveLix.SlimDXControlLib;

using LidarSDK = TelveLix.LidarSDK;

namespace TelveLix.LidarViewerLib
{
    internal class LidarRenderEngine : RenderEngine, IDisposable
    {
        /// <summary>
        /// The owning viewer provides DisplayProperties and PointSource, and it receives
        /// RenderStatus updates from this engine.
        /// </summary>
        private LidarViewer LidarViewer { get; set; }

        /// <summary>
        /// Each buffer is rebuilt in every frame in which its feature is shown, and it is kept
        /// until the next rebuild or until DisposeInternal runs.
        /// </summary>
        private VertexBufferData m_pointsVertexBuffer = null;
        private VertexBufferData m_boxVertexBuffer = null;
        private VertexBufferData m_selectionVertexBuffer = null;
        private VertexBufferData m_axesVertexBuffer = null;
        /// <summary>
        /// RenderSetup assigns this before it calls CreatePointCloud, which reads it.
        /// </summary>
        private ColorGradientTable m_gradientTable = null;
        /// <summary>
        /// While this is non-null, the effect and declaration belong to this device and Initialize
        /// does nothing. Null means they must be built again.
        /// </summary>
        private Device m_d3dDevice = null;
        private Effect m_effect = null;
        private VertexDeclaration m_vertexDeclaration = null;
        private VertexElement[] m_vertexElements = null;

        public LidarRenderEngine(LidarViewer lidarViewer)
        {
            LidarViewer = lidarViewer; 
        }

        public void Dispose()
        {
            DisposeInternal();
        }

        /// <summary>
        /// Each resource is disposed and then set to null, so a second call does nothing.
        /// m_d3dDevice is left as it is; the device handlers and Initialize manage it.
        /// </summary>
        private void DisposeInternal()
        {
            if (m_effect != null)
            {
                m_effect.Dispose();
                m_effect = null;
            }

            if (m_pointsVertexBuffer != null)
            {
                m_pointsVertexBuffer.Dispose();
                m_pointsVertexBuffer = null;
            }

            if (m_boxVertexBuffer != null)
            {
                m_boxVertexBuffer.Dispose();
                m_boxVertexBuffer = null;
            }

            if (m_selectionVertexBuffer != null)
            {
                m_selectionVertexBuffer.Dispose();
                m_selectionVertexBuffer = null;
            }

            if (m_axesVertexBuffer != null)
            {
                m_axesVertexBuffer.Dispose();
                m_axesVertexBuffer = null;
            }

            if (m_vertexDeclaration != null)
            {
                m_vertexDeclaration.Dispose();
                m_vertexDeclaration = null;
            }
        }

        public override void HandleDeviceCreated(object sender, EventArgs e)
        {
            base.HandleDeviceCreated(sender, e);
        }

        public override void HandleDeviceDestroyed(object sender, EventArgs e)
        {
            // Forgetting the device makes the next Render call Initialize again, which disposes
            // the effect, buffers and declaration built against the old device and recreates them.
            base.HandleDeviceDestroyed(sender, e);

            m_d3dDevice = null;
        }

        public override void HandleDeviceLost(object sender, EventArgs e)
        {
            base.HandleDeviceLost(sender, e);

            // Default-pool resources cannot outlive a lost device, so clearing the device here
            // makes them be rebuilt once the device is usable again.
            m_d3dDevice = null;
        }

        public override void HandleDeviceReset(object sender, EventArgs e)
        {
            base.HandleDeviceReset(sender, e);

            // After a reset, the next Render rebuilds all resources for the reset device.
            m_d3dDevice = null;
        }

        public override void HandleMainLoop(object sender, EventArgs e)
        {
            base.HandleMainLoop(sender, e);

            // Only a SlimDXControl sender is accepted; any other sender throws.
            SlimDXControl control = sender as SlimDXControl;

            if (control == null)
            {
                throw new InvalidOperationException("SlimDXControl is null");
            }

            // The point size is applied in every frame, before the empty check, so a change to
            // DisplayProperties.PointSize takes effect on the next frame.
            control.Device.SetRenderState(RenderState.PointSize, LidarViewer.DisplayProperties.PointSize);

            ViewablePointSource pointCloud = LidarViewer.PointSource;

            // A missing source, a null point list or an empty one all count as nothing to draw.
            // The screen is cleared to black with depth 1.0, and the status becomes None.
            if (pointCloud == null || pointCloud.Points == null || pointCloud.Points.Count == 0)
            {
                // nothing to draw, just clear
                LidarViewer.RenderStatus = RenderStatus.None;
                control.Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0.0f, 0.0f, 0.0f), 1.0f, 0);

                // Turn on the zbuffer
                control.Device.SetRenderState<ZBufferType>(RenderState.ZEnable, ZBufferType.UseWBuffer);

                // Turn on alpha blending
                control.Device.SetRenderState(RenderState.AlphaBlendEnable, true);

                // Setup the texture stage state
                control.Device.SetTextureStageState(0, TextureStage.ColorOperation, TextureOperation.SelectArg1);
                // Color is taken from the texture and alpha from the vertex diffuse color.
                control.Device.SetTextureStageState(0, TextureStage.ColorArg1, TextureArgument.Texture);
                control.Device.SetTextureStageState(0, TextureStage.ColorArg2, TextureArgument.Diffuse);
                control.Device.SetTextureStageState(0, TextureStage.AlphaOperation, TextureOperation.SelectArg1);
                control.Device.SetTextureStageState(0, TextureStage.AlphaArg1, TextureArgument.Diffuse);
                control.Device.SetTextureStageState(0, TextureStage.AlphaArg2, TextureArgument.Texture);

                // Setup our alpha blend equations
                control.Device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
                // With these settings, result = source * alpha + destination * (1 - alpha). A
                // source alpha of 0.25 therefore keeps 75% of what was already drawn.
                control.Device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
                control.Device.SetRenderState<BlendOperation>(RenderState.BlendOperation, BlendOperation.Add);
            }
            else
            {
                LidarViewer.RenderStatus = RenderStatus.Rendering;

                try
                {
                    Render(control, pointCloud);
                }
                catch (Direct3D9Exception de)
                {
                    // Only an out-of-video-memory error sets RenderError. Every Direct3D9Exception
                    // is rethrown, and other exceptions also pass through with the status still
                    // set to Rendering.
                    if (de.Message.StartsWith("D3DERR_OUTOFVIDEOMEMORY"))
                    {
                        LidarViewer.RenderStatus = RenderStatus.RenderError;
                    }

                    throw;
                }

                // This line is reached only when Render returns normally.
                LidarViewer.RenderStatus = RenderStatus.Rendered;
            }
        }

        /// <summary>
        /// Each color channel is halved and alpha is forced to 0xFF. For example, 0xFFFF0000
        /// becomes 0xFF7F0000, and white becomes 0xFF7F7F7F.
        /// </summary>
        private static uint DimmedColor(uint rgb)
        {
            uint alpha = 0xFF;
            uint red = (rgb >> 16) & 0xFF;
            uint green = (rgb >> 8) & 0xFF;
            uint blue = (rgb) & 0xFF;

            red >>= 1;
            green >>= 1;
            blue >>= 1;

            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }
        
        /// <summary>
        /// Builds the 12 edges of an axis-aligned box as 24 line-list vertices, two for each edge.
        /// Edges parallel to X are red, those parallel to Y are green and those parallel to Z are
        /// blue in ARGB, or all white when colorize is false.
        /// </summary>
        private static Vertex[] makeBox(Vector3 min, Vector3 max, bool colorize, bool dimmed)
        {
            float xmin = min.X;
            float ymin = min.Y;
            float zmin = min.Z;

            float xmax = max.X;
            float ymax = max.Y;
            float zmax = max.Z;

            uint xaxis = 0xFFFF0000;
            uint yaxis = 0xFF00FF00;
            uint zaxis = 0xFF0000FF;
            uint neutral = 0xFFFFFFFF;
                                
            // colorize comes from UseGradient, so the boxes are white whenever gradient coloring
            // is off.
            xaxis = colorize ? xaxis : neutral;
            yaxis = colorize ? yaxis : neutral;
            zaxis = colorize ? zaxis : neutral;

            if (dimmed)
            {
                xaxis = DimmedColor(xaxis);
                yaxis = DimmedColor(yaxis);
                zaxis = DimmedColor(zaxis);
            }

            // Each consecutive pair of vertices forms one line. Within each group, the pairs run
            // through the four combinations of the other two coordinates.
            Vertex[] vertices = new Vertex[24];

            //X axis
            vertices[0].Set(xmin, ymin, zmin, xaxis);
            vertices[1].Set(xmax, ymin, zmin, xaxis);
            vertices[2].Set(xmin, ymin, zmax, xaxis);
            vertices[3].Set(xmax, ymin, zmax, xaxis);
            vertices[4].Set(xmin, ymax, zmin, xaxis);
            vertices[5].Set(xmax, ymax, zmin, xaxis);
            vertices[6].Set(xmin, ymax, zmax, xaxis);
            vertices[7].Set(xmax, ymax, zmax, xaxis);

            //Y axis
            vertices[8].Set(xmin, ymin, zmin, yaxis);
            vertices[9].Set(xmin, ymax, zmin, yaxis);
            vertices[10].Set(xmin, ymin, zmax, yaxis);
            vertices[11].Set(xmin, ymax, zmax, yaxis);
            vertices[12].Set(xmax, ymin, zmin, yaxis);
            vertices[13].Set(xmax, ymax, zmin, yaxis);
            vertices[14].Set(xmax, ymin, zmax, yaxis);
            vertices[15].Set(xmax, ymax, zmax, yaxis);

            //Z axis
            vertices[16].Set(xmin, ymin, zmin, zaxis);
            vertices[17].Set(xmin, ymin, zmax, zaxis);
            vertices[18].Set(xmin, ymax, zmin, zaxis);
            vertices[19].Set(xmin, ymax, zmax, zaxis);
            vertices[20].Set(xmax, ymin, zmin, zaxis);
            vertices[21].Set(xmax, ymin, zmax, zaxis);
            vertices[22].Set(xmax, ymax, zmin, zaxis);
            vertices[23].Set(xmax, ymax, zmax, zaxis);
          
            return vertices;
        }

        /// <summary>
        /// The buffer is built from the declared box and the data box, both at the same brightness
        /// and with the same coloring rule.
        /// </summary>
        private void CreateBoxes(Vector3 declaredBoxMin, Vector3 declaredBoxMax, Vector3 dataBoxMin, Vector3 dataBoxMax, bool dimmed)
        {
            DisplayProperties settings = LidarViewer.DisplayProperties;

            bool useGradient = settings.UseGradient;

            if (m_boxVertexBuffer != null)
            {
                m_boxVertexBuffer.Dispose();
            }

            bool drawOuterBox = settings.ShowOuterBBox;

            // the outer box data isn't necessary for rendering if you only want the inner one
            int numberOfVertices = drawOuterBox ? 48 : 24;
            int numberOfPrimitives = drawOuterBox ? 24 : 12;

            m_boxVertexBuffer = new VertexBufferData(numberOfVertices, numberOfPrimitives, PrimitiveType.LineList);

            var buffer = m_boxVertexBuffer;

            try
            {
                // The buffer is placed in Pool.Default on the current device, which is why it has
                // to be rebuilt after a lost or reset device.
                buffer.Buffer = new VertexBuffer(m_d3dDevice, buffer.NumberOfBytes, Usage.None, m_vertexFormat, Pool.Default);
            }
            catch (Exception)
            {
                throw;
            }

            // The whole buffer is locked, and the writes below must fill it exactly. The outer box
            // is written first, and only when it was counted in the size.
            DataStream ds = buffer.Buffer.Lock(0, buffer.NumberOfBytes, LockFlags.None);

            if (drawOuterBox)
            {
                Vertex[] outerBox = makeBox(declaredBoxMin, declaredBoxMax, useGradient, dimmed);
                ds.WriteRange(outerBox);
            }

            Vertex[] innerBox = makeBox(dataBoxMin, dataBoxMax, useGradient, dimmed);
            ds.WriteRange(innerBox);

            buffer.Buffer.Unlock();
        }
      
        /// <summary>
        /// Copies the points into an array, colors them according to the settings, and uploads them
        /// as a point list with one primitive per vertex.
        /// </summary>
        private void CreatePointCloud(ViewablePointSource pointCloud, bool dimmed)
        {
            Vertex[] vertices = pointCloud.Points.ToArray();

            int numberOfVertices = vertices.Length;
            int numberOfPrimitives = numberOfVertices;

            DisplayProperties settings = LidarViewer.DisplayProperties;

            bool useGradient = settings.UseGradient;

            if (m_pointsVertexBuffer != null)
            {
                m_pointsVertexBuffer.Dispose();
            }

            m_pointsVertexBuffer = new VertexBufferData(numberOfVertices, numberOfPrimitives, PrimitiveType.PointList);

            var buffer = m_pointsVertexBuffer;

            buffer.Buffer = new VertexBuffer(m_d3dDevice, buffer.NumberOfBytes, Usage.None, m_vertexFormat, Pool.Default);

            // With the gradient on, the height range used for coloring comes from the box that
            // GradientMode selects, or from the user limits in Custom mode. Both bounds stay 0 for
            // any other mode.
            if (useGradient)
            {
                // compute height scale for color gradient
                float zLower = 0;
                float zUpper = 0;

                switch (settings.GradientMode)
                {
                    case GradientModes.File:
                        zLower = (float)pointCloud.DeclaredBoundingBox.Min.Z;
                        zUpper = (float)pointCloud.DeclaredBoundingBox.Max.Z;
                        break;
                    case GradientModes.Accumulative:
                        zLower = (float)pointCloud.AccumulativeBoundingBox.Min.Z;
                        zUpper = (float)pointCloud.AccumulativeBoundingBox.Max.Z;
                        break;
                    case GradientModes.Current:
                        zLower = (float)pointCloud.DataBoundingBox.Min.Z;
                        zUpper = (float)pointCloud.DataBoundingBox.Max.Z;
                        break;
                    case GradientModes.First:
                        zLower = (float)pointCloud.FirstBoundingBox.Min.Z;
                        zUpper = (float)pointCloud.FirstBoundingBox.Max.Z;
                        break;
                    case GradientModes.Custom:
                        zLower = settings.UserGradientMin;
                        zUpper = settings.UserGradientMax;
                        break;
                }

                // apply color table if no RGBs available
                if (settings.HasRGB == false || settings.UseRGBVertices == false)
                {
                    // apply our current gradient table and give each point a color
                    for (int j = 0; j < buffer.NumberOfVertices; ++j)
                    {
                        // Each point's color comes from its own Z value, placed within the chosen
                        // lower and upper bounds.
                        uint rgb = m_gradientTable.LookupColor(vertices[j].xyz.Z, zLower, zUpper);

                        if (dimmed)
                        {
                            rgb = DimmedColor(rgb);
                        }

                        vertices[j].SetRGB(rgb);
                    }
                }
            }
            else
            {
                // With the gradient off, every point is drawn white, or half grey while loading,
                // even when the file has RGB.
                uint neutral = 0xFFFFFFFF;

                if (dimmed)
                {
                    neutral = DimmedColor(neutral);
                }

                for (int j = 0; j < buffer.NumberOfVertices; ++j)
                {
                    vertices[j].Color = neutral;
                }
            }

            // The buffer was sized from vertices.Length, so writing the whole array fills it
            // exactly.
            DataStream ds = buffer.Buffer.Lock(0, buffer.NumberOfBytes, LockFlags.None);
            ds.WriteRange(vertices);
            buffer.Buffer.Unlock();
        }

        /// <summary>
        /// Draws the rubber-band rectangle between the mouse-down point and the current point,
        /// after both are unprojected onto the selection plane. Five line-strip vertices give four
        /// segments, and the fifth vertex repeats the first to close the rectangle.
        /// </summary>
        private void CreateSelectionBox(ViewablePointSource pointCloud, bool dimmed)
        {
            Camera camera = pointCloud.Camera;

            if (m_selectionVertexBuffer != null)
            {
                m_selectionVertexBuffer.Dispose();
            }

            m_selectionVertexBuffer = new VertexBufferData(5, 4, PrimitiveType.LineStrip);
            var buffer = m_selectionVertexBuffer;
            buffer.Buffer = new VertexBuffer(m_d3dDevice , buffer.NumberOfBytes, Usage.None, m_vertexFormat, Pool.Default);

            Vector3[] unproj = new Vector3[2];

            // convert the 2d selection area into a three dimensional selection area
            camera.UnprojectToSelectionPlane(pointCloud.Actions.DownPoint, ref unproj[0]);
            camera.UnprojectToSelectionPlane(pointCloud.Actions.CurrentPoint, ref unproj[1]);

            // these both should be the same ideally, but just in case they're not, we'll average then out
            float z = (unproj[0].Z + unproj[1].Z) / 2.0f;

            uint white = 0xFFFFFFFF;
            
            if (dimmed)
            {
                white = DimmedColor(white);
            }

            Vertex[] vertices = new Vertex[5];
            // The corners run (x0,y0), (x0,y1), (x1,y1), (x1,y0) and back to (x0,y0). Here 0 marks
            // the down point and 1 marks the current point.
            vertices[0].Set(unproj[0].X, unproj[0].Y, z, white);
            vertices[1].Set(unproj[0].X, unproj[1].Y, z, white);
            vertices[2].Set(unproj[1].X, unproj[1].Y, z, white);
            vertices[3].Set(unproj[1].X, unproj[0].Y, z, white);
            vertices[4].Set(unproj[0].X, unproj[0].Y, z, white);

            DataStream ds = buffer.Buffer.Lock(0, buffer.NumberOfBytes, LockFlags.None);
            ds.WriteRange(vertices);
            buffer.Buffer.Unlock();
        }

        /// <summary>
        /// Makes a two-vertex segment that starts at tail and extends length units along the axis
        /// given by its index: 0 is X, 1 is Y and 2 is Z.
        /// </summary>
        private static Vertex[] makeArrow(Vector3 tail, float length, int axis, uint color)
        {
            Vector3 head = tail;
            head[axis] += length;

            Vertex[] arrow = new Vertex[2];
            arrow[0].Set(tail, color);
            arrow[1].Set(head, color);
            return arrow;
        }

        private void CreateAxesMarker(ViewablePointSource pointCloud, bool dimmed)
        {
            Camera camera = pointCloud.Camera;

            DisplayProperties settings = LidarViewer.DisplayProperties;

            if (m_axesVertexBuffer != null)
            {
                m_axesVertexBuffer.Dispose();
            }

            m_axesVertexBuffer = new VertexBufferData(6, 3, PrimitiveType.LineList);
            var buffer = m_axesVertexBuffer;
            buffer.Buffer = new VertexBuffer(m_d3dDevice, buffer.NumberOfBytes, Usage.None, m_vertexFormat, Pool.Default);

            Vector3 origin = camera.Center;
            // The arrows scale with the camera. A radius of 80 gives arrows of length 10, and with
            // a ZScale of 2 the Z arrow is cut to 5.
            float axesLength = camera.Radius / 8.0f;

            uint white = 0xFFFFFFFF;

            if(dimmed) 
            {
                white = DimmedColor(white);
            }

            Vertex[] xaxis = makeArrow(origin, axesLength, 0, white);
            Vertex[] yaxis = makeArrow(origin, axesLength, 1, white);
            Vertex[] zaxis = makeArrow(origin, axesLength / settings.ZScale, 2, white);

            DataStream ds = buffer.Buffer.Lock(0, buffer.NumberOfBytes, LockFlags.None);
            ds.WriteRange(xaxis);
            ds.WriteRange(yaxis);
            ds.WriteRange(zaxis);
            buffer.Buffer.Unlock();
        }

        /// <summary>
        /// Binds the buffer with a stride of one Vertex and no index buffer, then draws it in pass
        /// 0 of the current technique. RenderSetup must already have set the technique and the
        /// matrix.
        /// </summary>
        private void RenderBuffer(VertexBufferData data)
        {
            m_d3dDevice.SetStreamSource(0, data.Buffer, 0, Vertex.Sizeof);
            m_d3dDevice.Indices = null;
            m_d3dDevice.VertexDeclaration = m_vertexDeclaration;
            
            m_effect.Begin();
            m_effect.BeginPass(0);

            m_d3dDevice.DrawPrimitives(data.PrimitiveType, 0, data.NumberOfPrimitives);
            
            m_effect.EndPass();
            m_effect.End();
        }

        /// <summary>
        /// The early return does not compare the device argument with the stored one. A device
        /// change is noticed only through the handlers clearing m_d3dDevice.
        /// </summary>
        private void Initialize(Device d3dDevice)
        {
            if (m_d3dDevice != null)
            {
                return;
            }

            DisposeInternal();

            m_d3dDevice = d3dDevice;

            m_effect = SlimDX.Direct3D9.Effect.FromString(m_d3dDevice, effects_fx, ShaderFlags.PartialPrecision);

            m_vertexElements = new VertexElement[3];
            // Position is three floats at offset 0, and the color starts right after it at byte
            // 12, which is 3 × 4 bytes.
            m_vertexElements[0] = new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0);
            m_vertexElements[1] = new VertexElement(0, 12, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0);
            m_vertexElements[2] = VertexElement.VertexDeclarationEnd;

            m_vertexDeclaration = new VertexDeclaration(m_d3dDevice, m_vertexElements);
        }

        private void Render(SlimDXControl control, ViewablePointSource pointCloud)
        {
            // Any status other than Uninitialized is allowed through, including Loading, which
            // makes the output dimmed.
            if (pointCloud.Status == PointSourceStatus.Uninitialized)
            {
                throw new InvalidOperationException("Attempt to render uninitialized PointCloud");
            }

            Initialize(control.Device);

            // snag all the settings and the pointcloud lock before we start
            // to ensure they stay the same over the course of rendering.
            bool havePoints;
            bool showAxes;
            bool showBBox;
            bool showPoints;
            bool drawSelection;

            // The vertex buffers are built while the lock is held, so the points cannot change
            // during the copy. Only the draw calls run after the lock is released.
            lock (pointCloud.PointsLock)
            {
                // The count is read again here because it can change after the unlocked check in
                // HandleMainLoop. When it is zero, neither the points nor the selection are drawn.
                havePoints = pointCloud.Points.Count > 0;
                showAxes = LidarViewer.DisplayProperties.ShowAxes;
                showBBox = LidarViewer.DisplayProperties.ShowBBox;
                showPoints = LidarViewer.DisplayProperties.ShowPoints;
                drawSelection = pointCloud.Actions.DrawSelection;
                int gradientTableNumber = LidarViewer.DisplayProperties.GradientTableNumber;

                RenderSetup(pointCloud, showAxes, showBBox, showPoints, drawSelection, gradientTableNumber);
            }

            RenderWork(havePoints, showAxes, showBBox, showPoints, drawSelection);
        }

        private void RenderSetup(ViewablePointSource pointCloud,
                bool showAxes, bool showBBox, bool showPoints, bool drawSelection,
                int gradientTableNumber)
        {
            // choose gradient table

            m_gradientTable = ColorGradientTableManager.Manager.GetTable(gradientTableNumber);

            // While the source is still loading, every color is halved by DimmedColor.
            bool dimmed = pointCloud.Status == PointSourceStatus.Loading;

            if (showBBox)
            {
                var declaredbox = pointCloud.DeclaredBoundingBox;
                var databox = pointCloud.DataBoundingBox;

                Vector3 declDataMin = declaredbox.Min.ToVector3();
                Vector3 declDataMax = declaredbox.Max.ToVector3();
                Vector3 actualDataMin = databox.Min.ToVector3();
                Vector3 actualDataMax = databox.Max.ToVector3();

                CreateBoxes(declDataMin, declDataMax, actualDataMin, actualDataMax, dimmed);
            }

            if (showPoints)
            {
                CreatePointCloud(pointCloud, dimmed);
            }

            if (drawSelection)
            {
                CreateSelectionBox(pointCloud, dimmed);
            }

            if (showAxes)
            {
                CreateAxesMarker(pointCloud, dimmed);
            }

            Matrix world;
            Matrix view;
            Matrix proj;
            Matrix comboMtx;

            pointCloud.Camera.CalculateTransforms(out world, out view, out proj);
            // The matrices are multiplied world, then view, then projection, matching the
            // row-vector mul(vPos, M) in the shader.
            comboMtx = Matrix.Multiply(Matrix.Multiply(world, view), proj);

            // Render the scene with this technique 

            m_d3dDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, (Color4)System.Drawing.Color.Black, 1.0f, 0);

            // The technique name and the matrix parameter name must match the names in effects_fx.
            m_effect.Technique = "RenderSceneAmbient";

            m_effect.SetValue("g_mWorldViewProjection", comboMtx);
        }

        /// <summary>
        /// Draw order is boxes, points, selection, then axes. Each buffer is drawn only under the
        /// same flag that caused it to be rebuilt in this frame.
        /// </summary>
        private void RenderWork(bool havePoints, bool showAxes, bool showBBox, bool showPoints, bool drawSelection)
        {
            if (showBBox)
            {
                RenderBuffer(m_boxVertexBuffer);
            }

            if (showPoints && havePoints)
            {
                RenderBuffer(m_pointsVertexBuffer);
            }

            if (drawSelection && havePoints)
            {
                RenderBuffer(m_selectionVertexBuffer);
            }

            if (showAxes)
            {
                RenderBuffer(m_axesVertexBuffer);
            }
        }

        /// <summary>
        /// Stores a vertex buffer with its vertex count, byte size and primitive count. For
        /// example, 24 box vertices take 24 × Vertex.Sizeof bytes. Dispose releases only the GPU
        /// buffer and sets it to null, so a second call does nothing.
        /// </summary>
        private class VertexBufferData : IDisposable
        {
            public int NumberOfVertices { get; private set; }
            public int NumberOfBytes { get; private set; }
            public int NumberOfPrimitives { get; private set; }
            public PrimitiveType PrimitiveType { get; private set; }
            public VertexBuffer Buffer { get; set; }
            public VertexBufferData(int numberOfVertices, int numberOfPrimitives, PrimitiveType primitiveType)
            {
                NumberOfVertices = numberOfVertices;
                NumberOfBytes = numberOfVertices * Vertex.Sizeof;
                NumberOfPrimitives = numberOfPrimitives;
                PrimitiveType = primitiveType;
            }

            public void Dispose()
            {
                if (Buffer != null)
                {
                    Buffer.Dispose();
                    Buffer = null;
                }
            }
        }

        // shader text
        private static VertexFormat m_vertexFormat = VertexFormat.Position | VertexFormat.PointSize | VertexFormat.Diffuse;
        /// <summary>
        /// The vertex shader transforms each position by g_mWorldViewProjection and passes the
        /// color through. The pixel shader outputs that color, and the single pass turns stencil
        /// off and uses LessEqual for depth.
        /// </summary>
        static string effects_fx =
@"
//--------------------------------------------------------------------------------------
// globals
//--------------------------------------------------------------------------------------
float4x4 g_mWorldViewProjection;    // World * View * Projection matrix


void VertSceneAmbient( float4 vPos : POSITION,
                       float4 c : COLOR0,
                       out float4 oPos : POSITION,
                       out float4 oc : COLOR0 )
{
    // Transform the position from object space to homogeneous projection space
    oPos = mul( vPos, g_mWorldViewProjection );
    oc = c;
}


float4 PixSceneAmbient( float4 c: COLOR0 ) : COLOR
{
    return  c;
}


//--------------------------------------------------------------------------------------
// techniques
//--------------------------------------------------------------------------------------
technique RenderSceneAmbient
{
    pass P0
    {
        VertexShader = compile vs_2_0 VertSceneAmbient();
        PixelShader  = compile ps_2_0 PixSceneAmbient();
        StencilEnable = false;
        ZFunc = LessEqual;
    }
}
";
    }
}
