using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Telveza.Application;
using Telveza.Audio;
using Telveza.Gameplay;

using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace LevelEditor
{
    /// <summary>
    /// Edits a level's script class, music cue and background colour. The level itself is left
    /// alone; the caller reads the results after OK.
    /// </summary>
    public class LevelPropertiesDialog : Form
    {
        private ComboBox scriptBox;
        private ComboBox musicBox;
        private Button colorButton;

        public LevelPropertiesDialog(Level level)
        {
            Text = "Level Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(334, 125);

            // Lists every script class in the loaded assemblies, so only a class that Script.Load
            // can find is offered.
            scriptBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(112, 12), Size = new Size(210, 21) };
            foreach (Assembly assembly in ApplicationMgr.Instance.Assemblies)
            {
                foreach (Type t in assembly.GetTypes())
                {
                    if (t.IsSubclassOf(typeof(Script)) && !t.IsAbstract)
                    {
                        scriptBox.Items.Add(t.FullName);
                    }
                }
            }
            if (level.Script != null)
            {
                scriptBox.SelectedItem = level.Script.GetType().FullName;
            }

            // Editable, so a cue name missing from the list is kept as it is.
            musicBox = new ComboBox { Location = new Point(112, 39), Size = new Size(210, 21), Text = level.Music };
            musicBox.Items.AddRange(AudioMgr.Instance.MusicTracks);

            colorButton = EntityEditDialog.CreateColorButton(level.BGColor);
            colorButton.Location = new Point(112, 66);
            colorButton.Size = new Size(28, 23);

            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(166, 94) };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(247, 94) };

            Controls.Add(new Label { Text = "Script:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Music:", Location = new Point(12, 42), AutoSize = true });
            Controls.Add(new Label { Text = "Background:", Location = new Point(12, 71), AutoSize = true });
            Controls.AddRange(new Control[] { scriptBox, musicBox, colorButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Null when no script is chosen, which leaves the level's script unchanged.
        /// </summary>
        public string ScriptClassName
        {
            get { return scriptBox.SelectedItem as string; }
        }

        public string MusicName
        {
            get { return musicBox.Text; }
        }

        public Color BGColor
        {
            get { return new Color(colorButton.BackColor.R, colorButton.BackColor.G, colorButton.BackColor.B); }
        }
    }
}
