/*
 * Attribute with no data, used only as a marker on members.
 */
using System;

namespace Telveza.Utilities {
    public class EditableProperty : Attribute {
        public EditableProperty() {
        }
    }
}
