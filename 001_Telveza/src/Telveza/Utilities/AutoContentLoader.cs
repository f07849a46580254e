/*
 * Declares an empty marker attribute with no data; Piston carries it.
 */
using System;

namespace Telveza.Utilities
{
    public class AutoContentLoader : Attribute
    {
        public AutoContentLoader()
        {
        }
    }
}
