/*
 * Tests context start and stop, frame updates and the error collection against the depth sample
 * module. Test parallelization is turned off for the whole assembly, so only one test's context
 * exists at a time.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RALRORIO.OpenNI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ContextTests {
	// SampleDepth: 400x300, pixel (x, y) = x + y + frame number. Its thread crashes
	// when a context is shut down while generating, so each test stops first.
	static int Depth(DepthGenerator depth, int x, int y) { return Marshal.ReadInt16(depth.Map, (y * 400 + x) * 2); }

	[Fact]
	public void OpensAndRunsAContext() {
		using (var context = new Context()) {
			var depth = new DepthGenerator(context, null);
			Assert.Equal(Status.Ok, context.Start());
			context.WaitAndUpdateAll();
			int frame = Depth(depth, 0, 0);
			// Pixel (0, 0) holds the frame number, so (3, 4) must hold that value plus 3 + 4.
			Assert.Equal(frame + 7, Depth(depth, 3, 4));
			context.WaitAndUpdateAll();
			// Each update must advance the frame number.
			Assert.True(Depth(depth, 0, 0) > frame);
			Assert.Equal(Status.Ok, context.Stop());
		}
	}

	[Fact]
	public void WaitsForOneGenerator() {
		using (var context = new Context()) {
			var depth = new DepthGenerator(context, null);
			context.Start();
			Assert.Equal(Status.Ok, depth.Wait());
			int frame = Depth(depth, 0, 0);
			Assert.Equal(Status.Ok, depth.Wait());
			Assert.True(Depth(depth, 0, 0) > frame);
			context.Stop();
		}
	}

	[Fact]
	public void ErrorCollectionHoldsTheStatusesOfFailedModules() {
		using (var context = new Context())
		using (var errors = new ErrorCollection()) {
			// Creating the node records exactly one failed-module status, and Clear then empties
			// the collection.
			new DepthGenerator(context, errors);
			Assert.Equal(new[] { (Status)0x10022 }, new List<Status>(Iterate(errors)));
			errors.Clear();
			Assert.Empty(Iterate(errors));
		}
	}

	/// <summary>
	/// Turns the foreach pattern into an IEnumerable&lt;Status&gt; so that List and Assert.Empty
	/// can consume it.
	/// </summary>
	static IEnumerable<Status> Iterate(ErrorCollection errors) { foreach (Status s in errors) yield return s; }
}
