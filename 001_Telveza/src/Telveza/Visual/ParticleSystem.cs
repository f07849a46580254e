/*
 * Runs a fixed pool of particles: every slot lives in one array, and a stack holds the indices of
 * dead slots. Each Update lets the updaters change or kill live particles, integrates the
 * survivors, then lets each emitter revive dead slots until it stops or the pool runs out. Draw
 * renders the live particles either through a shader sprite or as one textured sprite each.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Telveza.Application;

namespace Telveza.Visual
{
  public class ParticleSystem
  {
    protected Particle[] particles;
    protected ParticleSystemSprite sprites;
    /// <summary>
    /// Holds each free index once, and ParticleCount is the capacity minus its size.
    /// </summary>
    protected Stack<int> deadList;
    protected List<IParticleUpdater> updaters;
    protected List<IParticleEmitter> emitters;
    protected bool additive;
    protected Texture2D texture;
    protected Shader shader;

    // Get/Set

    public bool Additive { get { return additive; } set { additive = value; } }
    public Texture2D Texture { get { return texture; } set { texture = value; } }
    public Shader Shader { get { return shader; } set { shader = value; } }

    public int ParticleCount { get { return particles.Length - deadList.Count; } }
    public List<IParticleUpdater> Updaters { get { return updaters; } }
    public List<IParticleEmitter> Emitters { get { return emitters; } }

    // Functions

    public ParticleSystem(int capacity)
    {
      particles = new Particle[capacity];
      deadList = new Stack<int>();
      emitters = new List<IParticleEmitter>();
      updaters = new List<IParticleUpdater>();

      for (int i = 0; i < particles.Length; ++i)
      {
        // Particles are stored by value in the array, so every slot exists from the start and only
        // its alive flag marks it as in use.
        particles[i].alive = false;
        deadList.Push(i);
      }
    }

    public void Update(float dtMillis)
    {
      // update every particle, check that it is alive, release it if it isn't,
      // also integrate its velocity and position.
      for (int i = 0; i < particles.Length; ++i)
      {
        if (particles[i].alive)
        {
          // Apply updaters
          foreach (IParticleUpdater u in updaters)
          {
            u.UpdateParticle(ref particles[i]);
          }
          // An updater kills a particle by clearing alive. Its slot is freed at once and it skips
          // integration.
          if (!particles[i].alive) { deadList.Push(i); continue; }

          // Apply the Euler method
          Vector2 acc = particles[i].forceAccum / particles[i].mass;

          // Velocity is updated before position, so the position step uses the new velocity. A
          // mass of 0 gives an infinite or NaN acceleration rather than an exception.
          particles[i].vel += acc * dtMillis;
          particles[i].pos += particles[i].vel * dtMillis;
          particles[i].rot += particles[i].angvel * dtMillis;
          particles[i].life += dtMillis;
        }
      }

      // now check the emitters and ask them to boot in some particles from the dead list
      foreach (IParticleEmitter emit in emitters)
      {
        emit.Update(dtMillis);
        // Emitters run in list order, so an earlier one can take every free slot before a later
        // one gets any.
        while (emit.CanEmit && deadList.Count > 0)
        {
          int idx = deadList.Pop();
          emit.Emit(ref particles[idx]);
          particles[idx].alive = true;
          // These are set after Emit, so they override whatever the emitter wrote. A new particle
          // first moves on the next Update.
          particles[idx].life = 0.0f;
        }
      }
    }

    public void Draw(Renderer renderer, Camera camera, float parallax)
    {
      if (shader != null)
      {
        // The sprite is built once, sized to the whole pool, and refilled from the array on every
        // draw. The return skips the texture path.
        if (sprites == null)
        {
          sprites = new ParticleSystemSprite(particles.Length);
        }
        sprites.Setup(particles, camera, parallax);
        renderer.DrawShadedSprite(sprites, shader);
        return;
      }

      // Draw every particle, particles are responsible for figuring out their own size, etc.

      Vector2 center = new Vector2(texture.Width / 2, texture.Height / 2);
      // Scale is size times texel, so size is in pixels: size 32 on a 64-pixel-wide texture gives
      // a scale of 0.5. The center uses integer division, so a 5-pixel-wide texture pivots at 2.
      Vector2 texel = new Vector2(1.0f / texture.Width, 1.0f / texture.Height);

      for (int i = 0; i < particles.Length; ++i)
      {
        if (particles[i].alive)
        {
          // Draw the particle
          renderer.DrawSprite(texture, particles[i].pos, particles[i].color, particles[i].rot, center, particles[i].size * texel, SpriteEffects.None, 0.0f, camera, parallax, additive);
        }
      }

    }

  }
}
