/*
 * Content reader that loads a byte array stored as an Int32 count followed by that many bytes.
 */
using Microsoft.Xna.Framework.Content;

namespace Telveza.Utilities {
    public class BinaryContentReader : ContentTypeReader<byte[]> {

        protected override byte[] Read(ContentReader input, byte[] existingInstance) {
            int count = input.ReadInt32();
            return input.ReadBytes(count);
        }
    }
}
