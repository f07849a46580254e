/*
 * Runs the editor loop until the form closes: draw, add elapsed ticks to a backlog, run fixed 1/60
 * s updates for each full target interval, then pump window messages.
 */
using System;

namespace LevelEditor
{
	/// <summary>
	/// Provides a simulation loop that runs at a target frame rate.
	/// </summary>
	class Simulator
	{
		public const float TARGET = 16.666666f;

		static int prevFrameTime;
		static int drawTime;
		static float frameMakeup;

		public static void Reset()
		{
			prevFrameTime = 0;
			drawTime = 0;
			frameMakeup = 0;
		}

		public static void Run(EditorForm form)
		{
			form.Show();

			while (form.Created)
			{
				form.Draw();

				prevFrameTime = drawTime;
				drawTime = Environment.TickCount;

				if (prevFrameTime == 0)
				{
					prevFrameTime = drawTime;
				}
				else
				{
					frameMakeup += drawTime - prevFrameTime;

					// For example, 40 ms of backlog gives two updates and carries about 6.67 ms
					// forward.
					while (frameMakeup >= TARGET)
					{
						form.Update(1.0f / 60.0f);

						frameMakeup -= TARGET;
					}
				}

				System.Windows.Forms.Application.DoEvents();
			}
		}
	}
}
