/*
 * Holds a level's layers, script, music and background colour, and serializes them through
 * ISerializable. Saving writes the layer names in order and has each layer save itself under a
 * prefix built from its position. Loading rebuilds the layers in that same order with the same
 * prefixes, so the two sides must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Telveza.Visual;

namespace Telveza.Gameplay
{
  [Serializable]
  public class Level : ISerializable
  {
    private Player player;
    private Script script;
    private string music;
    private Color bgColor = Color.Black;

    private IList<Layer> layers = new List<Layer>();

    public Level() { }

    /// <summary>
    /// Runs on deserialization. An empty script name means the level has none. Music and bgColor
    /// are read inside try blocks so that data without them still loads, leaving music null and the
    /// colour black.
    /// </summary>
    protected Level(SerializationInfo info, StreamingContext context)
    {
      string scriptTypeName = info.GetString("script");
      if (scriptTypeName != "")
      {
        script = Telveza.Gameplay.Script.Load(scriptTypeName);
      }
      try
      {
        music = info.GetString("music");
      }
      catch (Exception)
      { }
      try
      {
        bgColor = (Color)info.GetValue("bgColor", typeof(Color));
      }
      catch (Exception)
      { }

      List<string> names = (List<string>)info.GetValue("layerNames", typeof(List<string>));
      int i = 0;
      foreach (string n in names)
      {
        Layer l = new Layer(n);
        layers.Add(l);

        // The prefixes run layer0_, layer1_ and so on, matching the numbering in GetObjectData.
        l.LoadState(info, "layer" + (i++) + "_");

        // If more than one layer has a player, the last one wins.
        if (l.Player != null)
        {
          player = l.Player;
        }
      }
    }

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      List<string> names = new List<string>(layers.Count);
      int i = 0;
      foreach (Layer l in layers)
      {
        names.Add(l.Name);
        l.SaveState(info, "layer" + (i++) + "_");
      }

      info.AddValue("layerNames", names);
      // The loading constructor checks for this empty string to mean no script.
      info.AddValue("script", script != null ? script.GetType().FullName : "");
      info.AddValue("music", music);
      info.AddValue("bgColor", bgColor);
    }

    public void Unload()
    {
      foreach (Layer l in layers)
      {
        l.Unload();
      }
    }

    public IList<Layer> Layers { get { return layers; } }

    /// <summary>
    /// Convenience function to match a layer by name.
    /// Returns the first layer with the given name, or null.
    /// </summary>
    public Layer GetLayer(string name)
    {
      foreach (Layer l in layers)
      {
        if (l.Name == name)
        {
          return l;
        }
      }
      return null;
    }

    public void Update(Camera cam, float dt)
    {
      foreach (Layer l in layers)
      {
        l.Update(cam, dt);
      }
    }

    public Script Script { get { return script; } set { script = value; } }
    public Player Player { get { return player; } }
    public string Music { get { return music; } set { music = value; } }
    public Color BGColor { get { return bgColor; } set { bgColor = value; } }
  }
}
