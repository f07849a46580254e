/*
 * Builds, at runtime, a dialog with one row for each public property of the entity's type that
 * carries EditableProperty, including the attribute inherited from a base declaration. Each row
 * gets a label and an editor control chosen by the property's type. Each row also stores a closure
 * in values that turns the control's state back into an object of that type. Pressing OK runs
 * every closure and writes the results into the entity through reflection; Cancel writes nothing.
 * CreateColorButton is also used by LevelPropertiesDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using Telveza.Utilities;

using Color = Microsoft.Xna.Framework.Graphics.Color;
using Point = System.Drawing.Point;

namespace LevelEditor
{
    /// <summary>
    /// Edits the [EditableProperty] members of one entity, one row each. The entity is changed
    /// only when OK is pressed.
    /// </summary>
    public class EntityEditDialog : Form
    {
        private Entity entity;

        // Reads each row's edited value back from its control.
        private Dictionary<PropertyInfo, Func<object>> values = new Dictionary<PropertyInfo, Func<object>>();

        /// <summary>
        /// waypoints maps names to positions; a Vector2 property can only be set to one of these,
        /// so with an empty map such a property cannot be changed here.
        /// </summary>
        public EntityEditDialog(Entity entity, Dictionary<string, Vector2> waypoints)
        {
            this.entity = entity;
            Text = "Edit " + entity.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            // Top of the next row; each row advances it by 27 pixels.
            int y = 12;

            foreach (PropertyInfo property in entity.GetType().GetProperties())
            {
                if (!property.IsDefined(typeof(EditableProperty), true))
                {
                    continue;
                }

                // Read once, before any control exists, so each row starts from the entity's
                // current value.
                object value = property.GetValue(entity, null);
                Control editor;

                if (property.PropertyType == typeof(bool))
                {
                    // Each box is declared inside the loop, so every closure reads its own row's
                    // control.
                    CheckBox box = new CheckBox { Checked = (bool)value };
                    values[property] = () => box.Checked;
                    editor = box;
                }
                else if (property.PropertyType.IsEnum)
                {
                    ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    foreach (object item in Enum.GetValues(property.PropertyType))
                    {
                        box.Items.Add(item);
                    }
                    box.SelectedItem = value;
                    values[property] = () => box.SelectedItem;
                    editor = box;
                }
                else if (property.PropertyType == typeof(Vector2))
                {
                    // A position is picked by waypoint name; with none picked it stays as it was.
                    ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    foreach (string name in waypoints.Keys)
                    {
                        box.Items.Add(name);
                    }
                    // value holds the property's original position, returned when nothing is
                    // picked. Picking a name returns that waypoint's position from the map.
                    values[property] = () => box.SelectedItem == null ? value : waypoints[(string)box.SelectedItem];
                    editor = box;
                }
                else if (property.PropertyType == typeof(Color))
                {
                    Color color = (Color)value;
                    Button button = CreateColorButton(color);
                    // The colour button carries only RGB, so the alpha of the original colour is
                    // carried over; for example, (255, 0, 0, 128) edited to green gives (0, 255,
                    // 0, 128).
                    values[property] = () => new Color(button.BackColor.R, button.BackColor.G, button.BackColor.B, color.A);
                    editor = button;
                }
                else
                {
                    // Numbers are typed as text and converted to the property's type on OK.
                    TextBox box = new TextBox { Text = Convert.ToString(value) };
                    // Conversion uses the current culture. Text that does not parse, such as "abc"
                    // for a float, makes ChangeType throw when OK is pressed, after any rows
                    // enumerated earlier have already been written.
                    values[property] = () => Convert.ChangeType(box.Text, property.PropertyType);
                    editor = box;
                }

                editor.Location = new Point(150, y);
                editor.Size = new Size(120, 21);
                Controls.Add(new Label { Text = property.Name, Location = new Point(12, y + 3), AutoSize = true });
                Controls.Add(editor);
                // Example: three rows leave y at 93, so the buttons sit at 99 and the client area
                // is 134 pixels tall.
                y += 27;
            }

            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(114, y + 6) };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(195, y + 6) };
            // The button's DialogResult closes the dialog, but the Click handler runs first, so
            // the entity is written before ShowDialog returns OK. The same path runs when Enter
            // triggers the button as AcceptButton.
            okButton.Click += new EventHandler(okButton_Click);

            Controls.AddRange(new Control[] { okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(282, y + 41);
        }

        /// <summary>
        /// A button showing the colour, which picks another through a ColorDialog when clicked.
        /// </summary>
        internal static Button CreateColorButton(Color color)
        {
            Button button = new Button { BackColor = System.Drawing.Color.FromArgb(color.R, color.G, color.B) };
            button.Click += delegate
            {
                ColorDialog dialog = new ColorDialog();
                // The picker opens on the button's current colour, so a second click starts from
                // the last pick.
                dialog.Color = button.BackColor;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // On Cancel the button keeps its colour, so the row's value is unchanged.
                    button.BackColor = dialog.Color;
                }
            };
            return button;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            foreach (KeyValuePair<PropertyInfo, Func<object>> row in values)
            {
                // Properties are set in dictionary order, and the null argument means no indexer.
                row.Key.SetValue(entity, row.Value(), null);
            }
        }
    }
}
