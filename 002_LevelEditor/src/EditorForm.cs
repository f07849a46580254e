/*
 * Runs a level editor window that draws a Level through one XNA GraphicsDevice. The device is
 * bound to drawPanel, and the brush and entity preview panels reuse it by switching the viewport
 * and presenting to their own window handles. Mouse handlers on drawPanel branch on selectedTool,
 * which holds a toolbar button, a BrushPlaceTool or an Entity prototype, to pan, zoom, box-select,
 * drag the selection, grab physics bodies or place items. layerListBox holds the layer names in
 * the same order as level.Layers, so one SelectedIndex addresses both, and every reorder, add or
 * delete edits both lists together. Draw and Update are public and are not called anywhere in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Telveza.Application;
using Telveza.Gameplay;
using Telveza.Visual;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace LevelEditor
{
    public partial class EditorForm : Form
    {
        /// <summary>
        /// Prefix of the window caption. NewLevel and SetSavePath append a bracketed suffix
        /// straight after it with no space, and the designer code also reads it for the initial
        /// Text.
        /// </summary>
        private const string TITLE = "Level Editor";

        /*
         * Brush/Entity Selection
         */

        private string oldText;
        /// <summary>
        /// Brush catalog keyed first by brush type (the .brush file name up to its first dot) and
        /// then by brush name. The values are prototypes: placement always works on a clone, while
        /// the preview panel draws the prototype itself.
        /// </summary>
        private IDictionary<string, IDictionary<string, Brush>> brushes;
        /// <summary>
        /// Null while the level has never been saved or opened, and saveToolStripMenuItem_Click
        /// then routes to Save As.
        /// </summary>
        private string savePath;
        /// <summary>
        /// The level being edited. NewLevel and the Open handler replace it outright and then
        /// rebuild layerListBox to match.
        /// </summary>
        private Level level;
        /// <summary>
        /// Either one of the three toolbar buttons (compared by reference), a BrushPlaceTool, an
        /// Entity prototype, or null. Set only through ChangeTool, so the button check state and
        /// the cursor stay in step with it.
        /// </summary>
        private object selectedTool;
        /// <summary>
        /// Selected entities; brushes are stored here as well, since they are tested with "is
        /// Brush". This list runs in parallel with selectedStartPos: index i of one always belongs
        /// to index i of the other.
        /// </summary>
        private List<Entity> selectedItems = new List<Entity>();
        /// <summary>
        /// Position of selectedItems[i] when the current grab drag began. Each add or clear is done
        /// on both lists together, because the grab drag reads selectedStartPos[i] for every i in
        /// selectedItems.
        /// </summary>
        private List<Vector2> selectedStartPos = new List<Vector2>();
        /// <summary>
        /// Serialized copy produced by EditorClipboard.Store on copy or cut. Paste does nothing
        /// while it is still null, and each paste deserializes fresh objects from the same bytes.
        /// </summary>
        private byte[] clipboard;

        /*
         * Drag behavior
         */

        private bool dragging;
        /// <summary>
        /// Mouse-down point in panel pixels. The navigate tool moves it to the current point after
        /// each step, so panning adds up one small delta per move; every other tool keeps the
        /// original point.
        /// </summary>
        private Point dragStart;
        /// <summary>
        /// Screen-space box of the select tool, rebuilt from dragStart and the cursor on every
        /// mouse move.
        /// </summary>
        private Rectangle dragRect;

        // Joint used for physics simulation dragging
        private RevoluteJoint grabJoint;
        /// <summary>
        /// Static body placed at the cursor and linked by grabJoint to the grabbed body. Both are
        /// added to the active layer's PhysicsSim on grab and removed together on left mouse-up or
        /// when the mouse leaves the panel.
        /// </summary>
        private Body grabJointBody;

        /*
         * Drawing/rendering
         */

        private GraphicsDevice device;
        /// <summary>
        /// Loads assets from the Content folder, using ContentServiceProvider to reach the device.
        /// </summary>
        private ContentManager content;
        /// <summary>
        /// The back buffer is sized to the form's MaximumSize. That lets any panel's viewport fit
        /// inside it, because every panel is smaller than the form.
        /// </summary>
        private PresentationParameters presentParams;
        /// <summary>
        /// Single renderer shared by the main view and both preview panels.
        /// </summary>
        private Renderer renderer;
        /// <summary>
        /// View of the main panel. drawPanel_Resize rebuilds it for a new resolution and carries
        /// over its position and zoom.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Draws the grid and snaps dragged brushes. Its GridUnit also sets the offset applied by
        /// Duplicate.
        /// </summary>
        private GridGuide gridGuide;

        // Zoom behavior
        private bool zooming;
        /// <summary>
        /// Where the right button went down. Vertical distance from this point drives the zoom.
        /// </summary>
        private Point zoomStart;
        /// <summary>
        /// Base-2 logarithm of camera.Zoom at the right-button press. For example, a zoom of 4 is
        /// stored as 2, so each zoom step doubles or halves the view.
        /// </summary>
        private double initialZoom;

        /*
         * Entity Creation
         */

        private IDictionary<string, List<Type>> entities;

        /// <summary>
        /// Each step depends on the one before it, so the order here matters.
        /// </summary>
        public EditorForm()
        {
            // Creates drawPanel, whose Handle the device is bound to in InitializeXNA.
            InitializeComponent();
            // Creates the device, renderer and content manager that InitializeTelveza passes to
            // ApplicationMgr.
            InitializeXNA();
            // Loads the script assembly. SetupEntityPanel, called from InitializeUserInteraction,
            // later scans ApplicationMgr.Instance.Assemblies for entity types, so this must come
            // first.
            InitializeTelveza();
            // Also fills the brush and entity catalogs. Shader instantiation there goes through
            // ApplicationMgr, which InitializeTelveza has already set up.
            InitializeUserInteraction();
            // Setting the layer list selection inside NewLevel fires
            // layerListBox_SelectedValueChanged. At this point the selection is still empty, so
            // Deselect returns at once.
            NewLevel();
            // The camera starts at the resolution of drawPanel as the designer laid it out.
            camera = new Camera(new Resolution(drawPanel.Width, drawPanel.Height));
            gridGuide = new GridGuide();
        }

        /// <summary>
        /// Wires every event that the designer code does not already hook up, then builds both
        /// catalogs.
        /// </summary>
        private void InitializeUserInteraction()
        {
            /*
             * Menu/toolbox items
             */

            openLevelToolStripMenuItem.Click += new EventHandler(openLevelToolStripMenuItem_Click);
            saveToolStripMenuItem.Click += new EventHandler(saveToolStripMenuItem_Click);
            saveAsToolStripMenuItem.Click += new EventHandler(saveAsToolStripMenuItem_Click);
            exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);

            // All three tool buttons share one handler, so the clicked button object itself
            // becomes selectedTool. The mouse handlers then compare it by reference.
            navButton.Click += new EventHandler(SelectSender); 
            // The buttons carry no images of their own. Their Paint handlers draw a system cursor
            // onto them instead.
            navButton.Paint += new PaintEventHandler(navButton_Paint);
            grabButton.Click += new EventHandler(SelectSender);
            grabButton.Paint += new PaintEventHandler(grabButton_Paint);
            selectButton.Click += new EventHandler(SelectSender);
            selectButton.Paint += new PaintEventHandler(selectButton_Paint);

            brushPanel.Paint += new PaintEventHandler(brushPanel_Paint);
            entityPanel.Paint += new PaintEventHandler(entityPanel_Paint);

            /*
             * Mouse events
             */

            drawPanel.MouseMove += new MouseEventHandler(drawPanel_MouseMove);
            drawPanel.Resize += new EventHandler(drawPanel_Resize);
            drawPanel.MouseDown += new MouseEventHandler(drawPanel_MouseDown);
            drawPanel.MouseUp += new MouseEventHandler(drawPanel_MouseUp);
            drawPanel.MouseEnter += new EventHandler(drawPanel_MouseEnter);
            drawPanel.MouseLeave += new EventHandler(drawPanel_MouseLeave);
            drawPanel.Click += new EventHandler(drawPanel_Click);

            cutToolStripMenuItem.Click += new EventHandler(cutToolStripMenuItem_Click);
            copyToolStripMenuItem.Click += new EventHandler(copyToolStripMenuItem_Click);
            pasteToolStripMenuItem.Click += new EventHandler(pasteToolStripMenuItem_Click);
            duplicateToolStripMenuItem.Click += new EventHandler(duplicateToolStripMenuItem_Click);

            // The form receives key events before the focused control, so the Ctrl shortcuts and
            // Delete in EditorForm_KeyDown work whichever control has focus.
            KeyPreview = true;
            this.KeyDown += new KeyEventHandler(EditorForm_KeyDown);

            /*
             * Layer management
             */

            layerListBox.SelectedValueChanged += new EventHandler(layerListBox_SelectedValueChanged);
            // The Tint button opens the colour picker. The small panel beside it only displays the
            // chosen colour.
            layerTintButton.Click += new EventHandler(layerTintPanel_Click);

            /*
             * Hack for scroll behavior on listboxes
             */
            layerListBox.MouseMove += new MouseEventHandler(scrollPauseFix);
            // Moving the mouse over the layer list, the brush list or the entity class box resets
            // the Simulator through scrollPauseFix.
            brushBox.MouseMove += new MouseEventHandler(scrollPauseFix);
            entityClassBox.MouseMove += new MouseEventHandler(scrollPauseFix);

            /*
             * Custom initialization methods
             */

            SetupBrushPanel();
            SetupEntityPanel();
        }

        private void InitializeTelveza()
        {
            // Hands the XNA device, the content manager and the panel size to ApplicationMgr,
            // together with the Simulator's TARGET value.
            ApplicationMgr.Instance.Initialize(device, content, drawPanel.Width, drawPanel.Height, true, Simulator.TARGET);
            // Loads a script assembly by file name from the working directory. Its types then
            // become part of the assembly set that SetupEntityPanel scans.
            ApplicationMgr.Instance.LoadScriptAssembly("ForgottenSky.dll");
            ApplicationMgr.Instance.LoadUpdaters();
            ApplicationMgr.Instance.LoadContent();
        }

        private void scrollPauseFix(object sender, MouseEventArgs e)
        {
            // Resets the Simulator on every mouse move over the three lists that
            // InitializeUserInteraction attaches it to.
            Simulator.Reset();
        }

        private void InitializeXNA()
        {
            // Windowed device with no multisampling and a 24-bit depth, 8-bit stencil buffer.
            // Discard means the back buffer contents are not kept after Present.
            presentParams = new PresentationParameters();
            presentParams.IsFullScreen = false;
            presentParams.MultiSampleType = MultiSampleType.None;
            presentParams.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8;
            presentParams.EnableAutoDepthStencil = true;
            presentParams.SwapEffect = SwapEffect.Discard;
            // The designer sets MaximumSize to 1600 by 1200, so the back buffer has that size
            // however small the panels are.
            presentParams.BackBufferWidth = MaximumSize.Width;
            presentParams.BackBufferHeight = MaximumSize.Height;

            // The device uses drawPanel as its default window. The preview panels still receive
            // frames, because Present is called with their own handles.
            device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, drawPanel.Handle, presentParams);
            // The lost handler is empty. On reset, the grid resources are rebuilt.
            device.DeviceLost += new EventHandler(OnLostDevice);
            device.DeviceReset += new EventHandler(OnResetDevice);

            renderer = new Renderer(device);

            // The content manager asks its service provider for IGraphicsDeviceService, and
            // ContentServiceProvider answers with the device created just above.
            content = new ContentManager(new ContentServiceProvider(this));
            content.RootDirectory = @"Content\";

            // Called once by hand so that GridGuide is initialized at startup. The DeviceReset
            // subscription covers any later resets.
            OnResetDevice(device, new EventArgs());
        }

        /// <summary>
        /// Does nothing on device loss. All rebuilding happens in OnResetDevice.
        /// </summary>
        private void OnLostDevice(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-creates the grid's device resources through its static Initialize.
        /// </summary>
        private void OnResetDevice(object sender, EventArgs e)
        {
            GridGuide.Initialize(device, content);
        }

        /// <summary>
        /// Starts an empty level with a single layer named "Gameplay". The layer is added to both
        /// level.Layers and layerListBox, so index 0 refers to it in each.
        /// </summary>
        private void NewLevel()
        {
            // Gives a caption such as "Level Editor<Untitled Level>".
            this.Text = TITLE + "<Untitled Level>";
            // Clearing the path makes the next Save go through Save As.
            this.savePath = null;
            layerListBox.Items.Clear();

            level = new Level();
            level.Layers.Add(new Layer("Gameplay"));
            layerListBox.Items.Add("Gameplay");

            // Fires layerListBox_SelectedValueChanged, which clears the selection and loads the
            // layer's parallax and post-process state into the controls.
            layerListBox.SelectedIndex = 0;
            // Resets the Simulator after the level has been replaced.
            Simulator.Reset();
        }

        /// <summary>
        /// Keeps the path used by SaveLevel and shows it in the caption, for example "Level
        /// Editor&lt;C:\maps\a.level&gt;".
        /// </summary>
        private void SetSavePath(string path)
        {
            this.savePath = path;
            this.Text = TITLE + "<" + path + ">";
        }

        /// <summary>
        /// Renders one frame of the main view. The grid is drawn at the active layer's parallax,
        /// then every layer in list order: the active layer in full with name labels, tool preview
        /// and selection highlight, the others according to inactiveLayerView.
        /// </summary>
        public void Draw()
        {
            // The preview panels change the viewport on this same device, so it is set again at
            // the start of every frame.
            device.Viewport = ViewportForPanel(drawPanel);
            // Clears colour to coral, depth to 1 and stencil to 0.
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Coral, 1, 0);
            Layer activeLayer = null;

            if (layerListBox.SelectedIndex != -1)
            {
                activeLayer = level.Layers[layerListBox.SelectedIndex];
            }

            // When no layer is selected, the grid is drawn at parallax 1.
            float drawParallax = activeLayer == null ? 1.0f : activeLayer.Parallax;
            gridGuide.Draw(device, camera, drawParallax);

            // Layers are drawn in list order, so moving a layer up or down changes which one is
            // drawn later.
            foreach (Layer layer in level.Layers)
            {
                if (layer == activeLayer)
                {
                    /*
                     * Brushes
                     */

                    layer.Draw(renderer, camera, Color.White);

                    /*
                     * Non-brushes
                     */

                    renderer.BeginLayer(layer.PostProcess);

                    // Only non-brush entities get a name label, since brushes are not in this
                    // collection.
                    foreach (Entity entity in layer.NonBrushEntities)
                    {
                        // Each label sits 32 pixels above the entity's screen position at this
                        // layer's parallax.
                        Vector2 screenPos = camera.VirtualToScreen(entity.Position, layer.Parallax);
                        screenPos += new Vector2(0, -32);

                        // The name is drawn in black and then in yellow one pixel up and to the
                        // left, which gives it a dark shadow edge.
                        renderer.DrawText(entity.Name, Renderer.ArialFont, screenPos, true, Color.Black, false);
                        screenPos += new Vector2(-1, -1);
                        renderer.DrawText(entity.Name, Renderer.ArialFont, screenPos, true, Color.Yellow, false);
                    }

                    // Every BeginLayer in this method is closed by an EndLayer before the next one
                    // begins.
                    renderer.EndLayer();

                    // Draw receives no mouse event, so it reads the global cursor position and
                    // converts it into panel coordinates.
                    Point mousePos = drawPanel.PointToClient(Control.MousePosition);

                    // The tool preview is drawn only while the cursor is over the panel.
                    if (drawPanel.ClientRectangle.Contains(mousePos))
                    {
                        // Green and red tints at alpha 184 out of 255, so the preview stays partly
                        // see-through.
                        Color successColor = new Color((byte)128, (byte)255, (byte)128, (byte)184);
                        Color failColor = new Color((byte)255, (byte)128, (byte)128, (byte)184);

                        if (selectedTool is BrushPlaceTool)
                        {
                            BrushPlaceTool placeTool = selectedTool as BrushPlaceTool;
                            // The place tool picks between the success and fail colours itself.
                            placeTool.Draw(renderer, camera, layer.Parallax, successColor, failColor);
                        }
                        else if (selectedTool is Entity)
                        {
                            Entity selectedEntity = selectedTool as Entity;
                            // The entity prototype follows the cursor. drawPanel_Click copies this
                            // Position onto the new entity, so it lands where the preview was last
                            // drawn.
                            selectedEntity.Position = camera.ScreenToVirtual(PointToVector(mousePos), layer.Parallax);

                            renderer.BeginLayer(layer.PostProcess);
                            selectedEntity.Draw(renderer, camera, layer.Parallax, successColor);
                            renderer.EndLayer();
                        }
                    }

                    /*
                     * Selected items (non-brushes)
                     */

                    Color selectedColor = new Color((byte)128, (byte)128, (byte)255, (byte)184);

                    // The selection is drawn last on the active layer, so its blue tint covers the
                    // layer's own drawing.
                    renderer.BeginLayer(layer.PostProcess);

                    // Every selected item, brushes included, is drawn again in the blue selection
                    // colour.
                    foreach (object item in selectedItems)
                    {
                        if (item is Entity)
                        {
                            (item as Entity).Draw(renderer, camera, layer.Parallax, selectedColor);
                        }
                    }

                    renderer.EndLayer();
                }
                else if (inactiveLayerView.SelectedItem != null && !inactiveLayerView.SelectedItem.Equals("Hidden"))
                {
                    // Any non-Hidden choice other than Transparent, such as Visible, draws the
                    // inactive layer fully opaque. When nothing is chosen in inactiveLayerView,
                    // inactive layers are not drawn at all.
                    Color drawColor = new Color((byte)255, (byte)255, (byte)255, (byte)255);

                    if (inactiveLayerView.SelectedItem.Equals("Transparent"))
                    {
                        // Transparent halves the alpha to 128.
                        drawColor = new Color((byte)255, (byte)255, (byte)255, (byte)128);
                    }

                    // Inactive layers get the tinted layer draw only, with no labels, preview or
                    // selection.
                    layer.Draw(renderer, camera, drawColor);
                }
            }

            // Shows the top-left part of the back buffer, exactly the panel's size, in drawPanel's
            // window. This matches the viewport set at the start.
            device.Present(RectangleFromPanel(drawPanel), null, drawPanel.Handle);
        }

        /// <summary>
        /// Builds a new camera for the new panel size and keeps the old position and zoom, so the
        /// view does not jump.
        /// </summary>
        private void drawPanel_Resize(object sender, EventArgs e)
        {
            float oldZoom = camera.Zoom;
            camera = new Camera(camera.Position, new Resolution(drawPanel.Width, drawPanel.Height));
            camera.Zoom = oldZoom;
            drawPanel.Refresh();
        }

        /// <summary>
        /// Refreshes the panel on every move. It then updates the zoom, the active drag, or the
        /// hover preview of the brush tool.
        /// </summary>
        private void drawPanel_MouseMove(object sender, MouseEventArgs e)
        {
            drawPanel.Refresh();

            if (zooming)
            {
                // Every 50 pixels of vertical movement change the zoom exponent by 1, and moving
                // up zooms in. Example: starting at zoom 1 (exponent 0) and moving up 120 pixels
                // gives 0 + 2.4, which rounds to 2, so the zoom is 4.
                double zoomScalar = initialZoom - 0.02 * (e.Location.Y - zoomStart.Y);

                zoomScalar = Math.Round(zoomScalar);
                // The exponent is clamped to the range -4 to 3, so the zoom stays between 1/16 and
                // 8.
                zoomScalar = Math.Max(Math.Min(zoomScalar, 3), -4);

                camera.Zoom = (float)Math.Pow(2, zoomScalar);
            }

            if (dragging)
            {
                // Falls back to parallax 1 when no layer is selected.
                float parallax = 1;

                if (layerListBox.SelectedIndex != -1)
                {
                    parallax =level.Layers[layerListBox.SelectedIndex].Parallax;
                }

                // Panning needs a positive parallax because the delta is divided by it. Pan is
                // skipped on a layer whose parallax is 0.
                if (selectedTool == navButton && parallax > 0)
                {
                    Vector2 d0 = camera.ScreenToVirtual(PointToVector(dragStart), parallax);
                    Vector2 d1 = camera.ScreenToVirtual(PointToVector(e.Location), parallax);
                    // Start minus current moves the camera against the mouse motion, so the level
                    // follows the cursor.
                    Vector2 delta = d0 - d1;

                    // Divides by parallax to turn a layer-space delta into a camera delta.
                    // Example: a virtual delta of (10, 0) at parallax 0.5 moves the camera by (20,
                    // 0).
                    camera.Position += (delta / parallax);
                    // Starting the next step from here keeps each move to its own small delta.
                    dragStart = e.Location;
                }
                else if (selectedTool == grabButton && selectedItems.Count > 0)
                {
                    // This delta is measured from the unchanged dragStart, so items are placed
                    // relative to their start positions rather than nudged step by step.
                    Vector2 d0 = camera.ScreenToVirtual(PointToVector(dragStart), level.Layers[layerListBox.SelectedIndex].Parallax);
                    Vector2 d1 = camera.ScreenToVirtual(PointToVector(e.Location), level.Layers[layerListBox.SelectedIndex].Parallax);
                    Vector2 delta = d1 - d0;

                    // Only the first brush in the selection is snapped. Its snapped offset then
                    // replaces the delta for every item, so the whole selection keeps its layout.
                    // Example: a raw delta of (13, 0) that snaps the brush 16 units over becomes
                    // (16, 0) for all items.
                    for (int i = 0; i < selectedItems.Count; i++)
                    {
                        if (selectedItems[i] is Brush)
                        {
                            selectedItems[i].Position = selectedStartPos[i] + delta;
                            gridGuide.Snap(selectedItems[i] as Brush);
                            delta = selectedItems[i].Position - selectedStartPos[i];
                            break;
                        }
                    }

                    // Moves every selected item, brushes and other entities alike, from its
                    // recorded start position by the shared delta.
                    for (int i = 0; i < selectedItems.Count; i++)
                    {
                        Entity entity = selectedItems[i];
                        entity.Position = selectedStartPos[i] + delta;
                    }
                }
                else if (selectedTool == selectButton && layerListBox.SelectedIndex != -1)
                {
                    // Builds the box from any drag direction by taking the smaller corner and
                    // absolute sizes. Example: a drag from (50, 80) to (20, 100) gives X 20, Y 80,
                    // width 30, height 20.
                    dragRect = new Rectangle();
                    dragRect.X = Math.Min(dragStart.X, e.X);
                    dragRect.Y = Math.Min(dragStart.Y, e.Y);
                    dragRect.Width = Math.Abs(dragStart.X - e.X);
                    dragRect.Height = Math.Abs(dragStart.Y - e.Y);
                    // The selection is rebuilt from scratch on every move, so shrinking the box
                    // drops items again.
                    selectedItems.Clear();
                    selectedStartPos.Clear();
                    Layer layer = level.Layers[layerListBox.SelectedIndex];

                    // An item counts as inside when its position point falls in the box; its size
                    // is not considered. System.Drawing's Contains leaves out the right and bottom
                    // edges.
                    foreach (Entity entity in layer.NonBrushEntities)
                    {
                        Vector2 entityCoords = camera.VirtualToScreen(entity.Position, layer.Parallax);
                        if (dragRect.Contains(new Point((int)entityCoords.X, (int)entityCoords.Y))) 
                        { 
                            selectedItems.Add(entity);
                            selectedStartPos.Add(entity.Position);
                        }
                    }

                    // Brushes are added after the non-brush entities, and their start positions go
                    // into the parallel list at the same indices.
                    foreach (Entity entity in layer.Brushes)
                    {
                        Vector2 entityCoords = camera.VirtualToScreen(entity.Position, layer.Parallax);
                        if (dragRect.Contains(new Point((int)entityCoords.X, (int)entityCoords.Y)))
                        {
                            selectedItems.Add(entity);
                            selectedStartPos.Add(entity.Position);
                        }
                    }
                }
                // If we're dragging on the draw panel and we have a grab joint going, 
                // use it to move grabbed objects around
                else if (selectedTool == grabButton && grabJoint != null)
                {
                    // Moves the static body to the cursor. The joint ties the grabbed body to it
                    // inside the layer's physics simulation.
                    grabJointBody.Position = camera.ScreenToVirtual(new Vector2(e.X, e.Y),
                        level.Layers[layerListBox.SelectedIndex].Parallax);
                }
                else if (selectedTool is BrushPlaceTool && layerListBox.SelectedIndex != -1)
                {
                    // While dragging, the place tool covers the span between the press point and
                    // the cursor in the active layer's space.
                    BrushPlaceTool tool = selectedTool as BrushPlaceTool;
                    Layer layer = level.Layers[layerListBox.SelectedIndex];
                    Vector2 d0 = camera.ScreenToVirtual(PointToVector(dragStart), layer.Parallax);
                    Vector2 d1 = camera.ScreenToVirtual(PointToVector(e.Location), layer.Parallax);
                    tool.SetRange(gridGuide, layer, d0, d1);
                }
            }
            else if (selectedTool is BrushPlaceTool && layerListBox.SelectedIndex != -1)
            {
                // Without a drag, the place tool only follows the cursor, so the preview shows
                // where a click would put the brush.
                BrushPlaceTool tool = selectedTool as BrushPlaceTool;
                Layer layer = level.Layers[layerListBox.SelectedIndex];
                Vector2 d0 = camera.ScreenToVirtual(PointToVector(e.Location), layer.Parallax);
                tool.SetLocation(gridGuide, layer, d0);
            }
        }

        /// <summary>
        /// Ends any drag when the cursor leaves the panel and takes the grab joint and its body out
        /// of the simulation. This keeps the grabbed object from staying pinned to its last
        /// position. Zooming is not ended here.
        /// </summary>
        private void drawPanel_MouseLeave(object sender, EventArgs e)
        {
            dragging = false;

            if (grabJoint != null)
            {
                level.Layers[layerListBox.SelectedIndex].PhysicsSim.Remove(grabJoint);
                level.Layers[layerListBox.SelectedIndex].PhysicsSim.Remove(grabJointBody);
                grabJoint = null;
                grabJointBody = null;
            }
        }

        private void drawPanel_MouseEnter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Right-button release ends zooming. Left-button release commits the placement or grab
        /// that the matching MouseDown started.
        /// </summary>
        private void drawPanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                zooming = false;
                // Pairs with Cursor.Hide in drawPanel_MouseDown.
                Cursor.Show();
            }

            if (e.Button == MouseButtons.Left)
            {
                if (selectedTool is BrushPlaceTool && layerListBox.SelectedIndex != -1)
                {
                    BrushPlaceTool tool = selectedTool as BrushPlaceTool;
                    // The place tool adds its brushes to the active layer when the button is
                    // released.
                    tool.AddToLayer(level.Layers[layerListBox.SelectedIndex]);
                }

                if (selectedTool == grabButton && grabJoint != null)
                {
                    // Takes the grab joint and its body out of the simulation, which releases the
                    // grabbed object.
                    level.Layers[layerListBox.SelectedIndex].PhysicsSim.Remove(grabJoint);
                    level.Layers[layerListBox.SelectedIndex].PhysicsSim.Remove(grabJointBody);
                    grabJoint = null;
                    grabJointBody = null;
                }

                if (selectedTool == grabButton && selectedItems.Count > 0)
                {
                    for (int i = 0; i < selectedItems.Count; i++)
                    {
                        // MouseDown took the selection out of the layer for the drag. Here it is
                        // added back at its new positions, and those positions become the start
                        // for the next drag.
                        level.Layers[layerListBox.SelectedIndex].AddEntity(selectedItems[i]);
                        selectedStartPos[i] = selectedItems[i].Position;
                    }
                }

                dragging = false;
            }
        }

        private void drawPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // A click on the level takes the keys back from a combo box typed in before.
            drawPanel.Focus();

            if (e.Button == MouseButtons.Right)
            {
                // The camera re-centres on the clicked point before zooming starts, so the zoom
                // pivots about that point. The cursor is hidden until the right button is
                // released.
                zooming = true;
                zoomStart = e.Location;
                initialZoom = Math.Log(camera.Zoom, 2);
                float parallax = (layerListBox.SelectedIndex != -1 ? level.Layers[layerListBox.SelectedIndex].Parallax : 1);
                camera.Position = camera.ScreenToVirtual(PointToVector(e.Location), parallax);
                Cursor.Hide();
            }

            if (e.Button == MouseButtons.Left)
            {
                // Drag state is set only for these four tools. An Entity prototype places through
                // drawPanel_Click instead.
                if (selectedTool == navButton || selectedTool == selectButton ||
                    selectedTool == grabButton || selectedTool is BrushPlaceTool)
                {
                    dragging = true;
                    dragStart = e.Location;

                    if (selectedTool == selectButton)
                    {
                        // Deselect runs before a new box starts. It also removes unselected
                        // brushes that overlap the selected brushes.
                        Deselect();
                    }

                    if (selectedTool == grabButton)
                    {
                        for (int i = 0; i < selectedItems.Count; i++)
                        {
                            // Takes each selected item out of the layer for the duration of the
                            // drag and records where it started. drawPanel_MouseUp adds them back.
                            level.Layers[layerListBox.SelectedIndex].RemoveEntity(selectedItems[i]);
                            selectedStartPos[i] = selectedItems[i].Position;
                        }
                    }
                }

                // If we're clicking on the draw panel and using the grab tool,
                // grab the first grabbable item we see and create a grab joint.
                if (selectedTool == grabButton && selectedItems.Count == 0 && layerListBox.SelectedIndex != -1)
                {
                    // Converts the click into the active layer's virtual space at that layer's
                    // parallax.
                    Vector2 clickLocation = camera.ScreenToVirtual(new Vector2(e.X, e.Y),
                        level.Layers[layerListBox.SelectedIndex].Parallax);
                    foreach (IGrabbable grabbable in
                        level.Layers[layerListBox.SelectedIndex].Grabbables)
                    {
                        if (grabbable.GrabBody != null)
                        {
                            // Turns the click into the body's local frame before testing it
                            // against the body's geometry.
                            Vector2 grabLocation = grabbable.GrabBody.GetLocalPosition(clickLocation);
                            Feature feature;
                            if (grabbable.GrabGeom.Intersect(ref grabLocation, out feature))
                            {
                                // The first grabbable hit wins. A static body is placed at the
                                // click, and a revolute joint anchored there links it to the
                                // grabbed body.
                                grabJointBody = BodyFactory.Instance.CreateBody(1.0f, 1.0f);
                                grabJointBody.IsStatic = true;
                                grabJointBody.Position = clickLocation;
                                grabJoint = new RevoluteJoint();
                                grabJoint.Body1 = grabJointBody;
                                grabJoint.Body2 = grabbable.GrabBody;
                                grabJoint.SetInitialAnchor(clickLocation);
                                level.Layers[layerListBox.SelectedIndex].PhysicsSim.Add(grabJoint);
                                level.Layers[layerListBox.SelectedIndex].PhysicsSim.Add(grabJointBody);
                                break;
                            }
                        }
                    }
                }
                else if (selectedTool is BrushPlaceTool && layerListBox.SelectedIndex != -1)
                {
                    BrushPlaceTool tool = selectedTool as BrushPlaceTool;
                    Layer layer = level.Layers[layerListBox.SelectedIndex];
                    Vector2 dragPoint = camera.ScreenToVirtual(PointToVector(dragStart), layer.Parallax);
                    // Start and end are the same point until the mouse moves.
                    tool.SetRange(gridGuide, layer, dragPoint, dragPoint);
                }
            }
        }

        /// <summary>
        /// Places the current tool's item on the selected layer. A Brush tool adds a clone of
        /// itself; an Entity prototype adds a new instance of the same type.
        /// </summary>
        private void drawPanel_Click(object sender, EventArgs e)
        {
            if (selectedTool is Brush)
            {
                if (layerListBox.SelectedIndex == -1)
                {
                    MessageBox.Show("Cannot place brush, no layer selected!",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // Finds the layer by its displayed name. This relies on layer names being unique,
                // which the new and rename handlers check.
                Layer layer = level.GetLayer(layerListBox.SelectedItem as string);
                Brush brush = (selectedTool as Brush).Clone() as Brush;
                layer.AddEntity(brush);
            }
            else if (selectedTool is Entity)
            {
                if (layerListBox.SelectedIndex == -1)
                {
                    MessageBox.Show("Cannot place entity, no layer selected!",
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                Layer layer = level.GetLayer(layerListBox.SelectedItem as string);
                Entity prototype = selectedTool as Entity;
                // Builds the new entity with its public parameterless constructor, so every
                // placeable entity type must have one.
                var constructor = prototype.GetType().GetConstructor(Type.EmptyTypes);
                Entity newEntity = (Entity)constructor.Invoke(null);
                // Copies the pose that Draw last gave the prototype at the cursor.
                newEntity.Position = prototype.Position;
                newEntity.Rotation = prototype.Rotation;
                // Picks a random name and makes it unique within the layer.
                newEntity.Name = GetUniqueName(RandomNames.GetRandomName(), layer);
                layer.AddEntity(newEntity);
            }
        }

        private void grabButton_Paint(object sender, PaintEventArgs e)
        {
            // Draws the hand cursor as the button icon, matching the cursor SelectTool sets for
            // this tool.
            Cursors.Hand.Draw(e.Graphics, new Rectangle(7, 5, 32, 32));
        }

        private void selectButton_Paint(object sender, PaintEventArgs e)
        {
            // The arrow cursor is drawn 3 pixels higher than the button's top edge.
            Cursors.Arrow.Draw(e.Graphics, new Rectangle(0, -3, 32, 32));
        }

        private void navButton_Paint(object sender, PaintEventArgs e)
        {
            // Uses the same pan cursor that SelectTool sets on drawPanel for the navigate tool.
            Cursors.NoMove2D.Draw(e.Graphics, new Rectangle(0, 0, 32, 32));
        }

        /// <summary>
        /// Adds fresh copies from the clipboard to the active layer at their stored positions and
        /// makes them the new selection. Pasting twice stacks two sets of copies.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (clipboard != null)
            {
                // Clears the earlier selection first, so only the pasted items end up selected.
                Deselect();

                foreach (Entity entity in EditorClipboard.Read(clipboard))
                {
                    level.Layers[layerListBox.SelectedIndex].AddEntity(entity);
                    selectedItems.Add(entity);
                    selectedStartPos.Add(entity.Position);

                    if (!(entity is Brush))
                    {
                        // Non-brush names get " Copy" and are made unique. Example: "Crate"
                        // becomes "Crate Copy", or "Crate Copy 1" if that name is taken.
                        entity.Name = GetUniqueName(entity.Name + " Copy", level.Layers[layerListBox.SelectedIndex]);
                    }
                }
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Stores the selection as bytes, so later edits to the originals do not change what a
            // paste brings back.
            clipboard = EditorClipboard.Store(selectedItems);
        }

        /// <summary>
        /// Copies the selection through a private byte round trip, so the clipboard is left
        /// untouched.
        /// </summary>
        private void duplicateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            byte[] items = EditorClipboard.Store(selectedItems);
            List<Entity> copies = EditorClipboard.Read(items);
            Deselect();

            foreach (Entity entity in copies)
            {
                // Each copy moves one grid unit along X and one grid unit in the negative Y
                // direction, so it is not drawn exactly on top of its original.
                entity.Position += new Vector2(gridGuide.GridUnit, -gridGuide.GridUnit);
                level.Layers[layerListBox.SelectedIndex].AddEntity(entity);
                selectedItems.Add(entity);
                selectedStartPos.Add(entity.Position);

                if (!(entity is Brush))
                {
                    entity.Name = GetUniqueName(entity.Name + " Copy", level.Layers[layerListBox.SelectedIndex]);
                }
            }
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Stores the selection, then removes it from the active layer. The lists are cleared
            // without Deselect, so no overlap removal happens.
            clipboard = EditorClipboard.Store(selectedItems);

            foreach (Entity entity in selectedItems)
            {
                level.Layers[layerListBox.SelectedIndex].RemoveEntity(entity);
            }

            selectedItems.Clear();
            selectedStartPos.Clear();
        }

        /*
         * Brush Panel Initialization
         */

        private void SetupBrushPanel()
        {
            // Looks for .brush files under BrushPrototypes, including subfolders. Each file forms
            // one brush type.
            string[] brushLocations = System.IO.Directory.GetFiles(@"BrushPrototypes/", "*.brush", System.IO.SearchOption.AllDirectories);
            brushes = new Dictionary<string, IDictionary<string, Brush>>();

            foreach (string file in brushLocations)
            {
                // The type name is the file name up to its first dot. Example:
                // "BrushPrototypes\Cave.tiles.brush" gives "Cave".
                string brushType = file.Substring(file.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                brushType = brushType.Substring(0, brushType.IndexOf('.'));

                brushTypeBox.Items.Add(brushType);
                brushes[brushType] = new Dictionary<string, Brush>();

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(file);

                // Each child element of the root describes one brush. Its own child elements are
                // fields matched by tag name; unknown tags are ignored, and missing ones keep the
                // defaults declared below.
                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    System.Xml.XmlElement element = node as System.Xml.XmlElement;

                    if (element != null)
                    {
                        string brushName = null, texture = null, shaderType = null;
                        int sizeX = 0, sizeY = 0;
                        float fps = 0;
                        int startFrame = 0, numFrames = 0;
                        int collisionType = 0;
                        bool canAttachRope = true;
                        float friction = 0;
                        bool collapsing = false;
                        bool deadly = false;

                        foreach (System.Xml.XmlNode childNode in element.ChildNodes)
                        {
                            System.Xml.XmlElement childElement = childNode as System.Xml.XmlElement;

                            if (childElement != null)
                            {
                                if (childElement.Name.Equals("name"))
                                {
                                    brushName = childElement.InnerXml;
                                }
                                else if (childElement.Name.Equals("texture"))
                                {
                                    texture = childElement.InnerXml;
                                }
                                else if (childElement.Name.Equals("frameSizeX"))
                                {
                                    sizeX = int.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("frameSizeY"))
                                {
                                    sizeY = int.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("animationFramerate"))
                                {
                                    // Floats are parsed with the invariant culture, so "0.5" reads
                                    // the same in every locale. Integers use the current culture.
                                    fps = float.Parse(childElement.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else if (childElement.Name.Equals("startFrame"))
                                {
                                    startFrame = int.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("numFrames"))
                                {
                                    numFrames = int.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("collisionType"))
                                {
                                    collisionType = int.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("ropeAttachable"))
                                {
                                    canAttachRope = bool.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("friction"))
                                {
                                    friction = float.Parse(childElement.InnerXml, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else if (childElement.Name.Equals("shaderType"))
                                {
                                    shaderType = childElement.InnerXml;
                                }
                                else if (childElement.Name.Equals("collapsing"))
                                {
                                    collapsing = bool.Parse(childElement.InnerXml);
                                }
                                else if (childElement.Name.Equals("deadly"))
                                {
                                    deadly = bool.Parse(childElement.InnerXml);
                                }
                            }
                        }

                        // A brush needs a name and at least one of texture or shaderType.
                        // Otherwise the whole setup throws, and the form's constructor fails with
                        // it.
                        if (brushName == null || (shaderType == null && texture == null))
                        {
                            throw new Exception("Malformed brush data in '" + file + "'");
                        }

                        // Without a shader the entry becomes a CollapsingBrush or a plain Brush,
                        // depending on the collapsing flag. With a shader it becomes a
                        // ShadedBrush, and collapsing is not used.
                        if (shaderType == null)
                        {
                            if (collapsing)
                            {
                                // A later brush with the same name in the same type replaces the
                                // earlier one.
                                brushes[brushType][brushName] = new CollapsingBrush(texture, sizeX, sizeY, fps, startFrame, numFrames, (Brush.CollisionType)collisionType, canAttachRope, friction);                                
                            }
                            else
                            {
                                brushes[brushType][brushName] = new Brush(texture, sizeX, sizeY, fps, startFrame, numFrames, (Brush.CollisionType)collisionType, canAttachRope, friction);
                            }
                        }
                        else
                        {
                            ShadedBrush brush = new ShadedBrush(texture, sizeX, sizeY, fps, startFrame, numFrames, (Brush.CollisionType)collisionType, canAttachRope, friction);
                            // Creates the shader by class name through ApplicationMgr. The result
                            // is null when the created object is not a Shader.
                            brush.Shader = ApplicationMgr.Instance.Instantiate(shaderType, null) as Shader;
                            brushes[brushType][brushName] = brush;
                        }

                        // The deadly flag is applied after construction, whichever class was
                        // chosen.
                        brushes[brushType][brushName].Deadly = deadly;
                    }
                }
            }

            // Handlers are attached after the catalog is filled.
            brushTypeBox.TextChanged += new EventHandler(brushTypeBox_TextChanged);
            brushTypeBox.SelectedIndexChanged += new EventHandler(brushTypeBox_SelectedIndexChanged);
            // Selecting index 0 fills brushBox through brushTypeBox_SelectedIndexChanged. This
            // needs at least one brush file.
            brushTypeBox.SelectedIndex = 0;
            // Attached after the initial fill, so startup does not select a brush tool.
            brushBox.SelectedIndexChanged += new EventHandler(brushBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Rejects typed text that is not a known brush type by putting back the last valid text. A
        /// valid entry is remembered for the next time.
        /// </summary>
        private void brushTypeBox_TextChanged(object sender, EventArgs e)
        {
            if (brushTypeBox.Text == null || !(brushes.ContainsKey(brushTypeBox.Text)))
            {
                if (oldText != null && brushes.ContainsKey(oldText))
                {
                    // Setting Text here raises TextChanged again. That second call sees a valid
                    // name and simply stores it.
                    brushTypeBox.Text = oldText;
                    return;
                }
            }

            oldText = brushTypeBox.Text;
        }

        /// <summary>
        /// Lists the brush names of the chosen type in dictionary order, then selects the first
        /// one.
        /// </summary>
        private void brushTypeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selection = (string)brushTypeBox.SelectedItem;
            brushBox.Items.Clear();

            foreach (string brushName in brushes[selection].Keys)
            {
                brushBox.Items.Add(brushName);
            }

            // This fires brushBox_SelectedIndexChanged, which makes the first brush the current
            // tool.
            brushBox.SelectedIndex = 0;
            brushBox.Refresh();
            brushPanel.Refresh();
        }

        /// <summary>
        /// Turns the chosen catalog entry into the placement tool. With no valid selection, the
        /// tool is cleared instead.
        /// </summary>
        private void brushBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            brushPanel.Refresh();
            string category = (string)brushTypeBox.SelectedItem;
            string brushName = (string)brushBox.SelectedItem;

            if (category != null && brushes.ContainsKey(category) && brushName != null && brushes[category].ContainsKey(brushName))
            {
                // Clones the prototype, so placing brushes never changes the catalog entry.
                Brush brush = (Brush)brushes[category][brushName].Clone();
                ChangeTool(new BrushPlaceTool(brush));
            }
            else
            {
                ChangeTool(null);
            }
        }

        /// <summary>
        /// Renders the chosen brush prototype into brushPanel using the shared device, centred and
        /// at zoom 4.
        /// </summary>
        private void brushPanel_Paint(object sender, PaintEventArgs e)
        {
            device.Viewport = ViewportForPanel(brushPanel);
            // The clear colour comes from the Brush tab's background, so the preview blends into
            // the page.
            System.Drawing.Color c = brushPage.BackColor;
            device.Clear(new Color(c.R, c.G, c.B));

            string category = (string)brushTypeBox.SelectedItem;
            string brushName = (string)brushBox.SelectedItem;

            if (category != null && brushes.ContainsKey(category) && brushName != null && brushes[category].ContainsKey(brushName))
            {
                Brush brushObj = brushes[category][brushName];

                Camera brushCamera = new Camera(new Resolution(brushPanel.Width, brushPanel.Height));
                brushCamera.Position = Vector2.Zero;
                brushCamera.Zoom = 4;

                renderer.BeginLayer(true);
                brushObj.Draw(renderer, brushCamera, 1.0f, new Color(255, 255, 255));
                renderer.EndLayer();
            }

            // Like the main view, this presents the top-left region of the panel's size into the
            // panel's own window.
            device.Present(RectangleFromPanel(brushPanel), null, brushPanel.Handle);
        }

        /*
         * File menu
         */

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the tool first, so toolbar buttons are unchecked and the cursor goes back to
            // the crosshair.
            ChangeTool(null);
            NewLevel();
        }

        private void openLevelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the tool first, as New does.
            ChangeTool(null);
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Multiselect = false;
            dialog.RestoreDirectory = true;
            dialog.Title = "Open Level";
            dialog.Filter = "Level files (*.level)|*.level";
            DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(dialog.FileName))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // A level file may come from anyone, so only level types are built from it.
                    formatter.Binder = new Telveza.Utilities.LevelBinder();
                    // Replaces the level only after the file has been read without an exception.
                    level = (Level)formatter.Deserialize(stream);
                }

                SetSavePath(dialog.FileName);
                // Rebuilds the list in level order so the indices match level.Layers again.
                layerListBox.Items.Clear();

                foreach (Layer layer in level.Layers)
                {
                    layerListBox.Items.Add(layer.Name);
                }

                // Selects the first layer, which needs the file to contain at least one. This also
                // fires the layer selection handler.
                layerListBox.SelectedIndex = 0;
                Simulator.Reset();
            }
        }

        /// <summary>
        /// Writes the whole level to savePath with binary serialization. File.Create overwrites any
        /// existing file.
        /// </summary>
        private void SaveLevel()
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (System.IO.Stream stream = System.IO.File.Create(savePath))
            {
                formatter.Serialize(stream, level);
            }
            Simulator.Reset();
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeTool(null);

            // An untitled level goes through Save As, and a cancelled dialog leaves it untitled.
            if (savePath == null)
            {
                saveAsToolStripMenuItem_Click(sender, e);
            }
            else
            {
                SaveLevel();
            }
            Simulator.Reset();
        }

        /// <summary>
        /// Sets the path and saves only when the dialog returns OK. Cancelling keeps the earlier
        /// path.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeTool(null);

            SaveFileDialog dialog = new SaveFileDialog();
            
            dialog.Filter = "Level files (*.level)|*.level";
            dialog.Title = "Save As";
            dialog.RestoreDirectory = true;

            DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                SetSavePath(dialog.FileName);
                SaveLevel();
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clears the tool before closing the form.
            ChangeTool(null);
            Close();
        }

        /*
         * Layer menu
         */

        private void layerTintPanel_Click(object sender, EventArgs e)
        {
            // Cancelling the colour picker changes nothing.
            ColorDialog dialog = new ColorDialog();

            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            System.Drawing.Color selectedColor = dialog.Color;
            layerTintPanel.BackColor = selectedColor;
            // Copies the four channels into an XNA colour and stores it as the selected layer's
            // Tint.
            Microsoft.Xna.Framework.Graphics.Color xnaColor = new Microsoft.Xna.Framework.Graphics.Color(
                selectedColor.R, selectedColor.G, selectedColor.B, selectedColor.A);

            level.Layers[layerListBox.SelectedIndex].Tint = xnaColor;
            Simulator.Reset();
        }

        /// <summary>
        /// Asks for a name, rejects one already in the list, and appends the new layer at the end
        /// of both lists so the indices stay aligned.
        /// </summary>
        private void newLayerButton_Click(object sender, EventArgs e)
        {
            TextInputDialog dialog = new TextInputDialog("New Layer", "Layer name:");

            if (DialogResult.OK == dialog.ShowDialog())
            {
                if (layerListBox.Items.Contains(dialog.InputText))
                {
                    MessageBox.Show("A layer with that name already exists", "Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // After the warning, the same dialog opens again until a new name is entered
                    // or the user cancels.
                    newLayerButton_Click(sender, e);
                    return;
                }
                layerListBox.Items.Add(dialog.InputText);
                level.Layers.Add(new Layer(dialog.InputText));
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the selected layer from the level and the list.
        /// drawPanel is refreshed either way.
        /// </summary>
        private void deleteLayerButton_Click(object sender, EventArgs e)
        {
            if (layerListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a layer to delete", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (DialogResult.OK == MessageBox.Show("Are you sure you want to delete layer '" + layerListBox.SelectedItem + "'?", "Delete Layer", MessageBoxButtons.OKCancel))
            {
                // The level is updated first because both lines read layerListBox.SelectedIndex,
                // and removing the list item changes it.
                level.Layers.RemoveAt(layerListBox.SelectedIndex);
                layerListBox.Items.RemoveAt(layerListBox.SelectedIndex);
            }

            drawPanel.Refresh();
        }

        /// <summary>
        /// Opens the dialog filled with the current name and renames the layer in the level and the
        /// list. Names already in the list are refused.
        /// </summary>
        private void renameLayerButton_Click(object sender, EventArgs e)
        {
            if (layerListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a layer to rename", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TextInputDialog dialog = new TextInputDialog("Rename Layer", "Layer name:");
            dialog.InputText = layerListBox.SelectedItem as string;

            if (DialogResult.OK == dialog.ShowDialog())
            {
                if (layerListBox.Items.Contains(dialog.InputText))
                {
                    MessageBox.Show("A layer with that name already exists", "Error",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    renameLayerButton_Click(sender, e);
                    return;
                }
                // Looks up the layer by its old name before the list text changes.
                level.GetLayer(layerListBox.SelectedItem as string).Name = dialog.InputText;
                layerListBox.Items[layerListBox.SelectedIndex] = dialog.InputText;
            }
        }

        /// <summary>
        /// Swaps the selected layer with the one above it in both the level and the list, then
        /// selects it again at its new index. Nothing happens at the top.
        /// </summary>
        private void moveLayerUpButton_Click(object sender, EventArgs e)
        {
            if (layerListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a layer to move", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (layerListBox.SelectedIndex == 0)
            {
                return;
            }

            object selection = layerListBox.SelectedItem;
            int index = layerListBox.SelectedIndex;
            Layer layer = level.Layers[index];

            level.Layers.RemoveAt(index);
            level.Layers.Insert(index - 1, layer);

            layerListBox.Items.RemoveAt(index);
            layerListBox.Items.Insert(index - 1, selection);
            // Reselecting fires layerListBox_SelectedValueChanged, which clears the selection.
            layerListBox.SelectedIndex = index - 1;

            drawPanel.Refresh();
        }

        /// <summary>
        /// Mirror of the Move Up handler. It swaps with the layer below and does nothing at the
        /// bottom.
        /// </summary>
        private void moveLayerDownButton_Click(object sender, EventArgs e)
        {
            if (layerListBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a layer to move", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (layerListBox.SelectedIndex == layerListBox.Items.Count - 1)
            {
                return;
            }

            object selection = layerListBox.SelectedItem;
            int index = layerListBox.SelectedIndex;
            Layer layer = level.Layers[index];

            level.Layers.RemoveAt(index);
            level.Layers.Insert(index + 1, layer);

            layerListBox.Items.RemoveAt(index);
            layerListBox.Items.Insert(index + 1, selection);
            layerListBox.SelectedIndex = index + 1;

            drawPanel.Refresh();
        }

        /// <summary>
        /// Clears the selection and greys out the layer controls. If a layer is selected, the
        /// controls are loaded from it and enabled again.
        /// </summary>
        private void layerListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            Deselect();
            drawPanel.Refresh();

            parallaxSlider.Enabled = false;
            postProcessCheck.Enabled = false;
            layerTintPanel.Enabled = false;

            if (layerListBox.SelectedIndex != -1)
            {
                Layer layer = level.Layers[layerListBox.SelectedIndex];
                // The slider runs from 0 to 20 in steps of a tenth of parallax, so 1.5 becomes 15.
                // The cast truncates, so 0.55 becomes 5.
                parallaxSlider.Value = (int)(layer.Parallax * 10);
                parallaxSlider.Enabled = true;
                postProcessCheck.Checked = layer.PostProcess;
                postProcessCheck.Enabled = true;
                // The tint panel shows the layer's tint in full ARGB.
                layerTintPanel.BackColor = System.Drawing.Color.FromArgb(layer.Tint.A, layer.Tint.R, layer.Tint.G, layer.Tint.B);
            }
        }

        /// <summary>
        /// Example: a slider value of 15 stores parallax 1.5. The labels 0, 1 and 2 mark the ends
        /// and middle of this range.
        /// </summary>
        private void parallaxSlider_Scroll(object sender, EventArgs e)
        {
            level.Layers[layerListBox.SelectedIndex].Parallax = parallaxSlider.Value / 10.0f;
        }

        /// <summary>
        /// Writes the check box state to the selected layer.
        /// </summary>
        private void postProcessCheck_CheckedChanged(object sender, EventArgs e)
        {
            level.Layers[layerListBox.SelectedIndex].PostProcess = postProcessCheck.Checked;
        }

        /*
         * Entity Panel Initialization
         */

        private void SetupEntityPanel()
        {
            // Groups entity types by EntityGroup name for the two entity lists.
            entities = new Dictionary<string, List<Type>>();

            // Takes every concrete Entity subclass that carries an EntityGroup attribute. A type
            // with several such attributes is listed under each of its groups.
            foreach (System.Reflection.Assembly assembly in ApplicationMgr.Instance.Assemblies)
            {
                foreach (Type t in assembly.GetTypes())
                {
                    if (t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract)
                    {
                        foreach (Attribute a in t.GetCustomAttributes(false))
                        {
                            if (a is EntityGroup)
                            {
                                EntityGroup group = a as EntityGroup;
                                AddEntityPrototype(group.GroupName, t);
                            }
                        }
                    }
                }
            }

            // Groups appear in dictionary order.
            foreach (string entityClass in entities.Keys)
            {
                entityClassBox.Items.Add(entityClass);
            }

            entityClassBox.SelectedIndexChanged += new EventHandler(entityClassBox_SelectedIndexChanged);
            // Fills entityTypeBox before its handler is attached, so startup does not select an
            // entity tool. This needs at least one group.
            entityClassBox.SelectedIndex = 0;
            entityTypeBox.SelectedIndexChanged += new EventHandler(entityTypeBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Lists the group's type names in discovery order. Position i in entityTypeBox is position
        /// i in the group's list, which the type and paint handlers rely on.
        /// </summary>
        private void entityClassBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            entityTypeBox.Items.Clear();
            string selection = entityClassBox.SelectedItem as string;
            List<Type> entityTypes = entities[selection];

            foreach (Type t in entityTypes)
            {
                entityTypeBox.Items.Add(t.Name);
            }

            if (entityTypeBox.Items.Count > 0)
            {
                entityTypeBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Makes a fresh instance of the chosen type the current tool. Draw moves that instance to
        /// the cursor as a placement preview.
        /// </summary>
        private void entityTypeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            entityPanel.Refresh();

            if (entityTypeBox.SelectedIndex < 0)
            {
                return;
            }

            Type entityType = entities[entityClassBox.SelectedItem as string][entityTypeBox.SelectedIndex];
            ChangeTool(CreateEntity(entityType));
        }

        /// <summary>
        /// Creates the group's list the first time the group name is seen.
        /// </summary>
        private void AddEntityPrototype(string entityClass, Type entityType)
        {
            if (!entities.ContainsKey(entityClass))
            {
                entities[entityClass] = new List<Type>();
            }

            entities[entityClass].Add(entityType);
        }

        /// <summary>
        /// Requires a public parameterless constructor on the type.
        /// </summary>
        private Entity CreateEntity(Type entityType)
        {
            var constructor = entityType.GetConstructor(Type.EmptyTypes);
            return (Entity)constructor.Invoke(null);
        }

        /// <summary>
        /// Builds a throwaway instance of the chosen type on every paint and draws it at the origin
        /// at zoom 4.
        /// </summary>
        private void entityPanel_Paint(object sender, PaintEventArgs e)
        {
            device.Viewport = ViewportForPanel(entityPanel);
            System.Drawing.Color c = brushPage.BackColor;
            device.Clear(new Color(c.R, c.G, c.B));

            if (entityClassBox.SelectedIndex >= 0 && entityTypeBox.SelectedIndex >= 0)
            {
                Type selection = entities[entityClassBox.SelectedItem as string][entityTypeBox.SelectedIndex];
                Entity entity = CreateEntity(selection);
                entity.Position = Vector2.Zero;

                Camera boxCamera = new Camera(new Resolution(entityPanel.Width, entityPanel.Height));
                boxCamera.Position = Vector2.Zero;
                boxCamera.Zoom = 4;

                renderer.BeginLayer(true);
                entity.Draw(renderer, boxCamera, 1.0f, new Color(255, 255, 255));
                renderer.EndLayer();
            }

            device.Present(RectangleFromPanel(entityPanel), null, entityPanel.Handle);
        }

        /// <summary>
        /// Opens the edit dialog for exactly one selected non-brush entity, passing it the active
        /// layer's waypoints by name.
        /// </summary>
        private void entityEditButton_Click(object sender, EventArgs e)
        {
            if (selectedItems.Count != 1 || selectedItems[0] is Brush || selectedItems[0] == null)
            {
                MessageBox.Show("Please select a single entity to edit", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Dictionary<string, Vector2> waypoints = new Dictionary<string, Vector2>();

            foreach (Entity entity in level.Layers[layerListBox.SelectedIndex].NonBrushEntities)
            {
                // When two waypoints share a name, the first one found is passed to the dialog.
                if (entity is Waypoint && !waypoints.ContainsKey(entity.Name))
                {
                    waypoints.Add(entity.Name, entity.Position);
                }
            }
            
            Entity selection = selectedItems[0];
            EntityEditDialog dialog = new EntityEditDialog(selection, waypoints);
            // The dialog is modal, and the Simulator is reset once it closes.
            dialog.ShowDialog();
            Simulator.Reset();
        }

        /// <summary>
        /// Delete or Backspace without modifiers removes the selection from the active layer. Ctrl
        /// with C, D, V or X runs the matching menu handler.
        /// </summary>
        private void EditorForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a combo box are its own, not a command to delete the selection.
            if ((e.KeyData == Keys.Delete || e.KeyData == Keys.Back) && !(splitContainer.ActiveControl is ComboBox))
            {
                foreach (object item in selectedItems)
                {
                    if (item is Entity)
                    {
                        Entity entity = item as Entity;
                        Layer layer = level.Layers[layerListBox.SelectedIndex];
                        layer.RemoveEntity(entity);
                    }
                }

                // Both selection lists are cleared together, without Deselect, so no overlap
                // removal runs.
                selectedItems.Clear();
                selectedStartPos.Clear();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.C && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                copyToolStripMenuItem_Click(sender, e);
            }
            else if (e.KeyCode == Keys.D && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                duplicateToolStripMenuItem_Click(sender, e);
            }
            else if (e.KeyCode == Keys.V && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                pasteToolStripMenuItem_Click(sender, e);
            }
            else if (e.KeyCode == Keys.X && (e.Modifiers & Keys.Control) == Keys.Control)
            {
                cutToolStripMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Advances the level by dt seconds of game time using the current camera.
        /// </summary>
        public void Update(float dt)
        {
            level.Update(camera, dt);
        }

        private void SelectSender(object sender, EventArgs e)
        {
            ChangeTool(sender);
        }

        /// <summary>
        /// Unchecks the old tool before checking the new one, so the new tool's cursor is the one
        /// left on drawPanel.
        /// </summary>
        private void ChangeTool(object newTool)
        {
            SelectTool(selectedTool, false);
            selectedTool = newTool;
            SelectTool(selectedTool, true);
        }

        /// <summary>
        /// Only toolbar buttons change check state and cursor. Switching from a button to a brush
        /// or entity tool leaves the crosshair that the unselect step set.
        /// </summary>
        private void SelectTool(object tool, bool selected)
        {
            if (tool is ToolStripButton)
            {
                (tool as ToolStripButton).Checked = selected;

                if (selected)
                {
                    if (tool == navButton)
                    {
                        drawPanel.Cursor = Cursors.NoMove2D;
                    }
                    else if (tool == grabButton)
                    {
                        drawPanel.Cursor = Cursors.Hand;
                    }
                    else if (tool == selectButton)
                    {
                        drawPanel.Cursor = Cursors.Arrow;
                    }
                }
                else
                {
                    drawPanel.Cursor = Cursors.Cross;
                }
            }
        }

        /// <summary>
        /// Viewport covering the whole panel from the back buffer's top-left corner.
        /// </summary>
        private Viewport ViewportForPanel(Panel panel)
        {
            return new Viewport() { X = 0, Y = 0, Width = panel.Width, Height = panel.Height };
        }

        /// <summary>
        /// Source region for Present that matches ViewportForPanel, so exactly what was drawn is
        /// shown.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle RectangleFromPanel(Panel panel)
        {
            return new Microsoft.Xna.Framework.Rectangle(0, 0, panel.Width, panel.Height);
        }

        private Vector2 PointToVector(Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        /// <summary>
        /// Returns startName if no entity on the layer has it. Otherwise it tries " 1", " 2" and so
        /// on. Example: with "Box" and "Box 1" taken, the result is "Box 2".
        /// </summary>
        private string GetUniqueName(string startName, Layer layer)
        {
            string name = startName;
            int count = 0;

            while (layer.GetEntity(name) != null)
            {
                name = startName + " " + (++count);
            }

            return name;
        }

        /*
         * Edit menu
         */

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Applies the dialog only on OK. The script is replaced only when a class name was
            // chosen, while music and background colour are always written back.
            LevelPropertiesDialog dialog = new LevelPropertiesDialog(level);

            if (DialogResult.OK == dialog.ShowDialog())
            {
                if (dialog.ScriptClassName != null)
                {
                    level.Script = Script.Load(dialog.ScriptClassName);
                }

                level.Music = dialog.MusicName;
                level.BGColor = dialog.BGColor;
                Simulator.Reset();
            }
        }

        /*
         * Other utilitarian methods
         */

        private void Deselect()
        {
            // Nothing to do for an empty selection.
            if (selectedItems.Count < 1)
            {
                return;
            }

            // Uses the first item's layer for every selected brush.
            Layer layer = selectedItems[0].Layer;

            foreach (Entity item in selectedItems)
            {
                if (item is Brush)
                {
                    Brush brush = item as Brush;
                    List<Brush> nearbyBrushes = new List<Brush>();
                    // For each selected brush, other brushes within twice its Origin of its
                    // position are collected as candidates.
                    layer.GetBrushesWithinBox(brush.Position, brush.Origin * 2, nearbyBrushes);

                    foreach (Brush otherBrush in nearbyBrushes)
                    {
                        // A candidate is kept when it is selected itself, or when its extent
                        // (position plus or minus Origin) only touches or misses this brush on
                        // either axis. Example: a brush at X 0 with Origin 8 and a candidate at X
                        // 16 with Origin 8 meet at 8 and are kept; a candidate at X 12 overlaps.
                        if (otherBrush.Position.X + otherBrush.Origin.X <= brush.Position.X - brush.Origin.X ||
                            otherBrush.Position.X - otherBrush.Origin.X >= brush.Position.X + brush.Origin.X ||
                            otherBrush.Position.Y + otherBrush.Origin.Y <= brush.Position.Y - brush.Origin.Y ||
                            otherBrush.Position.Y - otherBrush.Origin.Y >= brush.Position.Y + brush.Origin.Y ||
                            selectedItems.Contains(otherBrush))
                        {
                            continue;
                        }

                        // Any overlapping unselected brush is removed, so the selected brush takes
                        // its place.
                        layer.RemoveEntity(otherBrush);
                    }
                }
            }
            
            selectedItems.Clear();
            selectedStartPos.Clear();
        }

        #region Gibberish

        /// <summary>
        /// Serves the content manager's request for the graphics device service by passing through
        /// the parent form's device.
        /// </summary>
        private class ContentServiceProvider : IServiceProvider, IGraphicsDeviceService
        {
            private EditorForm parent;

            public ContentServiceProvider(EditorForm parent)
            {
                this.parent = parent;
            }

            public object GetService(Type serviceType)
            {
                // IGraphicsDeviceService is the only service it answers.
                if (serviceType.Equals(typeof(IGraphicsDeviceService)))
                {
                    return this;
                }

                // Every other service type throws, so a content type that needs another service
                // fails to load.
                throw new Exception("Cannot service type '" + serviceType + "'");
            }

            /// <summary>
            /// Disposing, DeviceReset and DeviceResetting subscriptions go straight to the parent's
            /// device.
            /// </summary>
            public event EventHandler DeviceDisposing
            {
                add
                {
                    parent.device.Disposing += value;
                }
                remove
                {
                    parent.device.Disposing -= value;
                }
            }

            public event EventHandler DeviceReset
            {
                add
                {
                    parent.device.DeviceReset += value;
                }
                remove
                {
                    parent.device.DeviceReset -= value;
                }
            }

            public event EventHandler DeviceResetting
            {
                add
                {
                    parent.device.DeviceResetting += value;
                }
                remove
                {
                    parent.device.DeviceResetting -= value;
                }
            }

            /// <summary>
            /// DeviceCreated subscriptions are accepted and dropped.
            /// </summary>
            public event EventHandler DeviceCreated
            {
                add { }
                remove { }
            }

            /// <summary>
            /// The content manager reaches the device created in InitializeXNA through this
            /// property.
            /// </summary>
            public GraphicsDevice GraphicsDevice
            {
                get
                {
                    return parent.device;
                }
            }
        }

        #endregion
    }
}
