using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

//
//For Conditional Debug Statements
using SysDiag = System.Diagnostics;

namespace SimpleEngine
{
    /// <summary>
    /// A single part of an SEInstancedModel.
    /// Draws objects using hardware instancing.
    /// </summary>
    internal class SEInstancedModelPart
    {
        // If the GPU tries to fetch vertex data on the boundary between two elements
        // of the instanceData array, it may see data from both elements, which will
        // create a bogus result. To avoid this, it is essential for our chunk size
        // to exactly match the batch size we specify in the GraphicsDevice.DrawPrimitives.
        private const int MaxBatchSize = 12 * 20;

        // Each draw call will use this much worth of 4-component vertex attributes.
        private const int SizeOfVector4 = 16; // instance transform matrix
        private const int SizeOfMatrix = SizeOfVector4 * 4; // instance transform matrix

        
        int indexCount;
        int vertexCount;
        int vertexStride;
        VertexDeclaration vertexDeclaration;
        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        

        // Used when cycling through unsupported instancing techniques.
        VertexBufferBinding vertexBufferBinding;
        bool vertexBufferBindingInitialized;
        VertexBufferBinding[] vertexBufferBindingArray;

        //
        // Rendering settings and state.
        //

        // The effect is shared between all mesh parts.
        Effect effect; // For now, only one effect is used per model.
        bool techniqueChanged;

        // Used by the instancing paths.
        GraphicsDevice graphicsDevice;
        internal Vector4[] instanceDataBlock; // is just a temp array, created once.
        // Vertex stream used to access the per-instance data on
        // platforms that support hardware instancing.
        internal DynamicVertexBuffer instanceDataStream;

        bool vertexDataIsReplicated;

        public Vector4 AmbientLight = new Vector4(0.1f, 0.1f, 0.1f, 1);
        public Vector4 WhiteLight = new Vector4(0.25f, 0.25f, 0.25f, 1);
        public Vector3 LightDirection = new Vector3(1f, -1f, 1f);
        public Vector3 LightDirection2 = new Vector3(1f, -1f, -1f);

        Vector4[] tempInstanceDataArray = new Vector4[MaxBatchSize];
        Vector4[] tempInstanceDataArray2 = new Vector4[MaxBatchSize];

        /// <summary>
        /// Reads one mesh part in a fixed order: index count, vertex count, stride, vertex
        /// elements, vertex buffer, index buffer, then the shared effect. The order must match how
        /// the content was written, or every later field reads the wrong bytes.
        /// </summary>
        internal SEInstancedModelPart(ContentReader input, GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // Read the mesh part header data including vertex buffer and index buffer.
            indexCount = input.ReadInt32();
            vertexCount = input.ReadInt32();
            vertexStride = input.ReadInt32();

            VertexElement[] modelPartVertexElements = input.ReadObject<VertexElement[]>();
            vertexDeclaration = new VertexDeclaration(modelPartVertexElements);

            vertexBuffer = input.ReadObject<VertexBuffer>();
            indexBuffer = input.ReadObject<IndexBuffer>();

            // The effect is a shared resource, so it is assigned through a callback rather than
            // returned; it may not be set when the constructor ends, and it is only needed later,
            // when drawing.
            input.ReadSharedResource<Effect>(delegate(Effect value) { effect = value; });

            //maximum vertices multipled by itself shouldn't exceed 65,535, or else
            //non-instancing rendering technique will fail.
            //  But that doesn't matter as much, because if we're only using 1 model part,
            //   we can call draw for each instance like normal.
            int maxInstancesToDupe = (65535 / vertexCount);
            
            // Copy of the elements as read, kept because the working vertexDeclaration is replaced
            // with the single instance-data element once instancing is set up.
            originalVertexDeclaration = vertexDeclaration.GetVertexElements();
        }

        VertexElement[] originalVertexDeclaration;
        /// <summary>
        /// Initialize for the current graphics device/adapter/instancing technique
        /// </summary>
        internal void Initialize(SEInstancingTechnique instancingTechnique)
        {
             // The technique argument is ignored here; every technique gets the same hardware
             // instancing stream.
             InitializeHardwareInstancing();

            // Makes the next SetRenderStates look up the technique by name again.
            techniqueChanged = true;
            vertexBufferBindingInitialized = false;

        }

        #region Initialize Instancing Techniques

        // For hardware instancing, we create a separate instancing data stream
        // that is bound beside the model's vertex buffer.
        void InitializeHardwareInstancing()
        {
            // Byte offset of the single per-instance element within its vertex.
            byte elements = 0;

            // Each instance carries one Vector4, read by the shader as a texture coordinate at
            // offset 0.
            VertexElement[] newElements = new VertexElement[1] {
                new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, elements) 
            };

            // Store the new declaration over the existing one.
            vertexDeclaration = new VertexDeclaration(newElements);

            // Number of vertices the instancing data stream can hold.
            int bufferSize = 3200000;

            // Discard any previously allocated instancing buffer.
            if (instanceDataStream != null)
                instanceDataStream.Dispose();

            // Create the instancing vertex buffer.
            instanceDataStream = new DynamicVertexBuffer(graphicsDevice, vertexDeclaration, bufferSize, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// Builds a declaration of the original mesh elements followed by the extra ones; it
        /// disposes the current declaration first, so it must not be called while that declaration
        /// is still in use.
        /// </summary>
        void ExtendVertexDeclaration(VertexElement[] extraElements)
        {
            vertexDeclaration.Dispose();

            int size = originalVertexDeclaration.Length + extraElements.Length;
            VertexElement[] elements = new VertexElement[size];

            originalVertexDeclaration.CopyTo(elements, 0);
            extraElements.CopyTo(elements, originalVertexDeclaration.Length);

            vertexDeclaration = new VertexDeclaration(elements);
        }

 	#endregion Initialize Instancing Techniques

        /// <summary>
        /// Uploads the first count Vector4 entries and draws count copies of the whole part in one
        /// call per pass. A count below 1 draws nothing.
        /// </summary>
        public void Draw(SEInstancingTechnique instancingTechnique, Vector4[] instanceDataArray, Matrix view, Matrix projection, int count)
        {
            if (count < 1)
                return;

            if (instancingTechnique == SEInstancingTechnique.NoInstancingOrStateBatching)
                return;

             
            // The bindings are built once, on first draw, because instanceDataStream exists only
            // after Initialize. The frequency of 1 advances the instance stream once per instance,
            // not once per vertex.
            if (!vertexBufferBindingInitialized)
           {
                vertexBufferBindingInitialized = true;

                vertexBufferBinding = new VertexBufferBinding(instanceDataStream, 0, 1);

                vertexBufferBindingArray = new VertexBufferBinding[2];
                vertexBufferBindingArray[0] = new VertexBufferBinding(vertexBuffer);
                vertexBufferBindingArray[1] = vertexBufferBinding;
            }

            SetRenderStates(instancingTechnique, view, projection);

            // Good practice?
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            // Depth testing is turned off here, so overlapping instances layer in draw order, not
            // by depth.
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphicsDevice.DepthStencilState = DepthStencilState.None;

            for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
            {
                // Data is written on every pass with Discard, so the whole buffer is replaced.
                // count must not exceed the instance buffer size or the length of
                // instanceDataArray.
                instanceDataStream.SetData<Vector4>(0, instanceDataArray, 0, count, vertexDeclaration.VertexStride, SetDataOptions.Discard);

                graphicsDevice.SetVertexBuffers(vertexBufferBindingArray);
                effect.CurrentTechnique.Passes[pass].Apply();
                
                // indexCount / 3 is the triangle count for a triangle list; for example, 36
                // indices give 12 triangles.
                graphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, indexCount / 3, count);
            }
        }

        /// <summary>
        /// Sets the index buffer, the technique (only after a change), and the shared camera and
        /// lighting parameters. The effect must define every named parameter and a technique named
        /// exactly like the enum value, or the lookups fail.
        /// </summary>
        void SetRenderStates(SEInstancingTechnique instancingTechnique, Matrix view, Matrix projection)
        {
            graphicsDevice.Indices = indexBuffer;

            // Set shader parameters.
            Matrix viewProjection = view * projection;

            if (techniqueChanged)
            {
                // Set the appropriate shader technique for the instancing system.
                string techniqueName = instancingTechnique.ToString();

                effect.CurrentTechnique = effect.Techniques[techniqueName];
                techniqueChanged = false;
            }

            
            effect.Parameters["ViewProjection"].SetValue(viewProjection);
            effect.Parameters["AmbientLight"].SetValue(AmbientLight);
            effect.Parameters["WhiteLight"].SetValue(WhiteLight);
            effect.Parameters["LightDirection"].SetValue(LightDirection);
            effect.Parameters["LightDirection2"].SetValue(LightDirection2);
        }

        void DrawHardwareInstancing(Vector4[][] instanceDataArray, int count)
        {
        }

        void DrawNoInstancing(Vector4[][] instanceDataArray, int count)
        {
        }
    }

    /// <summary>
    /// An instanced SimpleEngine model loaded through the content pipeline.
    /// Draws objects using hardware instancing.
    /// </summary>
    public class SEInstancedModel
    {
        /// <summary>
        /// Device taken from the content manager's services; all parts share it.
        /// </summary>
        GraphicsDevice graphicsDevice;

        
        // 2D of instance data
        protected int currentQueueIndex;
        public int dataIndexX;
        public int dataIndexY;

        // Model mesh parts
        List<SEInstancedModelPart> modelParts = new List<SEInstancedModelPart>();

        // Per instance data for the instance
        protected Vector4[] queuedInstanceData = new Vector4[10000];
        protected Vector4[] queuedInstanceData2 = new Vector4[10000];

        // Per instance data for the model
        public Vector4[] instanceData = new Vector4[300000];

        protected Vector4 ambientLight = new Vector4(0.1f, 0.1f, 0.1f, 1);
        protected Vector4 whiteLight = new Vector4(0.25f, 0.25f, 0.25f, 1);
        protected Vector3 lightDirection = new Vector3(1f, -1f, 1);
        protected Vector3 lightDirection2 = new Vector3(1f, -1f, -1f);

        SEInstancingTechnique instancingTechnique;

        // Constructor.
        // Note that SEInstancedModel does not have a Load method, because it is always as a pipeline object.
        internal SEInstancedModel(ContentReader input)
        {
            graphicsDevice = GetGraphicsDevice(input);

            int numParts = input.ReadInt32();

            for (int i = 0; i < numParts; i++)
                modelParts.Add(new SEInstancedModelPart(input, graphicsDevice));

            for (int i=0; i < modelParts.Count; i++) {
                modelParts[i].Initialize(SEInstancingTechnique.HardwareInstancing);
            }
        }

        #region Accessors

        /// <summary>
        /// The lighting setters copy the value to every part, because each part sends its own copy
        /// to the effect when it draws.
        /// </summary>
        public Vector4 AmbientLight
        {
            get { return ambientLight; }
            set {
                ambientLight = value;
                for (int i = 0; i < modelParts.Count; i++)
                {
                    modelParts[i].AmbientLight = value;
                }
            }
        }

        public Vector4 WhiteLight
        {
            get { return whiteLight; }
            set
            {
                whiteLight = value;
                for (int i = 0; i < modelParts.Count; i++)
                {
                    modelParts[i].WhiteLight = value;
                }
            }
        }

        public Vector3 LightDirection
        {
            get { return lightDirection; }
            set
            {
                lightDirection = value;
                for (int i = 0; i < modelParts.Count; i++)
                {
                    modelParts[i].LightDirection = value;
                }
            }
        }

        public Vector3 LightDirection2
        {
            get { return lightDirection2; }
            set
            {
                lightDirection2 = value;
                for (int i = 0; i < modelParts.Count; i++)
                {
                    modelParts[i].LightDirection2 = value;
                }
            }
        }


        #endregion Accessors

        /// <summary>
        /// Binds QueueInstanceForDrawing to this model, so callers can queue instances without
        /// holding the model.
        /// </summary>
        public QueueInstanceDelegate GetQueueInstanceDelegate()
        {
            return new QueueInstanceDelegate(this.QueueInstanceForDrawing);
        }

        private static GraphicsDevice GetGraphicsDevice(ContentReader input)
        {
            IServiceProvider servProvider = input.ContentManager.ServiceProvider;
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)servProvider.GetService(typeof(IGraphicsDeviceService));

            return graphicsDeviceService.GraphicsDevice;
        }

        public SEInstancingTechnique InstancingTechnique
        {
            get
            {
                return instancingTechnique;
            }
        }

        /// <summary>
        /// Re-initializes every part, which recreates the per-part instance buffers.
        /// </summary>
        public void SetInstancingTechnique(SEInstancingTechnique technique)
        {
            instancingTechnique = technique;
            for (int i = 0; i < modelParts.Count; i++)
            {
                modelParts[i].Initialize(technique);
            }
        }

        /// <summary>
        /// Is a particlar technique supported by current adapter?
        /// </summary>
        public bool IsTechniqueSupported(SEInstancingTechnique technique)
        {
                return true;
        }


        #region Method: DrawInstances
        public void DrawInstances(Vector4[] instanceDataArray, Vector4[] instanceDataArray2, Matrix view, Matrix projection)
        {
            if (instanceDataArray.Length == 0) 
                return;
            for (int i=0; i < modelParts.Count; i++) {
            }
        }

        #region Queueing
        /// <summary>
        /// Resets the queue position and both data indices; the size argument is not used.
        /// </summary>
        public void QueueInitialize(int size)
        {
            currentQueueIndex = 0;
            dataIndexX = 0;
            dataIndexY = 0;
        }
        #region Method: QueueInstanceForDrawing(Vector4,Vector4)
        /// <summary>
        /// Writes into fixed arrays of 10000 entries with no bounds check, so more queued instances
        /// than that between resets throws.
        /// </summary>
        public void QueueInstanceForDrawing(Vector4 instanceData, Vector4 instanceData2)
        {
            queuedInstanceData[currentQueueIndex] = instanceData;
            queuedInstanceData2[currentQueueIndex++] = instanceData2;
        }
        #endregion Method: QueueInstanceForDrawing(Vector4,Vector4)

        /// <summary>
        /// Draws from instanceData with dataIndexY as the instance count, then the instances queued
        /// since QueueInitialize; a count of 0 draws nothing.
        /// </summary>
        public void QueueFinish(Matrix view, Matrix projection)
        {
            for (int i = 0; i < modelParts.Count; i++)
            {
                modelParts[i].Draw(instancingTechnique, instanceData, view, projection, dataIndexY);
                modelParts[i].Draw(instancingTechnique, queuedInstanceData, view, projection, currentQueueIndex);

            }
        }
        #endregion Queueing

        #endregion Method: DrawInstances

    }
}
