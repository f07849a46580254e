using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Telveza.Tests")]

namespace LevelEditor
{
    static class Program
    {
        /// <summary>
        /// Runs the editor window inside the simulation loop until it is closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Simulator.Run(new EditorForm());
        }
    }
}
