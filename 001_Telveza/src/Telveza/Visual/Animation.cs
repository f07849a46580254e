using System;

namespace Telveza.Visual
{
	/// <summary>
	/// Steps through a range of sprite frames at a fixed rate,
	/// optionally a limited number of times
	/// </summary>
	public class Animation : ICloneable
	{
		/// <summary>
		/// Milliseconds per frame
		/// </summary>
		private float step;
		private float currstep;
		private int frame;
		private int startFrame;
		/// <summary>
		/// -1 numFrames means unbounded: frame never equals startFrame + numFrames, so it keeps
		/// counting up.
		/// </summary>
		private int numFrames = -1;

		/// <summary>
		/// Remaining repeats; -1 repeats forever
		/// </summary>
		private int nRepeats = -1;

		public Animation()
		{
		}

		public Animation(float fps)
		{
			// step is milliseconds per frame: 10 fps gives 100 ms.
			step = 1000f / fps;
		}

		public Animation(float fps, int numFrames)
		{
			step = 1000f / fps;
			this.numFrames = numFrames;
		}

		public Animation(float fps, int startFrame, int numFrames, int repeats)
		{
			step = 1000f / fps;
			this.startFrame = startFrame;
			this.numFrames = numFrames;
			nRepeats = repeats;
			frame = startFrame;
		}

		public Animation(float fps, int startFrame, int numFrames)
		{
			step = 1000f / fps;
			this.startFrame = startFrame;
			this.numFrames = numFrames;
			frame = startFrame;
		}

		public object Clone()
		{
			Animation copy = new Animation();
			copy.step = step;
			copy.currstep = currstep;
			copy.frame = frame;
			copy.startFrame = startFrame;
			copy.numFrames = numFrames;
			copy.nRepeats = nRepeats;
			return copy;
		}

		public void Reset()
		{
			Reset(startFrame);
		}

		public void Reset(int frame)
		{
			currstep = 0f;
			this.frame = frame;
		}

		public float FPS
		{
			get { return 1000f / step; }
		}

		public int StartFrame
		{
			get { return startFrame; }
		}

		public int NumFrames
		{
			get { return numFrames; }
		}

		public int Frame
		{
			get { return frame; }
		}

		/// <summary>
		/// Advances the animation by the elapsed time
		/// </summary>
		public void Update(float elapsedMillis)
		{
			currstep += elapsedMillis;

			// A loop instead of an if, so one long frame time can advance several frames at once.
			while (currstep > step)
			{
				//stay on the last frame once the repeats are used up
				if (frame + 1 != numFrames + startFrame || nRepeats != 0)
					frame++;

				if (frame == startFrame + numFrames)
				{
					frame = startFrame;
					// A count of 0 or -1 both become -1, so once the count reaches 0 and the
					// animation wraps, it then repeats forever.
					nRepeats = nRepeats > 0 ? nRepeats - 1 : -1;
				}

				currstep -= step;
			}
		}
	}
}
