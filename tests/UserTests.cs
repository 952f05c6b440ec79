/*
 * Tests user and calibration events against the scripted user module, and checks that disposing a
 * UserGenerator unregisters its callbacks. Events fire during WaitAndUpdateAll, so each check
 * follows the frame that should raise it.
 */
using System;
using System.Collections.Generic;
using RALRORIO.OpenNI;
using Xunit;

// The stand-in module's script: user 1 is in view on frames 1 to 30, user 2 from frame 10 on.
public class UserTests {
	[Fact]
	public void FollowsUsers() {
		var seen = new List<string>();
		using (var context = new Context())
		using (var users = new UserGenerator(context, null)) {
			users.UserEntered += u => seen.Add("entered " + u);
			users.UserLeft += u => seen.Add("left " + u);
			context.Start();
			var counts = new List<int>();
			// A count is taken after each of 31 frames, so index 0 is frame 1, index 9 is frame 10
			// and index 30 is frame 31, one frame after user 1's last.
			for (int frame = 1; frame <= 31; frame++) { context.WaitAndUpdateAll(); counts.Add(users.Count); }
			Assert.Equal(new[] { "entered 1", "entered 2", "left 1" }, seen);
			Assert.Equal(new[] { 1, 2, 1 }, new[] { counts[0], counts[9], counts[30] });
			context.Stop();
		}
	}

	[Fact]
	public void CalibratesAndTracksSkeletons() {
		var seen = new List<string>();
		using (var context = new Context())
		using (var users = new UserGenerator(context, null)) {
			users.CalibrationStart += u => seen.Add("start " + u);
			users.CalibrationEnd += (u, success) => seen.Add("end " + u + " " + success);
			context.Start();
			context.WaitAndUpdateAll();
			users.RequestSkeletonCalibration(1, true);
			// Starting tracking before calibration has finished fails with the invalid-operation
			// status.
			var e = Assert.Throws<Exception>(() => users.StartSkeletonTracking(1));
			Assert.Equal("00010012: This operation is invalid!", e.Message);
			// The calibration start and end events arrive over the next two updates.
			context.WaitAndUpdateAll();
			context.WaitAndUpdateAll();
			Assert.Equal(new[] { "start 1", "end 1 True" }, seen);
			users.StartSkeletonTracking(1);
			Assert.True(users.IsSkeletonTracking(1));
			users.StopSkeletonTracking(1);
			Assert.False(users.IsSkeletonTracking(1));
			users.ResetSkeleton(1);
			// After ResetSkeleton, starting tracking fails again.
			Assert.Throws<Exception>(() => users.StartSkeletonTracking(1));
			// These two calls only need to complete without throwing.
			users.SetSkeletonSmoothing(0.5f);
			users.SetJointActive(SkeletonJoint.RightFoot, true);
			context.Stop();
		}
	}

	[Fact]
	public void DisposeUnregistersCallbacksOnce() {
		var seen = new List<ushort>();
		using (var context = new Context()) {
			// This is not in a using block because the test disposes it itself, twice.
			var users = new UserGenerator(context, null);
			users.UserEntered += seen.Add;
			context.Start();
			users.Dispose();
			// User 1 enters on frame 1, so an empty list shows the handler was unregistered.
			for (int frame = 1; frame <= 10; frame++) context.WaitAndUpdateAll();
			Assert.Empty(seen);
			// A second Dispose must neither throw nor unregister again.
			users.Dispose();
			context.Stop();
		}
	}
}
