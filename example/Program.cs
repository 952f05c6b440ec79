/*
 * Opens a context, creates depth, image, user and scene nodes on it, prints each module failure
 * recorded during creation, and then maps the image onto the depth viewpoint. User events form a
 * chain: entering requests a forced calibration, and a successful calibration end starts skeleton
 * tracking. The set of users in view is kept for reporting. Frames are pulled with
 * WaitAndUpdateAll, and every tenth frame prints raw first pixels and a per-user count of labelled
 * pixels.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RALRORIO.OpenNI;

// Uses the library as a game would: every node, the user events, then 45 frames.
class Program {
	static void Main() {
		using (var context = new Context())
		using (var errors = new ErrorCollection()) {
			var depth = new DepthGenerator(context, errors);
			var image = new ImageGenerator(context, errors);
			var users = new UserGenerator(context, errors);
			var scene = new SceneAnalyzer(context, errors);
			// Check throws for any failed status, so catching each one prints every failure
			// instead of stopping at the first.
			foreach (Status status in errors) {
				try { Context.Check(status); } catch (Exception e) { Console.WriteLine("A module failed: " + e.Message); }
			}
			image.ViewPoint = depth;
			Console.WriteLine("Image seen from the depth viewpoint: " + image.IsViewPointAs(depth));

			// A SortedSet reports users in ascending order and ignores an entry for a user already
			// present.
			var inView = new SortedSet<ushort>();
			users.UserEntered += u => { Console.WriteLine("User {0} entered", u); inView.Add(u); users.RequestSkeletonCalibration(u, true); };
			users.UserLeft += u => { Console.WriteLine("User {0} left", u); inView.Remove(u); };
			users.CalibrationStart += u => Console.WriteLine("Calibrating user {0}", u);
			users.CalibrationEnd += (u, success) => {
				Console.WriteLine("Calibration of user {0} {1}", u, success ? "succeeded" : "failed");
				if (success) users.StartSkeletonTracking(u);
			};

			context.Start();
			for (int frame = 1; frame <= 45; frame++) {
				context.WaitAndUpdateAll();
				// Of the 45 frames, only frames 10, 20, 30 and 40 are reported.
				if (frame % 10 != 0) continue;
				Console.WriteLine("Frame {0}: depth {1}, image ({2}, {3}, {4}), {5} user(s)", frame, Marshal.ReadInt16(depth.Map),
					Marshal.ReadByte(image.Map), Marshal.ReadByte(image.Map, 1), Marshal.ReadByte(image.Map, 2), users.Count);
				foreach (ushort u in inView) {
					int pixels = 0;
					// Treats the label map as 400 by 300 entries of 16 bits each, so entry i sits
					// at byte i * 2, giving 120000 reads for each user.
					for (int i = 0; i < 400 * 300; i++) if (Marshal.ReadInt16(scene.LabelMap, i * 2) == u) pixels++;
					Console.WriteLine("  user {0}: {1} pixels labelled, tracked: {2}", u, pixels, users.IsSkeletonTracking(u));
				}
			}
			// Generation is stopped before the context is disposed at the end of the using block.
			context.Stop();
			users.Dispose();
		}
	}
}
