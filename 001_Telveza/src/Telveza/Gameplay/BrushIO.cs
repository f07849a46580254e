/*
 * Flattens a list of brushes into parallel lists stored under prefixed keys of a
 * SerializationInfo, and rebuilds brushes from those lists. Each brush's fields sit at the same
 * index in every list. Texture sources and shader type names share one string palette, so each
 * brush stores small indices instead of repeated strings. LoadBrushes reads the lists that
 * SaveBrushes wrote under the same prefix and appends new Brush, CollapsingBrush or ShadedBrush
 * objects to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telveza.Visual;

namespace Telveza.Gameplay
{
  public class BrushIO
  {
    /// <summary>
    /// Stores the state of the given brushes as lists of primitives in the serialization info.
    /// </summary>
    public static void SaveBrushes(SerializationInfo info, string prefix, IList<Brush> brushes)
    {
      // Texture palette
      // Every unique texture used by the selected brushes will become an entry in a "palette".
      // Finding the indices for certain textures for each brush will allow me to reconstruct
      // the brushes from the filename.
      Dictionary<string, int> dict = new Dictionary<string, int>();
      List<string> palette = new List<string>();
      // pix always equals palette.Count, the index the next new string will get. Example: brushes
      // A (texture rock), B (texture rock, shader S) and C (texture lava) give palette [rock, S,
      // lava], textures [0, 0, 2] and shader [-1, 1, -1].
      int pix = 0;
      // each brush in the level gets an index into the texture palette.
      List<int> brushImages = new List<int>(brushes.Count);
      List<int> brushEffects = new List<int>(brushes.Count);
      foreach (Brush b in brushes)
      {
        // Deal first with textures
        string texID = b.GetTextureSource();
        // One dictionary serves both textures and shaders, so a texture source and a shader type
        // name that are equal strings map to the same palette entry.
        if (dict.ContainsKey(texID))
        {
          brushImages.Add(dict[texID]);
        }
        else
        {
          dict[texID] = pix;
          palette.Add(texID);
          brushImages.Add(pix);
          ++pix;
        }
        // Next with effects
        if (b is ShadedBrush)
        {
          ShadedBrush sb = b as ShadedBrush;
          string effect = sb.Shader.GetType().FullName;
          if (dict.ContainsKey(effect))
          {
            brushEffects.Add(dict[effect]);
          }
          else
          {
            dict[effect] = pix;
            palette.Add(effect);
            brushEffects.Add(pix);
            ++pix;
          }
        }
        else
        {
          // -1 marks an unshaded brush, and LoadBrushes uses it to choose between plain and shaded
          // construction.
          brushEffects.Add(-1);
        }
      }
      // outputs
      // image pal idx, frame size, anim start&frames/fps, collision type, friction, position
      List<int> sizeX = new List<int>(brushes.Count);
      List<int> sizeY = new List<int>(brushes.Count);
      List<int> startFrame = new List<int>(brushes.Count);
      List<int> numFrames = new List<int>(brushes.Count);
      List<float> frameRate = new List<float>(brushes.Count);
      List<bool> ropeAttachable = new List<bool>(brushes.Count);
      List<int> collisionType = new List<int>(brushes.Count);
      List<float> friction = new List<float>(brushes.Count);
      List<Microsoft.Xna.Framework.Vector2> position = new List<Microsoft.Xna.Framework.Vector2>(brushes.Count);
      List<bool> collapsing = new List<bool>(brushes.Count);
      List<bool> nudged = new List<bool>(brushes.Count);
      List<bool> deadly = new List<bool>(brushes.Count);
      // This second pass walks the same list in the same order, so index i in these lists matches
      // index i in textures and shader.
      foreach (Brush b in brushes)
      {
        sizeX.Add(b.Sprite.Width);
        sizeY.Add(b.Sprite.Height);
        startFrame.Add(b.Animation.StartFrame);
        numFrames.Add(b.Animation.NumFrames);
        frameRate.Add(b.Animation.FPS);
        ropeAttachable.Add(b.RopeAttachable);
        collisionType.Add((int)b.Collision);
        friction.Add(b.Friction);
        position.Add(b.Position);
        deadly.Add(b.Deadly);
        if (b is CollapsingBrush)
        {
          collapsing.Add(true);
          nudged.Add((b as CollapsingBrush).Nudged);
        }
        else
        {
          collapsing.Add(false);
          // Non-collapsing brushes still get entries so that every list keeps one entry per brush.
          nudged.Add(false);
        }
      }
      // LoadBrushes reads back exactly these keys, so renaming one stops data already saved under
      // the old key from loading.
      info.AddValue(prefix + "palette", palette);
      info.AddValue(prefix + "shader", brushEffects);
      info.AddValue(prefix + "textures", brushImages);
      info.AddValue(prefix + "frameSizeX", sizeX);
      info.AddValue(prefix + "frameSizeY", sizeY);
      info.AddValue(prefix + "startFrames", startFrame);
      info.AddValue(prefix + "numFrames", numFrames);
      info.AddValue(prefix + "frameRates", frameRate);
      info.AddValue(prefix + "ropeAttachable", ropeAttachable);
      info.AddValue(prefix + "collisionTypes", collisionType);
      info.AddValue(prefix + "friction", friction);
      info.AddValue(prefix + "positions", position);
      info.AddValue(prefix + "collapsing", collapsing);
      info.AddValue(prefix + "nudged", nudged);
      info.AddValue(prefix + "deadly", deadly);
    }

    public static void LoadBrushes(SerializationInfo info, string prefix, List<Brush> brushes)
    {
      List<string> palette = (List<string>)info.GetValue(prefix + "palette", typeof(List<string>));
      List<int> brushImages = (List<int>)info.GetValue(prefix + "textures", typeof(List<int>));
      List<int> brushEffects = (List<int>)info.GetValue(prefix + "shader", typeof(List<int>));
      List<int> sizeX = (List<int>)info.GetValue(prefix + "frameSizeX", typeof(List<int>));
      List<int> sizeY = (List<int>)info.GetValue(prefix + "frameSizeY", typeof(List<int>));
      List<int> startFrame = (List<int>)info.GetValue(prefix + "startFrames", typeof(List<int>));
      List<int> numFrames = (List<int>)info.GetValue(prefix + "numFrames", typeof(List<int>));
      List<float> frameRate = (List<float>)info.GetValue(prefix + "frameRates", typeof(List<float>));
      List<bool> ropeAttachable = (List<bool>)info.GetValue(prefix + "ropeAttachable", typeof(List<bool>));
      List<int> collisionType = (List<int>)info.GetValue(prefix + "collisionTypes", typeof(List<int>));
      List<float> friction = (List<float>)info.GetValue(prefix + "friction", typeof(List<float>));
      List<Microsoft.Xna.Framework.Vector2> position = (List<Microsoft.Xna.Framework.Vector2>)info.GetValue(prefix + "positions", typeof(List<Microsoft.Xna.Framework.Vector2>));
      // These three lists start null and stay null when their keys are absent, because GetValue's
      // exception is swallowed. The loop then treats every brush as not collapsing and not deadly.
      List<bool>collapsing = null;
      List<bool> nudged = null;
      List<bool> deadly = null;
      try
      {
        collapsing = (List<bool>)info.GetValue(prefix + "collapsing", typeof(List<bool>));
        nudged = (List<bool>)info.GetValue(prefix + "nudged", typeof(List<bool>));
      }
      catch (Exception) { }
      try
      {
        deadly = (List<bool>)info.GetValue(prefix + "deadly", typeof(List<bool>));
      }
      catch (Exception) { }

      // The loop runs over the texture index list, so every other list must hold at least as many
      // entries or indexing throws.
      for (int i = 0; i < brushImages.Count; ++i)
      {
        if (brushEffects[i] == -1)
        {
          Brush b =null;
          if (collapsing != null && collapsing[i])
          {
            b = new CollapsingBrush(palette[brushImages[i]], sizeX[i], sizeY[i], frameRate[i], startFrame[i], numFrames[i],
              (Brush.CollisionType)collisionType[i], ropeAttachable[i], friction[i]);
            (b as CollapsingBrush).Nudged = nudged[i];
          }
          else
          {
            b = new Brush(palette[brushImages[i]], sizeX[i], sizeY[i], frameRate[i], startFrame[i], numFrames[i],
              (Brush.CollisionType)collisionType[i], ropeAttachable[i], friction[i]);
          }
          b.Position = position[i];
          // Deadly is only set when the entry is true; a false entry leaves whatever the
          // constructor gave.
          if (deadly != null && deadly[i])
          {
            b.Deadly = true;
          }
          brushes.Add(b);
        }
        else
        {
          // The shader is built from its saved type name through ApplicationMgr.Instantiate. The
          // collapsing and nudged entries are not read for shaded brushes.
          Shader sh = (Shader)Telveza.Application.ApplicationMgr.Instance.Instantiate(palette[brushEffects[i]], null);
          ShadedBrush b = new ShadedBrush(palette[brushImages[i]], sizeX[i], sizeY[i], frameRate[i], startFrame[i], numFrames[i],
            (Brush.CollisionType)collisionType[i], ropeAttachable[i], friction[i]);
          b.Shader = sh;
          b.Position = position[i];
          if (deadly != null && deadly[i])
          {
            b.Deadly = true;
          }
          brushes.Add(b);
        }
      }
    }
  }
}
