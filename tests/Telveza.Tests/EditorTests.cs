/*
 * Drives EditorForm by reflection: Field reads its private fields and Call invokes its private
 * event handlers, so each test acts as a user would without real clicks. PlaceBrush and Open build
 * the two longer user actions out of these helpers. The tests rely on a new form already holding
 * one layer, named "Gameplay", at index 0, which is the layer every brush and entity below goes
 * into. They check saving and opening levels with BinaryFormatter, copy and paste across layers,
 * brush replacement, grid snapping and key handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LevelEditor;
using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using Xunit;

namespace Telveza.Tests
{
    /// <summary>
    /// Drives the level editor's form through its own handlers, for the jobs that open no window
    /// of their own. Needs a display (xvfb-run) and the editor's data next to the test assembly.
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a freshly built
        /// form.
        /// </summary>
        private readonly EditorForm form = new EditorForm();

        /// <summary>
        /// Reads a private instance field by name and casts it. A misspelled name makes GetField
        /// return null, and the test then fails with a NullReferenceException.
        /// </summary>
        private T Field<T>(string name)
        {
            return (T)typeof(EditorForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Handlers are called with a null sender. An exception thrown inside the handler arrives
        /// wrapped in TargetInvocationException, which the open-file test unwraps.
        /// </summary>
        private void Call(string name, params object[] args)
        {
            typeof(EditorForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        private void PlaceBrush(string type, string name)
        {
            // Setting SelectedItem alone does not run the handler here, so the next line calls it
            // directly to make the form take up the brush.
            Field<ComboBox>("brushTypeBox").SelectedItem = type;
            Field<ListBox>("brushBox").SelectedItem = name;
            Call("brushBox_SelectedIndexChanged", null, EventArgs.Empty);

            // The same arguments go to button down and button up, so nothing is dragged and one
            // brush lands at panel point (100, 100). Two calls therefore place two brushes on the
            // same spot.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0);
            Call("drawPanel_MouseDown", null, click);
            Call("drawPanel_MouseUp", null, click);
        }

        /// <summary>
        /// The menu handler blocks while the dialog is shown. The timer is started first so that it
        /// ticks during that wait and fills the dialog in.
        /// </summary>
        private void Open(string path)
        {
            // Answers the open dialog as a user would: types the path and presses Open.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Stopped at once, so the tick runs only one time.
                timer.Stop();
                // Single throws unless exactly one open form has this caption.
                Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.Text == "Open Level");
                // The first empty combo box is taken as the file-name box.
                dialog.Controls.OfType<ComboBox>().First(box => box.Text == "").Text = path;
                dialog.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
            };
            timer.Start();
            Call("openLevelToolStripMenuItem_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void OpeningAFileThatHoldsNoLevelBuildsNothingFromIt()
        {
            // GetTempFileName creates an empty file. The path with the changed extension names a
            // different file, which File.Create makes.
            string path = Path.ChangeExtension(Path.GetTempFileName(), ".level");
            using (FileStream stream = File.Create(path))
            {
                // This is valid BinaryFormatter data, but it holds a Version rather than a Level.
                new BinaryFormatter().Serialize(stream, new Version(1, 2));
            }

            Exception thrown = Assert.Throws<TargetInvocationException>(() => Open(path));
            // The inner exception shows that deserialization refused the data, not that a later
            // cast or load step failed.
            Assert.IsType<SerializationException>(thrown.InnerException);
        }

        [Fact]
        public void SavedLevelOpensWithLayersBrushesEntitiesAndScript()
        {
            Level level = Field<Level>("level");
            level.Layers.Add(new Layer("Sky"));
            PlaceBrush("Solid", "Metal");
            level.Layers[0].AddEntity(new Waypoint { Name = "Top", Position = new Vector2(100, -50) });
            // The script is found by name. The last assertion checks the loaded script's type by
            // that same full name.
            level.Script = Script.Load("ForgottenSky.Tutorial");

            // A larger file already at the path must not leave bytes behind the saved level.
            string path = Path.GetTempFileName();
            // One MiB (1 << 20 bytes) of filler, more than the saved level needs.
            File.WriteAllBytes(path, new byte[1 << 20]);
            // Points the form's private savePath at that file before SaveLevel runs.
            typeof(EditorForm).GetField("savePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, path);
            Call("SaveLevel");

            using (FileStream stream = File.OpenRead(path))
            {
                Level opened = (Level)new BinaryFormatter().Deserialize(stream);

                // Position equals Length only if the file ends where the serialized Level ends,
                // that is, if the save cut off the old content.
                Assert.Equal(stream.Length, stream.Position);
                // The form's own layer comes first and the added one second. Order is kept through
                // the save.
                Assert.Equal(new[] { "Gameplay", "Sky" }, opened.Layers.Select(l => l.Name));
                Assert.Equal(level.Layers[0].Brushes.Single().Position, opened.Layers[0].Brushes.Single().Position);
                Assert.Equal(new Vector2(100, -50), opened.Layers[0].GetEntity("Top").Position);
                Assert.Equal("ForgottenSky.Tutorial", opened.Script.GetType().FullName);
            }
        }

        [Fact]
        public void CopyThenPasteGivesRenamedCopiesOnTheActiveLayer()
        {
            Level level = Field<Level>("level");
            Waypoint original = new Waypoint { Name = "Top", Position = new Vector2(100, -50) };
            level.Layers[0].AddEntity(original);
            // The copy handler copies what is in selectedItems.
            Field<List<Entity>>("selectedItems").Add(original);
            Call("copyToolStripMenuItem_Click", null, EventArgs.Empty);

            level.Layers.Add(new Layer("Sky"));
            ListBox layers = Field<ListBox>("layerListBox");
            // The test adds the layer to both the level and the list box so that index 1 means the
            // same layer in each. The paste target is then chosen with SelectedIndex.
            layers.Items.Add("Sky");
            layers.SelectedIndex = 1;
            Call("pasteToolStripMenuItem_Click", null, EventArgs.Empty);

            Entity copy = level.Layers[1].GetEntity("Top Copy");
            Assert.NotSame(original, copy);
            Assert.Equal(original.Position, copy.Position);
            // The original stays as the only non-brush entity on layer 0, so paste added a copy
            // and did not move the original.
            Assert.Same(original, level.Layers[0].NonBrushEntities.Single());
        }

        [Fact]
        public void BrushPlacedOverAnotherReplacesIt()
        {
            PlaceBrush("Solid", "Metal");
            // Both brushes land at the same click point. Only the second one, a hazard, may
            // remain, and the test reads that through Deadly.
            PlaceBrush("Hazard", "Spikes");

            Assert.True(Field<Level>("level").Layers[0].Brushes.Single().Deadly);
        }

        [Fact]
        public void WideBrushPlacedOnALoadedFloorReplacesEveryBrushItCovers()
        {
            Level level = new Level();
            level.Layers.Add(new Layer("Gameplay"));
            Brush metal = new Brush(@"Images\br_metal", 48, 48, 1, 0, 1, Brush.CollisionType.Rectangle, true, 1);
            // Places 100 brushes centred at x = 24, 72, …, 4776. The 96-wide brush placed below
            // replaces two of them, so 100 - 2 + 1 = 99 brushes remain.
            for (int x = 24; x < 4800; x += 48)
            {
                Brush brush = (Brush)metal.Clone();
                brush.Position = new Vector2(x, 24);
                level.Layers[0].AddEntity(brush);
            }

            // A loaded level keeps its brushes in a tree, searched only inside the query box; this
            // floor's first split falls near x = 2182, inside the wide brush placed below.
            MemoryStream stream = new MemoryStream();
            // Round-tripping the level gives a layer that holds its brushes the way a loaded level
            // does, so the tool queries that form of storage.
            new BinaryFormatter().Serialize(stream, level);
            stream.Position = 0;
            Layer layer = ((Level)new BinaryFormatter().Deserialize(stream)).Layers[0];

            BrushPlaceTool tool = new BrushPlaceTool(new Brush(@"Images\br_metal", 96, 96, 1, 0, 1, Brush.CollisionType.Rectangle, true, 1));
            tool.SetLocation(new GridGuide(), layer, new Vector2(2170, 10));
            // AddToLayer commits the brush at the spot set by SetLocation. Replacement happens
            // only if the query for covered brushes finds both.
            tool.AddToLayer(layer);

            Assert.Equal(99, layer.Brushes.Count());
        }

        [Fact]
        public void PointsOnGridLinesSnapToTheirOwnLine()
        {
            // Both coordinates are multiples of 48, the tile size used throughout these tests. A
            // point already on a line must come back unchanged, not move to the next line.
            Assert.Equal(new Vector2(48, 144), new GridGuide().Snap(new Vector2(48, 144)));
        }

        [Fact]
        public void BackspaceTypedInAComboBoxLeavesTheSelectedEntity()
        {
            Waypoint waypoint = new Waypoint { Name = "Top" };
            Field<Level>("level").Layers[0].AddEntity(waypoint);
            Field<List<Entity>>("selectedItems").Add(waypoint);
            // The form is shown because Focus only takes effect on a visible control.
            form.Show();
            Field<ComboBox>("inactiveLayerView").Focus();

            // Backspace reaches the form's key handler while a combo box has focus. The key
            // belongs to the text being typed, so it must not delete the selection.
            Call("EditorForm_KeyDown", null, new KeyEventArgs(Keys.Back));

            Assert.Same(waypoint, Field<Level>("level").Layers[0].GetEntity("Top"));
        }

        [Fact]
        public void BrushToolOverThePanelAfterTheLastLayerIsDeletedDoesNothing()
        {
            // The only layer is removed from both the level and the list box, so the brush tool
            // has no layer to work on.
            Field<Level>("level").Layers.RemoveAt(0);
            Field<ListBox>("layerListBox").Items.RemoveAt(0);

            PlaceBrush("Solid", "Metal");
            Call("drawPanel_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 120, 120, 0));

            // Passes only if neither handler throws and no layer was created to hold the brush.
            Assert.Empty(Field<Level>("level").Layers);
        }
    }
}
