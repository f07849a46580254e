/*
 * Keeps up to five serialized level snapshots, each with a matching screenshot, ordered oldest to
 * newest, and mirrors them to numbered files in a Checkpoints folder. AddCheckpoint only queues a
 * request. The snapshot is taken on the next Update or NewLevelLoaded, which serializes the
 * current level with BinaryFormatter and asks the game perspective for a screenshot. Loading a
 * checkpoint installs a new GamePerspective and moves that entry to the end. A dirty flag makes
 * SaveOut rewrite files only after something changed.
 */
using System.Collections.Generic;
using System.Linq;
using Telveza.Interface;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Telveza.Application;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;

namespace Telveza.Gameplay {
	public class CheckpointRepository {

		/// <summary>
		/// savedGames and screenShots are parallel lists, so index i in one belongs with index i in
		/// the other, and every add, remove or reorder must touch both.
		/// </summary>
		List<byte[]> savedGames = new List<byte[]>();
		List<ScreenShot> screenShots = new List<ScreenShot>();
		
		const int MAX_CHECKPOINTS = 5;
		/// <summary>
		/// Number of Update calls the checkpoint notice stays on screen.
		/// </summary>
		const int DRAW_FRAMES = 60;

		bool checkpointRequest = false;
		bool drawItTooRequest;
		bool dirty;
		int drawFrames = 0;

		static CheckpointRepository instance;

		/// <summary>
		/// Missing files are skipped, so entries are packed by index; if only checkpoint1 and
		/// checkpoint3 exist, they become entries 0 and 1.
		/// </summary>
		private CheckpointRepository() {
			if (!Directory.Exists("Checkpoints/")) {
				return;
			}

			for (int i = 0; i < MAX_CHECKPOINTS; i++) {
				if (File.Exists("Checkpoints/checkpoint" + i)) {
					FileStream checkpointFile = new FileStream("Checkpoints/checkpoint" + i, FileMode.Open);
					byte[] fileBuffer = new byte[checkpointFile.Length];
					checkpointFile.Read(fileBuffer, 0, (int)checkpointFile.Length);
					savedGames.Add(fileBuffer);
					checkpointFile.Close();

					ScreenShot newScreenShot = new ScreenShot("Checkpoints/checkpointss" + i);
					screenShots.Add(newScreenShot);
				}
			}

		}

		public void NewLevelLoaded() {
			drawFrames = 0;
			// Queues a checkpoint without the on-screen notice, takes it at once and writes it to
			// disk.
			AddCheckpoint(false);
			ProcessCheckpointRequest();
			SaveOut();
		}

		public bool LoadCheckpoint() {
			if (savedGames.Count > 0) {
				LoadCheckpoint(SaveGameCount - 1);
				return true;
			} else {
				return false;
			}
		}

		public void LoadCheckpoint(int gameIndex) {
			GamePerspective checkpoint = new GamePerspective();
			ApplicationMgr.Instance.CurrentPerspective = checkpoint;
			checkpoint.LoadLevel(savedGames[gameIndex], false);

			// Loading the newest entry needs no reorder and no write.
			if (gameIndex != SaveGameCount -1) {
				// move that one to the end, keeping the others in age order
				byte[] savedGame = savedGames[gameIndex];
				savedGames.RemoveAt(gameIndex);
				savedGames.Add(savedGame);

				ScreenShot screenShot = screenShots[gameIndex];
				screenShots.RemoveAt(gameIndex);
				screenShots.Add(screenShot);

				dirty = true;
				SaveOut();
			}
		}

		public int SaveGameCount {
			get { return savedGames.Count; }
		}

		public Texture2D GetScreenShot(int gameIndex) {
			return screenShots[gameIndex].Texture;
		}

		public void AddCheckpoint() {
			AddCheckpoint(true);
		}

		/// <summary>
		/// Only sets flags, so several calls before the next Update yield one checkpoint, using the
		/// draw flag from the last call.
		/// </summary>
		public void AddCheckpoint(bool andDrawItToo) {
			checkpointRequest = true;
			drawItTooRequest = andDrawItToo;
		}

		public void Update() {
			ProcessCheckpointRequest();
			if (drawFrames > 0) {
				drawFrames--;
			}
		}

		public void Draw(Renderer renderer) {
			Resolution r = Resolution.Native;
			if (drawFrames > 0) {
				renderer.BeginLayer(false);
				// Black text one pixel down and right, then white text on top, gives a drop
				// shadow.
				renderer.DrawText("checkpoint", Renderer.PixelFont, new Vector2(r.ScreenWidth / 2 + 1, r.ScreenHeight / 2 + 1), true, Color.Black, false);
				renderer.DrawText("checkpoint", Renderer.PixelFont, new Vector2(r.ScreenWidth / 2, r.ScreenHeight / 2), true, Color.White, false);
				renderer.EndLayer();
			}
		}

		public static CheckpointRepository Instance {
			get {
				if (instance == null) {
					instance = new CheckpointRepository();
				}
				return instance;
			}
		}

		private void ProcessCheckpointRequest() {
			if (!checkpointRequest) {
				return;
			}

			GamePerspective gamePerspective = GamePerspective.Current;

			MemoryStream memoryStream = new MemoryStream();

			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(memoryStream, gamePerspective.Level);
			savedGames.Add(memoryStream.ToArray());

			ScreenShot s = new ScreenShot();
			gamePerspective.RequestScreenShot(s);
			screenShots.Add(s);

			// Each request adds exactly one entry, so dropping index 0 once holds the count at
			// MAX_CHECKPOINTS; a sixth checkpoint evicts the oldest.
			if (savedGames.Count > MAX_CHECKPOINTS) {
				savedGames.RemoveAt(0);
				screenShots.RemoveAt(0);
			}

			if (drawItTooRequest) {
				drawFrames = DRAW_FRAMES;
			}

			checkpointRequest = false;
			drawItTooRequest = false;

			dirty = true;
		}

		public void OnQuit() {
			SaveOut();
		}

		private void SaveOut() {

			if (dirty) {
				Directory.CreateDirectory("Checkpoints/");
				// Files are named by list position, so after a reorder the file numbers follow age
				// order.
				for (int i = 0; i < savedGames.Count; i++) {
					FileStream checkpointFile = new FileStream("Checkpoints/checkpoint" + i, FileMode.Create);
					checkpointFile.Write(savedGames[i], 0, savedGames[i].Length);
					checkpointFile.Close();

					screenShots[i].Texture.Save("Checkpoints/checkpointss" + i, ImageFileFormat.Png);
				}
				dirty = false;
			}
	
		}

	}
}
