/*
 * Keeps a per-cell instance grid in step with a brush model and composites child views onto their
 * parent's grid. A root view (no parent) allocates the entity, draw-flag and bookkeeping arrays
 * from the model's dimensions. On each Update a root first undoes the previous frame's child
 * writes, then applies pending position, alpha and scale changes, copies the model's changed cells
 * into the entities, and finally updates every child. A child view allocates no arrays; its Update
 * asks the parent to composite it, which intersects the two cell boxes and passes each overlapping
 * cell through the parent's WriteCell using the child's render operation. Cells a child switches
 * on are recorded so the next root Update can restore them and hide them again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SimpleEngine;

namespace GameOfDeath
{
    public partial class GDBrushView : IFadable, IComparable<GDBrushView>
    {

        /// <summary>
        /// Used as the key in the parent's children dictionary, so sibling views need distinct
        /// names.
        /// </summary>
        public string name;
        /// <summary>
        /// Sort key for CompareTo; lower layers order first.
        /// </summary>
        public int Layer;
        
        protected GraphicsDevice device;

        /// <summary>
        /// Set together with the two buffers below by SetVertexData.
        /// </summary>
        private VertexDeclaration vertexShaderDeclaration;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        
        protected SEObject graphic;
        protected SEScene scene;

        /// <summary>
        /// Set at the end of InitializeGraphics; the Apply* methods do nothing until it is true,
        /// which lets the Origin and Spacing setters run during Initialize before any entity
        /// exists.
        /// </summary>
        protected bool graphicsInitialized;
        /// <summary>
        /// True after AddToScene succeeds on a root that has a scene; RemoveFromScene clears it.
        /// </summary>
        protected bool graphicsManaged;

        /// <summary>
        /// True only while Update runs for this view.
        /// </summary>
        public bool updatingGraphics;

        /// <summary>
        /// Operation used when this view is composited onto its parent; WriteCell switches on it.
        /// </summary>
        protected GDRenderOperation renderOperation;

        public GDBrushModel brushModel;
        /// <summary>
        /// The same object as brushModel when the model is dynamic, otherwise null; the
        /// change-copying methods read their lists from it.
        /// </summary>
        public GDBrushModelDynamic brushModelDynamic;

        public GDBrushView parent;
        /// <summary>
        /// Keyed by child name; a root's Update walks these after its own changes are applied.
        /// </summary>
        public Dictionary<string, GDBrushView> children = new Dictionary<string, GDBrushView>();

        /// <summary>
        /// One instance per model cell, indexed [x][y][z] like the model's fastCells; allocated
        /// only on root views.
        /// </summary>
        public SEInstanceColoredLite[][][] entities;

        /// <summary>
        /// World-space offset added to every cell position; Initialize centres it from the model
        /// size.
        /// </summary>
        protected Vector3 origin = new Vector3(0,0,0);
        protected Vector3 spacing = new Vector3(1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Index 0 holds the world position of the lowest-index cell and index 1 that of the
        /// highest, recomputed by CalculateBounds.
        /// </summary>
        public Vector3[] bounds = new Vector3[2];

        /// <summary>
        /// newPosition, newScale and newAlpha start true, so the first root Update pushes the
        /// current values to every entity.
        /// </summary>
        protected bool newPosition = true;
        protected bool newScale = true;
        protected bool newAlpha = true;

        /// <summary>
        /// Reused for every cell this view writes into its parent: UpdateParentGraphics fills
        /// color, alpha and scale, and the ShouldWrite* properties toggle its flags.
        /// </summary>
        protected GDCellValues cellValues = new GDCellValues();
        protected GDCellValues cellValuesNull = new GDCellValues();

        /// <summary>
        /// Number of cells that children switched from hidden to drawn during the current root
        /// Update; reset at the start of each.
        /// </summary>
        protected int numCellsPainted = 0;

        private int alpha = 255;
        private Vector3 scale = new Vector3(1, 1, 1);

        public bool cullInactive = true;

        /// <summary>
        /// Packed cell indices recorded by WriteCell so ClearDirtyCells can undo them; it starts
        /// with room for one entry per cell and doubles when full.
        /// </summary>
        public int[] cellsWrittenByChildren;
        public int cellsWrittenByChildrenCount = 0;

        /// <summary>
        /// Whether each entity is drawn; seeded from the model's active flags, changed by the
        /// model's change lists and turned on by child writes.
        /// </summary>
        public bool[][][] drawCell;
        /// <summary>
        /// Marks cells a child turned on this frame, so ClearDirtyCells hides them again before the
        /// next composite.
        /// </summary>
        public bool[][][] cellWasInactive;

        /// <summary>
        /// Written with the root model's own cell color whenever a child writes that cell.
        /// </summary>
        public int[][][] cellLastColor;

        /// <summary>
        /// The model's own cellsChanged array, shared by reference, which UpdateLocalGraphics also
        /// uses as its lock object.
        /// </summary>
        private GDViewChange[] cellsChanged;
        /// <summary>
        /// Scratch buffer for child names so Update can walk them by index; Dictionary.Keys.CopyTo
        /// throws if there are more than 30000 children.
        /// </summary>
        private string[] stringsArray;

        /// <summary>
        /// WriteCell composites colors through these fields, which start out pointing at the
        /// GDUtils operations.
        /// </summary>
        protected CompositeColorDelegate addColorToPixelOp = GDUtils.addColorToPixelOp;
        protected CompositeColorDelegate subtractColorFromPixelOp = GDUtils.subtractColorFromPixelOp;
        protected CompositeColorDelegate averageColorsInPixelOp = GDUtils.averageColorsInPixelOp;
        protected CompositeColorDelegate addLightToPixelOp = GDUtils.addLightToPixelOp;
        protected CompositeColorDelegate andColorToPixelOp = GDUtils.andColorToPixelOp;
        protected CompositeColorDelegate orColorToPixelOp = GDUtils.orColorToPixelOp;

        /// <summary>
        /// Root view: always builds its graphics arrays.
        /// </summary>
        public GDBrushView(GDBrushModel _brushModel, GraphicsDevice _device)
        {
            name = "GDBrushView_" + SECore.ObjectCounter;
            Initialize(_brushModel, _device);
            InitializeGraphics();
        }

        /// <summary>
        /// With a non-null parent the view stays a child and allocates no arrays; a null parent
        /// makes it a root.
        /// </summary>
        public GDBrushView(GDBrushModel _brushModel, GraphicsDevice _device, GDBrushView _parent)
        {
            name = "GDBrushView_" + SECore.ObjectCounter;
            parent = _parent;
            Initialize(_brushModel, _device);

            if (parent != null) return;
            InitializeGraphics();
        }

        public GDBrushView(GDBrushModel _brushModel, GraphicsDevice _device, String _name)
        {
            name = _name;
            Initialize(_brushModel, _device);
            // parent is still unset at this point, so this view is always a root and builds its
            // graphics.
            if (parent != null) return;
            InitializeGraphics();
        }

        protected void Initialize(GDBrushModel _brushModel, GraphicsDevice _device)
        {
            brushModel = _brushModel;
            device = _device;
            // The cast yields null for models that are not dynamic, and cellsChanged then stays
            // null.
            brushModelDynamic = _brushModel as GDBrushModelDynamic;
            if (brushModelDynamic != null) cellsChanged = brushModelDynamic.cellsChanged;
            GDCell[][][] cells = brushModel.BrushData.fastCells;
            // Centres the grid using integer division: a 10×7×4 model gets origin (6, 4, 3). The
            // Origin setter also recomputes bounds, while its position update returns early
            // because graphics are not built yet.
            Origin = new Vector3(brushModel.BrushData.lengthX / 2 + 1, brushModel.BrushData.lengthY / 2 + 1, brushModel.BrushData.lengthZ / 2 + 1);
            // By default children send color and alpha flags but not scale; WriteCell itself only
            // consults colorChanged.
            cellValues.alphaChanged = true;
            cellValues.scaleChanged = false;
            cellValues.colorChanged = true;
            CalculateBounds();
        }

        /// <summary>
        /// Orders by Layer ascending; a null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(GDBrushView other)
        {
            if (other.Layer > Layer) return -1;
            if (other.Layer < Layer) return 1;
            return 0;
        }

        /// <summary>
        /// Setting a model on a root rebuilds every graphics array from the new model's dimensions.
        /// </summary>
        public GDBrushModel BrushModel
        { 
            get
            {
                return brushModel;
            }
            set
            {
                brushModel = value;
                if (parent == null)
                {
                    InitializeGraphics();
                }
            }
        }

        public SEInstanceColoredLite[][][] Entities
        {
            get { return entities; }
        }


        /// <summary>
        /// Stores the buffers and, on a root, rebuilds the graphics arrays.
        /// </summary>
        public void SetVertexData(VertexDeclaration _vertexShaderDeclaration, VertexBuffer _vertexBuffer, IndexBuffer _indexBuffer)
        {
            vertexShaderDeclaration = _vertexShaderDeclaration;
            vertexBuffer = _vertexBuffer;
            indexBuffer = _indexBuffer;

            if (parent == null)
                InitializeGraphics();
        }

        public GraphicsDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                 device = value;
                 if (parent == null)
                 {
                    InitializeGraphics();
                 }
            }
        }

        /// <summary>
        /// Replacing the graphic on a root rebuilds the arrays; Refresh only rewrites entities
        /// while this is null.
        /// </summary>
        public SEObject Graphic
        {
            get
            {
                return graphic;
            }
            set
            {
                graphic = value;
                if (parent == null)
                {
                    InitializeGraphics();
                }
            }
        }

        /// <summary>
        /// Assigning a scene adds the root's graphics to it; assigning null removes them.
        /// </summary>
        public SEScene Scene
        {
            get
            {
                return scene;
            }
            set
            {
                scene = value;
                if (scene == null)
                    RemoveFromScene();
                else
                    AddToScene();
            }
        }

        /// <summary>
        /// These four properties map straight onto the flags in cellValues, which go to the parent
        /// with every composited cell.
        /// </summary>
        public bool ShouldWriteColor
        {
            get
            {
                return cellValues.colorChanged;
            }
            set
            {
                cellValues.colorChanged = value;
            }
        }

        public bool ShouldWriteAlpha
        {
            get
            {
                return cellValues.alphaChanged;
            }
            set
            {
                cellValues.alphaChanged = value;
            }
        }

        public bool ShouldWriteScale
        {
            get
            {
                return cellValues.scaleChanged;
            }
            set
            {
                cellValues.scaleChanged = value;
            }
        }

        public bool ShouldWritePosition
        {
            get
            {
                return cellValues.positionChanged;
            }
            set
            {
                cellValues.positionChanged = value;
            }
        }

        /// <summary>
        /// Setting this neither registers the view in the parent's children nor allocates or frees
        /// arrays; call AddChild on the parent separately.
        /// </summary>
        public GDBrushView Parent
        {
            set
            {
                parent = value;
            }
            get
            {
                return parent;
            }
        }

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Applies to entities at once (once graphics exist) and recomputes bounds, unlike Alpha
        /// and Scale, which wait for the next Update.
        /// </summary>
        public Vector3 Origin
        {
            set
            {
                origin = value;
                ApplyNewPosition();
                CalculateBounds();
            }
            get
            {
                return origin;
            }
        }

         public Vector3 Spacing
        {
            set
            {
                spacing = value;
                ApplyNewPosition();
                CalculateBounds();
            }
            get
            {
                return spacing;
            }
        }

        /// <summary>
        /// Applied to every entity by the next root Update; also passed as the compositing factor
        /// when this view writes into a parent.
        /// </summary>
        public int Alpha
        {
            set
            {
                alpha = value;
                newAlpha = true;
            }
            get
            {
                return alpha;
            }
        }

        /// <summary>
        /// Applied to every entity by the next root Update.
        /// </summary>
        public Vector3 Scale
        {
            set
            {
                scale = value;
                newScale = true;
            }
            get
            {
                return scale;
            }
        }

        /// <summary>
        /// Count of cells that children newly turned on during the last root Update.
        /// </summary>
        public int NumCellsPainted
        {
            get
            {
                return numCellsPainted;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a child with the same name already exists;
        /// the child's parent field is not set here.
        /// </summary>
        public void AddChild(GDBrushView _child)
        {
            children.Add(_child.name, _child);
        }

        /// <summary>
        /// Removes by name, so a different view sharing the name is removed too; an unknown name
        /// does nothing.
        /// </summary>
        public void RemoveChild(GDBrushView _child)
        {
            children.Remove(_child.name);
        }

        protected void InitializeGraphics()
        {
            // Only roots can initialize graphics since writes do not happen directly to the entities, but to their roots
            if (parent != null) return;

            stringsArray = new String[30000];

            // Room for one packed index per cell; WriteCell doubles the array when a frame writes
            // more, and every array recreated below discards earlier state.
            cellsWrittenByChildren = new int[brushModel.BrushData.lengthX * brushModel.BrushData.lengthY * brushModel.BrushData.lengthZ];
            cellsWrittenByChildrenCount = 0;

            // Draw flags start as a copy of the model's active flags, so later edits here don't
            // alter the model.
            bool[][][] state = brushModel.active;
            drawCell = new bool[brushModel.BrushData.lengthX][][];
            for (int k = 0; k < brushModel.BrushData.lengthX; k++)
            {
                drawCell[k] = new bool[brushModel.BrushData.lengthY][];
                for (int j = 0; j < brushModel.BrushData.lengthY; j++)
                {
                    drawCell[k][j] = new bool[brushModel.BrushData.lengthZ];
                    for (int i = 0; i < brushModel.BrushData.lengthZ; i++)
                    {
                        drawCell[k][j][i] = state[k][j][i];
                    }
                }
            }

            cellWasInactive = new bool[brushModel.BrushData.lengthX][][];
            for (int k = 0; k < brushModel.BrushData.lengthX; k++)
            {
                cellWasInactive[k] = new bool[brushModel.BrushData.lengthY][];
                for (int j = 0; j < brushModel.BrushData.lengthY; j++)
                {
                    cellWasInactive[k][j] = new bool[brushModel.BrushData.lengthZ];
                    for (int i = 0; i < brushModel.BrushData.lengthZ; i++)
                    {
                        cellWasInactive[k][j][i] = false;
                    }
                }
            }

            cellLastColor = new int[brushModel.BrushData.lengthX][][];
            for (int k = 0; k < brushModel.BrushData.lengthX; k++)
            {
                cellLastColor[k] = new int[brushModel.BrushData.lengthY][];
                for (int j = 0; j < brushModel.BrushData.lengthY; j++)
                {
                    cellLastColor[k][j] = new int[brushModel.BrushData.lengthZ];
                    for (int i = 0; i < brushModel.BrushData.lengthZ; i++)
                    {
                        cellLastColor[k][j][i] = 0;
                    }
                }
            }

            entities = null;
            // Each element is initialized before Refresh fills in position, color, alpha and
            // scale.
            entities = new SEInstanceColoredLite[brushModel.BrushData.lengthX][][];
            for (int k = 0; k < entities.Length; k++)
            {
                entities[k] = new SEInstanceColoredLite[brushModel.BrushData.lengthY][];
                for (int j = 0; j < entities[k].Length; j++)
                {
                    entities[k][j] = new SEInstanceColoredLite[brushModel.BrushData.lengthZ];
                    for (int i = 0; i < brushModel.BrushData.lengthZ; i++)
                    {
                        entities[k][j][i].Initialize();
                    }
                }
            }

            // Order matters: the arrays exist first, Refresh then fills them, the scene receives
            // the finished grid, and only then is graphicsInitialized set.
            Refresh();

            if (scene != null) AddToScene();

            graphicsInitialized = true;
        }

        /// <summary>
        /// Rewrites every entity from the model and clears child effects, setting emissive back to
        /// 0 and draw flags back to the model's active flags; entities are left alone when graphic
        /// is set.
        /// </summary>
        public void Refresh()
        {
            GDCell[][][] cells = brushModel.BrushData.fastCells;
            GDVector3Int startPosition = brushModel.StartPosition;
            // Pending child writes are forgotten.
            cellsWrittenByChildrenCount = 0;

            if (graphic == null)
            {
                Vector3 position;
                int x, y, z;
                x = startPosition.X;
                for (int k = 0; k < entities.Length; k++)
                {
                    y = startPosition.Y;
                    for (int j = 0; j < entities[k].Length; j++)
                    {
                        z = startPosition.Z;
                        for (int i = 0; i < entities[k][j].Length; i++)
                        {
                            // World position is origin + (start + index) × spacing per axis; for
                            // example, origin.X 6, spacing.X 2, start.X -3 and k 1 give 6 + (-2)×2
                            // = 2.
                            position = new Vector3(origin.X + x * spacing.X, origin.Y + y * spacing.Y, origin.Z + z * spacing.Z);
                            entities[k][j][i].Scale = scale;
                            entities[k][j][i].Alpha = alpha;
                            entities[k][j][i].Emissive = 0;
                            entities[k][j][i].Color = cells[k][j][i].voxel.color;
                            entities[k][j][i].Position = position;
                            entities[k][j][i].undoW = -1;
                            drawCell[k][j][i] = BrushModel.active[k][j][i];
                            cellWasInactive[k][j][i] = false;
                            z++;
                        }
                        y++;
                    }
                    x++;
                }
            }
            
        }

        /// <summary>
        /// Requires built graphics; returns for children or when there is no scene, otherwise marks
        /// the root as managed.
        /// </summary>
        public void AddToScene()
        {
            if (!graphicsInitialized) InitializeGraphics();

            if (scene == null) return;

            if (parent != null) return;

            graphicsManaged = true;


            for (int k = 0; k < entities.Length; k++)
            {
                for (int j = 0; j < entities[k].Length; j++)
                {
                    for (int i = 0; i < entities[k][j].Length; i++)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Clears the managed flag even when there is no scene or the view is a child.
        /// </summary>
        public void RemoveFromScene()
        {
            graphicsManaged = false;

            if (scene == null) return;

            if (parent != null) return;

            for (int k = 0; k < entities.Length; k++)
            {
                for (int j = 0; j < entities[k].Length; j++)
                {
                    for (int i = 0; i < entities[k][j].Length; i++)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same position formula as Refresh, with the indices added directly to the start position.
        /// </summary>
        public void ApplyNewPosition()
        {
            if (!graphicsInitialized) return;

            GDVector3Int startPosition = brushModel.StartPosition;
            Vector3 pos;
            for (int k = 0; k < entities.Length; k++)
            {
                for (int j = 0; j < entities[k].Length; j++)
                {
                    for (int i = 0; i < entities[k][j].Length; i++)
                    {
                        pos = new Vector3(origin.X + (startPosition.X + k) * spacing.X, origin.Y + (startPosition.Y + j) * spacing.Y, origin.Z + (startPosition.Z + i) * spacing.Z);
                        entities[k][j][i].Position = pos;
                    }
                }
            }
            newPosition = false;
        }

        public void ApplyNewScale()
        {
            if (!graphicsInitialized) return;

            for (int k = 0; k < entities.Length; k++)
            {
                for (int j = 0; j < entities[k].Length; j++)
                {
                    for (int i = 0; i < entities[k][j].Length; i++)
                    {
                        entities[k][j][i].Scale = scale;
                    }
                }
            }
            newScale = false;
        }

        public void ApplyNewAlpha()
        {
            if (!graphicsInitialized) return;

           for (int k = 0; k < entities.Length; k++)
            {
                for (int j = 0; j < entities[k].Length; j++)
                {
                    for (int i = 0; i < entities[k][j].Length; i++)
                    {
                        entities[k][j][i].Alpha = alpha;
                    }
                }
            }
            newAlpha = false;
        }

        /// <summary>
        /// A root clears last frame's child writes, applies dirty transforms, copies model changes
        /// and then lets each child composite onto this grid, so child results land on top of fresh
        /// model data; a child instead composites onto its parent.
        /// </summary>
        public void Update()
        {
            updatingGraphics = true;
            if (parent == null)
            {
                // Must come first: it restores the entities children changed last frame and hides
                // the cells they switched on, before new writes arrive.
                ClearDirtyCells();

                numCellsPainted = 0;

                if (newPosition) ApplyNewPosition();
                if(newAlpha) ApplyNewAlpha();
                if(newScale) ApplyNewScale();

                // Immediate changes are copied every frame, whereas the fuller lists in
                // UpdateLocalGraphics are copied only when the model sets newData.
                CopyChangesImmediate();

                if (BrushModel.newData)
                {
                    UpdateLocalGraphics();
                    BrushModel.newData = false;
                }
                
                // Keys are copied to the preallocated array and walked by index.
                children.Keys.CopyTo(stringsArray, 0);
                for (int i = 0; i < children.Keys.Count; i++)
                {
                    children[stringsArray[i]].Update();
                }
            }
            else
            {
                // The parent's arrays receive the writes, because a child never allocates its own.
                parent.WriteCells(this);
            }
            updatingGraphics = false;
        }

        public void CopyChangesImmediate()
        {
            // Assumes the model is a GDBrushModelDynamic. brushModelDynamic is set in Initialize
            // from the model passed to any constructor.
            int i, j, k, index, count = brushModelDynamic.cellsChangedImmediateCount;
            // Each entry sets the draw flag and color at its voxel coordinates; the count is
            // zeroed afterwards so the same entries are not applied twice.
            for (index = 0; index < count; index++)
            {
                i = brushModelDynamic.cellsChangedImmediate[index].voxel.X;
                j = brushModelDynamic.cellsChangedImmediate[index].voxel.Y;
                k = brushModelDynamic.cellsChangedImmediate[index].voxel.Z;
                drawCell[i][j][k] = brushModelDynamic.cellsChangedImmediate[index].draw;
                entities[i][j][k].Color = brushModelDynamic.cellsChangedImmediate[index].voxel.color;
            }
            brushModelDynamic.cellsChangedImmediateCount = 0;
        }

        /// <summary>
        /// Undoes every cell that child views wrote since the previous call.
        /// </summary>
        public void ClearDirtyCells()
        {
            for (int k = 0; k < cellsWrittenByChildrenCount; k++)
            {
                int instanceIndex = cellsWrittenByChildren[k];
                // Each recorded index packs x, y and z into its low three bytes; for example,
                // 0x00030201 decodes to x=1, y=2, z=3, and only values 0–255 per axis come back.
                int x = instanceIndex & 0x000000FF;
                int y = (instanceIndex & 0x0000FF00) >> 8;
                int z = (instanceIndex & 0x00FF0000) >> 16;
                // Cells that were already drawn before the child write stay drawn after Restore.
                entities[x][y][z].Restore();
                // Only cells that a child switched on are hidden again.
                if (cellWasInactive[x][y][z])
                {
                    drawCell[x][y][z] = false;
                    cellWasInactive[x][y][z] = false;
                }
            }
            cellsWrittenByChildrenCount = 0;
        }

        /// <summary>
        /// Applies the dynamic model's written change lists to the root's entities; requires
        /// brushModelDynamic to be non-null.
        /// </summary>
        protected void UpdateLocalGraphics()
        {
            int i, j, k;
            GDVector3Int startPosition = brushModel.StartPosition;
            // With culling off, it returns before any list is applied.
            if (!cullInactive)
            {
                int x, y, z;
                x = startPosition.X;
                for (i = 0; i < entities.Length; i++)
                {
                    y = startPosition.Y;
                    for (j = 0; j < entities[i].Length; j++)
                    {
                        z = startPosition.Z;
                        for (k = 0; k < entities[i][j].Length; k++)
                        {
                            z++;
                        }
                        y++;
                    }
                    x++;
                }
                return;
            }

            int x1, y1, z1;

            // First pass: the leading count entries set both the draw flag and the color.
            GDViewChange[] changesImmediate = brushModelDynamic.CellsChangedInternalWritten;
            int count = brushModelDynamic.CellsChangedInternalCountWritten;
            for (i = 0; i < count; i++)
            {
                x1 = changesImmediate[i].voxel.X;
                y1 = changesImmediate[i].voxel.Y;
                z1 = changesImmediate[i].voxel.Z;
                drawCell[x1][y1][z1] = changesImmediate[i].draw;
                entities[x1][y1][z1].Color = changesImmediate[i].voxel.color;
            }
            // Second pass: each [start, end) slot range of the same array recolors cells without
            // touching draw flags; for example, starts {10, 40} and ends {15, 42} recolor entries
            // 10–14 and 40–41.
            int[] startArray = brushModelDynamic.CellsChangedInternalStartWritten;
            int[] endArray = brushModelDynamic.CellsChangedInternalEndWritten;
            int currentArraySlot;
            for (currentArraySlot = 0; currentArraySlot < startArray.Length; currentArraySlot++)
            {
                for (i = startArray[currentArraySlot]; i < endArray[currentArraySlot]; i++)
                {
                    x1 = changesImmediate[i].voxel.X;
                    y1 = changesImmediate[i].voxel.Y;
                    z1 = changesImmediate[i].voxel.Z;
                    entities[x1][y1][z1].Color = changesImmediate[i].voxel.color;
                }
            }

            // Locking the shared cellsChanged array serializes this copy with any other code that
            // locks it while appending; the count is zeroed inside the lock so no entry is
            // consumed twice.
            lock (brushModelDynamic.cellsChanged)
            {
                count = brushModelDynamic.cellsChangedCount;
                for (i = 0; i < count; i++)
                {
                    x1 = cellsChanged[i].voxel.X;
                    y1 = cellsChanged[i].voxel.Y;
                    z1 = cellsChanged[i].voxel.Z;
                    drawCell[x1][y1][z1] = cellsChanged[i].draw;
                    entities[x1][y1][z1].Color = cellsChanged[i].voxel.color;
                }
                brushModelDynamic.cellsChangedCount = 0;
            }
        }

        /// <summary>
        /// Composites this child's cells onto the parent wherever the two cell boxes overlap in
        /// grid coordinates.
        /// </summary>
        protected void UpdateParentGraphics()
        {
            GDBrushModel bmparent = parent.brushModel;
            GDCell[][][] cellsParent = bmparent.BrushData.fastCells;
            
            GDVector3Int startPositionParent = new GDVector3Int(bmparent.StartPosition);
            // The inclusive end is start + length − 1 per axis; indexing [0] needs at least one
            // cell on each axis.
            GDVector3Int endPositionParent = new GDVector3Int(startPositionParent.X + cellsParent.Length - 1, startPositionParent.Y + cellsParent[0].Length - 1, startPositionParent.Z + cellsParent[0][0].Length - 1);
            GDVector3Int endPosition = new GDVector3Int(0,0,0);
            GDVector3Int startPosition = new GDVector3Int(0, 0, 0);

            GDCell[][][] cells = brushModel.BrushData.fastCells;
            GDVector3Int startPositionLocal = new GDVector3Int(brushModel.StartPosition);
            GDVector3Int endPositionLocal = new GDVector3Int(startPositionLocal.X + cells.Length - 1, startPositionLocal.Y + cells[0].Length - 1, startPositionLocal.Z + cells[0][0].Length - 1);

            // If both bounding boxes don't intersect then there's nothing to update
            if (endPositionLocal.X < startPositionParent.X || endPositionLocal.Y < startPositionParent.Y || endPositionLocal.Z < startPositionParent.Z ||
                startPositionLocal.X > endPositionParent.X || startPositionLocal.Y > endPositionParent.Y || startPositionLocal.Z > endPositionParent.Z)
                return;

            // The overlap takes the larger start and the smaller end on each axis; for example,
            // parent (0,0,0)–(9,9,9) and child (7,-2,0)–(11,2,4) overlap on x 7..9, y 0..2 and z
            // 0..4.
            if (startPositionLocal.X < startPositionParent.X)
                startPosition.X = startPositionParent.X;
            else
                startPosition.X = startPositionLocal.X;

            if (startPositionLocal.Y < startPositionParent.Y)
                startPosition.Y = startPositionParent.Y;
            else
                startPosition.Y = startPositionLocal.Y;

            if (startPositionLocal.Z < startPositionParent.Z)
                startPosition.Z = startPositionParent.Z;
            else
                startPosition.Z = startPositionLocal.Z;

            if (endPositionLocal.X > endPositionParent.X)
                endPosition.X = endPositionParent.X;
            else
                endPosition.X = endPositionLocal.X;

            if (endPositionLocal.Y > endPositionParent.Y)
                endPosition.Y = endPositionParent.Y;
            else
                endPosition.Y = endPositionLocal.Y;

            if (endPositionLocal.Z > endPositionParent.Z)
                endPosition.Z = endPositionParent.Z;
            else
                endPosition.Z = endPositionLocal.Z;

            // Converts the overlap to array indices: in the example, parent cells
            // [7..9][0..2][0..4] receive child cells starting at [0][2][0].
            GDVector3Int relativeStartPositionParent = startPosition - startPositionParent;
            GDVector3Int relativeEndPositionParent = endPosition - startPositionParent;

            GDVector3Int relativeStartPositionChild = startPosition - startPositionLocal;
            GDVector3Int childCoords = new GDVector3Int(relativeStartPositionChild.X, relativeStartPositionChild.Y, relativeStartPositionChild.Z);

            // Alpha and scale are the same for every cell; only the color changes per cell.
            cellValues.alpha = alpha;
            cellValues.scale = scale;
            // One args struct is reused for all cells; its coords serve as the loop counters, and
            // WriteCell fills its color and factor fields through the pointer.
            GDCompositionArgs compositionArgs = new GDCompositionArgs();
            compositionArgs.op = renderOperation;
            unsafe
            {
                // Parent and child indices advance together, so each parent cell is paired with
                // the child cell at the same grid position.
                for (compositionArgs.coords.X = relativeStartPositionParent.X, childCoords.X = relativeStartPositionChild.X; compositionArgs.coords.X <= relativeEndPositionParent.X; compositionArgs.coords.X++, childCoords.X++)
                {
                    for (compositionArgs.coords.Y = relativeStartPositionParent.Y, childCoords.Y = relativeStartPositionChild.Y; compositionArgs.coords.Y <= relativeEndPositionParent.Y; compositionArgs.coords.Y++, childCoords.Y++)
                    {
                        for (compositionArgs.coords.Z = relativeStartPositionParent.Z, childCoords.Z = relativeStartPositionChild.Z; compositionArgs.coords.Z <= relativeEndPositionParent.Z; compositionArgs.coords.Z++, childCoords.Z++)
                        {
                            cellValues.color = cells[childCoords.X][childCoords.Y][childCoords.Z].voxel.color;

                            parent.WriteCell(cellValues, &compositionArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Composites a child's cells onto this view, where they overlap it.
        /// </summary>
        public void WriteCells(GDBrushView child)
        {
            child.UpdateParentGraphics();
        }

        /// <summary>
        /// Composites one child cell into this root at compositionArgs-&gt;coords, using the
        /// operation in compositionArgs-&gt;op.
        /// </summary>
        public unsafe void WriteCell(GDCellValues _cellValues, GDCompositionArgs* _compositionArgs)
        {
            int x = _compositionArgs->coords.X;
            int y = _compositionArgs->coords.Y;
            int z = _compositionArgs->coords.Z;
            // Light only affects cells already drawn; any other operation switches the cell on,
            // counts it and marks it for hiding by ClearDirtyCells.
            if (!drawCell[x][y][z])
            {
                if (_compositionArgs->op == GDRenderOperation.Light)
                {
                    return;
                }
                numCellsPainted++;
                drawCell[x][y][z] = true;
                cellWasInactive[x][y][z] = true;
            }
            GDCell cell = brushModel.BrushData.fastCells[x][y][z]; 
            // Doubles the list when full; for example, a 1000-slot list grows to 2000 on the
            // 1001st write in a frame.
            if (cellsWrittenByChildrenCount >= cellsWrittenByChildren.Length)
                Array.Resize(ref cellsWrittenByChildren, cellsWrittenByChildren.Length * 2);
            // Stores the entity's instanceData.X as an int, which ClearDirtyCells decodes as
            // packed x, y, z; the same cell can be recorded more than once per frame.
            cellsWrittenByChildren[cellsWrittenByChildrenCount++] = (int)entities[x][y][z].instanceData.X;
            cellLastColor[x][y][z] = cell.voxel.color;

            // With colorChanged off, the cell is still switched on and recorded, but its color is
            // untouched.
            if (_cellValues.colorChanged)
            {
                switch (_compositionArgs->op)
                {
                    // Copy overwrites the color outright.
                    case GDRenderOperation.Copy:
                        entities[x][y][z].Color = _cellValues.color;
                        break;
                    
                    // Light adds into Emissive rather than Color, weighted by the child's alpha,
                    // and skips cells whose color is 0.
                    case GDRenderOperation.Light:
                        if (entities[x][y][z].Color != 0)
                        {
                            _compositionArgs->colorSource = _cellValues.color;
                            _compositionArgs->colorTarget = entities[x][y][z].Emissive;
                            _compositionArgs->factor = _cellValues.alpha;
                            entities[x][y][z].Emissive = addLightToPixelOp(_compositionArgs);
                        }
                        break;

                    // Average blends weighted by alpha; AverageNotNull does the same but leaves
                    // cells with color 0 alone.
                    case GDRenderOperation.Average:
                        _compositionArgs->colorSource = _cellValues.color;
                        _compositionArgs->colorTarget = entities[x][y][z].Color;
                        _compositionArgs->factor = _cellValues.alpha;
                        entities[x][y][z].Color = averageColorsInPixelOp(_compositionArgs);
                        break;

                    case GDRenderOperation.AverageNotNull:
                        if (entities[x][y][z].Color != 0)
                        {
                            _compositionArgs->colorSource = _cellValues.color;
                            _compositionArgs->colorTarget = entities[x][y][z].Color;
                            _compositionArgs->factor = _cellValues.alpha;
                            entities[x][y][z].Color = averageColorsInPixelOp(_compositionArgs);
                        }
                        break;

                    // Add, And and Subtract combine source and target without an alpha factor;
                    // operations not listed here leave the color as it is.
                    case GDRenderOperation.Add:
                        _compositionArgs->colorSource = _cellValues.color;
                        _compositionArgs->colorTarget = entities[x][y][z].Color;
                        entities[x][y][z].Color = addColorToPixelOp(_compositionArgs);
                        break;

                    case GDRenderOperation.And:
                        _compositionArgs->colorSource = _cellValues.color;
                        _compositionArgs->colorTarget = entities[x][y][z].Color;
                        entities[x][y][z].Color = andColorToPixelOp(_compositionArgs);
                        break;

                    case GDRenderOperation.Subtract:
                        _compositionArgs->colorSource = _cellValues.color;
                        _compositionArgs->colorTarget = entities[x][y][z].Color;
                        entities[x][y][z].Color = subtractColorFromPixelOp(_compositionArgs);
                        break;
                }
            }
        }

        /// <summary>
        /// Choosing Light also stops alpha writes for this view; other operations leave that flag
        /// as it was.
        /// </summary>
        public GDRenderOperation RenderOperation
        {
            get
            {
                return renderOperation;
            }
            set
            {
                renderOperation = value;
                if (renderOperation == GDRenderOperation.Light)
                {
                    ShouldWriteAlpha = false;
                }
            }
        }

        /// <summary>
        /// Returns the field itself, so later CalculateBounds calls show through and edits by the
        /// caller change it.
        /// </summary>
        public Vector3[] GetBounds()
        {
            return bounds;
        }

        /// <summary>
        /// Bounds are the world positions of the first and last cell on each axis; for example,
        /// origin.X 6, spacing.X 1, start.X 0 and lengthX 10 give 6 and 15.
        /// </summary>
        protected void CalculateBounds()
        {
            GDVector3Int startPosition = brushModel.StartPosition;
            Vector3 minBounds = new Vector3(origin.X + spacing.X * startPosition.X, origin.Y + spacing.Y * startPosition.Y, origin.Z + spacing.Z * startPosition.Z);
            GDBrushData data = brushModel.BrushData;
            GDVector3Int endPosition = new GDVector3Int(startPosition.X + data.lengthX - 1, startPosition.Y + data.lengthY - 1, startPosition.Z + data.lengthZ - 1);
            Vector3 maxBounds = new Vector3(origin.X + spacing.X * endPosition.X, origin.Y + spacing.Y * endPosition.Y, origin.Z + spacing.Z * endPosition.Z);
            bounds[0] = minBounds;
            bounds[1] = maxBounds;
        }
    }
}
