using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Application;
using Telveza.Gameplay;

namespace LevelBuilder
{
    /// <summary>
    /// Writes the story levels and the sample custom level, built the way the editor builds them.
    /// Run it from the game project folder: it writes Content/Levels and CustomLevels.
    /// </summary>
    class LevelBuilder
    {
        /// <summary>
        /// Level name, the entities the player walks over from left to right, and the entities
        /// kept out of the way high above the floor, as "Type:Name" (types in Telveza.Gameplay).
        /// A name without an area is a custom level.
        /// </summary>
        static readonly string[,] levels = {
            { "Tutorial/Tutorial", "Trigger:Jump Trigger:RopeFirst Trigger:RopeSwing Checkpoint:Checkpoint Trigger:RopeLength Trigger:RopeNoRope Trigger:Physics Trigger:Attack Trigger:End", "" },
            { "Arboretum/Intro", "", "Waypoint:cambegin Waypoint:camend" },
            { "Arboretum/Arboretum", "JournalTrigger:Journal1 JournalTrigger:Journal2 JournalTrigger:Journal3 JournalTrigger:Journal4 Trigger:TakeLift", "Elevator:ExitLift" },
            { "Factory/Factory1", "Trigger:EnableControls JournalTrigger:Journal1", "" },
            { "Factory/Factory2", "JournalTrigger:PortalReference JournalTrigger:Journal1 JournalTrigger:Journal2", "" },
            { "Factory/Factory3", "JournalTrigger:Journal1", "" },
            { "Factory/Factory4", "JournalTrigger:Journal1 JournalTrigger:Journal2 JournalTrigger:PortalQuote", "" },
            { "Factory/Factory5", "JournalTrigger:Journal1 Trigger:TakeLift", "Elevator:ExitLift" },
            { "Magma/Magma1", "Trigger:EnableControls JournalTrigger:Journal1", "Elevator:OldLift" },
            { "Magma/Magma2", "JournalTrigger:Journal1 JournalTrigger:PortalRef", "" },
            { "Magma/Magma3", "JournalTrigger:Journal1 JournalTrigger:Journal2 JournalTrigger:PortalReference JournalTrigger:Journal3", "" },
            { "Magma/Magma4", "JournalTrigger:Journal1 Trigger:PistRecall", "Piston:MegaJump" },
            { "Magma/Magma5", "JournalTrigger:Journal1 Trigger:TakeLift", "Elevator:ExitLift" },
            { "Hydro/Hydro1", "JournalTrigger:Journal1", "" },
            { "Hydro/Hydro2", "", "" },
            { "Hydro/Hydro3", "JournalTrigger:Journal1 JournalTrigger:PortalRef Trigger:ElevateTrigger Trigger:SideSideTrigger",
                "MovingPlatform:b1 MovingPlatform:b2 MovingPlatform:b3 MovingPlatform:b4 MovingPlatform:b5 MovingPlatform:b6 MovingPlatform:b7 " +
                "Waypoint:b1way1 Waypoint:b1way2 Waypoint:b2way1 Waypoint:b2way2 Waypoint:b3way1 Waypoint:b3way2 Waypoint:b4way1 Waypoint:b4way2 " +
                "Waypoint:b4way3 Waypoint:b4way4 Waypoint:b4way5 Waypoint:b4way6 Waypoint:b4way7 Waypoint:b4way8 Waypoint:b4way9 Waypoint:b4way10 " +
                "Waypoint:b5way1 Waypoint:b5way2 Waypoint:b6way1 Waypoint:b6way2 Waypoint:b7way1 Waypoint:b7way2" },
            { "Hydro/Hydro4", "JournalTrigger:Journal1 Trigger:roto1trig",
                "RotoTurret:roto1 RotoTurret:roto2 Waypoint:roto1way1 Waypoint:roto1way2 Waypoint:roto2way1 Waypoint:roto2way2 Waypoint:roto2way3" },
            { "Shelter/Shelter2", "JournalTrigger:Journal1", "" },
            { "Shelter/Shelter4", "JournalTrigger:Journal1", "" },
            { "Shelter/Shelter5", "JournalTrigger:Journal1", "" },
            // Triggers that take the controls away or wake the boss stay off the path; the
            // pistons come last so an extending one meets nothing.
            { "Station/BossFight", "JournalTrigger:Journal1 Trigger:FinalFlightRestoreMotionTrigger Trigger:EndOfGame",
                "BossEye:BossEye Waypoint:eyeway1 Waypoint:eyeway2 Waypoint:eyeway3 Elevator:FinalFlight Trigger:FinalFlightTrigger " +
                "Trigger:PointOfNoReturn Piston:NoReturnPiston Piston:ExitPiston" },
            { "Sample", "Crate:Crate", "" },
        };

        static void Main()
        {
            GraphicsDevice device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, new PresentationParameters());
            ContentManager content = new ContentManager(null);
            content.RootDirectory = "Content";
            ApplicationMgr.Instance.Initialize(device, content, 1024, 768, true, 16.666666f);
            ApplicationMgr.Instance.LoadScriptAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ForgottenSky.dll"));
            ApplicationMgr.Instance.LoadContent();

            for (int i = 0; i < levels.GetLength(0); ++i)
            {
                MemoryStream stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, Build(levels[i, 0], levels[i, 1], levels[i, 2]));
                byte[] data = stream.ToArray();

                if (levels[i, 0].Contains("/"))
                {
                    string path = "Content/Levels/" + levels[i, 0] + ".bin";
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // The layout BinaryContentReader reads: a length, then the saved level.
                    using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
                    {
                        writer.Write(data.Length);
                        writer.Write(data);
                    }
                }
                else
                {
                    File.WriteAllBytes("CustomLevels/" + levels[i, 0] + ".level", data);
                }
                Console.WriteLine(levels[i, 0]);
            }
        }

        /// <summary>
        /// A Gameplay layer with a floor of brushes, the player at its left end, the walked-over
        /// entities every 192 units along it and EndOfLevel last.
        /// </summary>
        static Level Build(string name, string walked, string aside)
        {
            Level level = new Level();
            Layer layer = new Layer("Gameplay");
            level.Layers.Add(layer);
            // A script class has the level's name; Hydro2 and the custom level have none.
            level.Script = Script.Load("ForgottenSky." + Path.GetFileName(name));

            string[] path = (walked + " Trigger:EndOfLevel").Trim().Split(' ');
            Brush floor = new Brush(@"Images\br_metal", 48, 48, 1, 0, 1, Brush.CollisionType.Rectangle, true, 1.0f);
            for (int x = 24; x < 264 + 192 * path.Length; x += 48)
            {
                Brush brush = (Brush)floor.Clone();
                brush.Position = new Vector2(x, 24);
                layer.AddEntity(brush);
            }

            Vector2 start = new Vector2(72, -24);
            Add(layer, "Player:Player", start);
            for (int i = 0; i < path.Length; ++i)
            {
                // Controls are off until EnableControls trips, so it sits on the player.
                Add(layer, path[i], path[i] == "Trigger:EnableControls" ? start : new Vector2(264 + 192 * i, -32));
            }
            string[] others = aside.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < others.Length; ++i)
            {
                Add(layer, others[i], new Vector2(264 + 240 * i, -1500));
            }
            return level;
        }

        static void Add(Layer layer, string typeAndName, Vector2 position)
        {
            string[] parts = typeAndName.Split(':');
            Entity entity = (Entity)ApplicationMgr.Instance.Instantiate("Telveza.Gameplay." + parts[0], null);
            entity.Position = position;
            entity.Name = parts[1];
            layer.AddEntity(entity);
        }
    }
}
