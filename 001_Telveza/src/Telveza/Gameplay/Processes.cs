using Microsoft.Xna.Framework;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Application;

namespace Telveza.Gameplay
{
		/// <summary>
		/// Normal- waits for a specified number of milliseconds
		/// </summary>
		public class WaitProcess : Process
		{
			private float ticksLeft;

			public WaitProcess(float nMilliseconds)
			{
				this.ticksLeft = nMilliseconds;
			}

			public bool IsFinished
			{
				get { return ticksLeft <= 0; }
			}

			public void Update()
			{
				// The time is counted down by the frame time in milliseconds, so it finishes on
				// the first update that takes the total to zero or below.
				ticksLeft -= ApplicationMgr.Instance.DT;
			}
		}

		public abstract class CameraController
		{
			Camera camera;

			public Camera Camera
			{
				get { return camera; }
				set { camera = value; }
			}

			public abstract void UpdateCamera();
		}

		/// <summary>
		/// Normal- moves the camera between two points in a specified number of milliseconds
		/// </summary>
		public class MoveCameraProcess : CameraController, Process
		{
			private Vector2 start, end;
			private float totalMS, currentMS;

			public MoveCameraProcess(Camera cam, Vector2 start, Vector2 end, int totalMS)
			{
				currentMS = 0;
				this.totalMS = totalMS;
				this.start = start;
				this.end = end;
				this.Camera = cam;
			}

			public override void UpdateCamera()
			{
				
			}

			public void Update()
			{
				currentMS += ApplicationMgr.Instance.DT;
                // The ratio is held at one, so the last update leaves the camera on the end point.
                // With totalMS and the elapsed time both zero it is not a number.
                Camera.Position = Vector2.Lerp(start, end, System.Math.Min(currentMS / totalMS, 1));
			}

			public float AmountComplete
			{
				get { return currentMS / totalMS; }
			}

			public bool IsFinished
			{
				// A strict comparison, so the process stays unfinished on the update where the
				// camera reaches the end point exactly.
				get { return currentMS > totalMS; }
			}
		}


}
