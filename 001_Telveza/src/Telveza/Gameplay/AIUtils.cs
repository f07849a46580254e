using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Telveza.Visual;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
  public sealed class AIUtils
  {
    private AIUtils() { }

    /// <summary>
    /// Turns the current angle toward the target angle by at most the given rate,
    /// going the shorter way around.
    /// </summary>
    public static float TurretAim(float target, float current, float rate)
    {
      // Bring current within pi of target
      if (current > target)
      {
        // Steps current down by whole turns until it is within pi above target, so the turn goes
        // the short way round.
        for (; current - target > (float)Math.PI; current -= 2.0f * (float)Math.PI) ;
      }
      else
      {
        for (; target - current > (float)Math.PI; current += 2.0f * (float)Math.PI) ;
      }
      if (current > target)
      {
        if (current - target <= rate)
        {
          return target;
        }
        else
        {
          return current - rate;
        }
      }
      else
      {
        if (target - current <= rate)
        {
          return target;
        }
        else
        {
          return current + rate;
        }
      }
    }
  }
}
