/*
 * Tests colour frames, user labels and viewpoint sharing on small scripted nodes. Each test starts
 * the context, pulls frames, reads raw native maps with Marshal at computed offsets, and stops
 * before disposal.
 */
using System;
using System.Runtime.InteropServices;
using RALRORIO.OpenNI;
using Xunit;

// Image and scene nodes come from the stand-in module in stubs/.
public class NodeTests {
	[Fact]
	public void ReadsColourFrames() {
		using (var context = new Context()) {
			var image = new ImageGenerator(context, null);
			context.Start();
			for (int frame = 1; frame <= 2; frame++) {
				context.WaitAndUpdateAll();
				// Image pixels take 3 bytes in rows of 400, so (5, 3) starts at (3 * 400 + 5) * 3
				// = 3615. Its bytes are expected to be x, y and the frame number.
				int at = (3 * 400 + 5) * 3;
				Assert.Equal(new byte[] { 5, 3, (byte)frame }, new[] { Marshal.ReadByte(image.Map, at), Marshal.ReadByte(image.Map, at + 1), Marshal.ReadByte(image.Map, at + 2) });
			}
			context.Stop();
		}
	}

	[Fact]
	public void ReadsUserLabels() {
		using (var context = new Context()) {
			var scene = new SceneAnalyzer(context, null);
			Func<int, int, short> label = (x, y) => Marshal.ReadInt16(scene.LabelMap, (y * 400 + x) * 2);
			context.Start();
			context.WaitAndUpdateAll();
			// After frame 1, only user 1 is labelled, at (100, 100).
			Assert.Equal(new short[] { 1, 0, 0 }, new[] { label(100, 100), label(300, 100), label(100, 260) });
			for (int frame = 2; frame <= 10; frame++) context.WaitAndUpdateAll();
			// By frame 10, user 2 is labelled at (300, 100), while (200, 100) stays 0.
			Assert.Equal(new short[] { 1, 2, 0 }, new[] { label(100, 100), label(300, 100), label(200, 100) });
			context.Stop();
		}
	}

	[Fact]
	public void SharesAViewPoint() {
		using (var context = new Context()) {
			var depth = new DepthGenerator(context, null);
			var image = new ImageGenerator(context, null);
			Assert.True(image.IsViewPointSupported(depth));
			image.ViewPoint = depth;
			Assert.True(image.IsViewPointAs(depth));
			// Assigning null clears the shared viewpoint.
			image.ViewPoint = null;
			Assert.False(image.IsViewPointAs(depth));
			Assert.False(depth.IsViewPointSupported(image));
			// Depth cannot take the image's viewpoint, so the setter throws with the status text
			// in the format Context.Check produces.
			var e = Assert.Throws<Exception>(() => depth.ViewPoint = image);
			Assert.Equal("00010012: This operation is invalid!", e.Message);
		}
	}
}
