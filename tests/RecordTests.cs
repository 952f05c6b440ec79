/*
 * Checks the ToString formats of the value records and the message Context.Check builds from a
 * status.
 */
using System;
using RALRORIO.OpenNI;
using Xunit;

public class RecordTests {
	[Fact]
	public void RecordsDescribeTheirValues() {
		var pn = new PositionNormal { Normal = new Vector3 { X = 1, Y = 2, Z = 3 }, Position = new Vector3 { X = 4, Y = 5, Z = 6 } };
		// PositionNormal wraps each vector in braces and ends with a trailing comma.
		Assert.Equal("Normal = {1, 2, 3}, Position = {4, 5, 6},", pn.ToString());
		Assert.Equal("640, 480, 30", new MapOutputMode { Width = 640, Height = 480, FramesPerSecond = 30 }.ToString());
		Assert.Equal("1.5, 0.25", new FieldOfView { Horizontal = 1.5, Vertical = 0.25 }.ToString());
	}

	[Fact]
	public void CheckThrowsWithOpenNIText() {
		Context.Check(Status.Ok);
		var e = Assert.Throws<Exception>(() => Context.Check((Status)0x1001D));
		// The message is the status as eight uppercase hex digits, then a colon and the library's
		// text.
		Assert.Equal("0001001D: Can't create any node of the requested type!", e.Message);
	}
}
