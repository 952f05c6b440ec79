/*
 * Declares the sequential value records and the raw OpenNI C entry points that the wrapper types
 * call through P/Invoke. Native objects are reached only through pointers to empty structs, so
 * managed code never reads inside a context, node or error list. Most calls return a uint status
 * for the caller to check, and new objects come back through out-pointers. Enumeration errors are
 * walked from a first entry through next entries. Each callback registration writes a handle
 * through a void**, and that handle must later be passed to the matching unregister call.
 */
using System;
using System.Runtime.InteropServices;

namespace RALRORIO.OpenNI {
	/// <summary>
	/// Sequential layout keeps X, Y and Z as three consecutive floats in declared order, matching a
	/// native three-float vector.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3 {
		public float X;
		public float Y;
		public float Z;
		/// <summary>
		/// Formats as plain "X, Y, Z" without braces, for example "1, 2, 3".
		/// </summary>
		public override string ToString() {
			return String.Format("{0}, {1}, {2}", X, Y, Z);
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct Matrix3x3 {
		/// <summary>
		/// A fixed buffer stores the nine floats inline in the struct itself, so indexing it
		/// requires unsafe code.
		/// </summary>
		public fixed float Elements[9];
	}

	/// <summary>
	/// These empty structs exist only as distinct pointer types for opaque native handles, and no
	/// pointer to them is ever dereferenced.
	/// </summary>
	internal struct XnContext {}
	internal struct XnInternalNodeData {}
	internal struct XnEnumerationErrors {}
	internal struct XnModuleError {}

	/// <summary>
	/// An empty enum gives the joint parameter its own type while still passing an int-sized value.
	/// </summary>
	internal enum XnSkeletonJoint {}
	/// <summary>
	/// The cookie is the pointer supplied at registration. Any delegate handed to native code must
	/// stay referenced on the managed side while it is registered, or the garbage collector may
	/// reclaim it.
	/// </summary>
	internal unsafe delegate void XnUserHandler(XnInternalNodeData* node, uint user, void* cookie);
	internal unsafe delegate void XnCalibrationEnd(XnInternalNodeData* node, uint user, int success, void* cookie);

	/// <summary>
	/// The native OpenNI 1.x C API, from Debian's libOpenNI.so.
	/// </summary>
	internal static unsafe class Unsafe {
		/// <summary>
		/// The runtime resolves this bare name to the platform's library file, such as libOpenNI.so
		/// on Linux.
		/// </summary>
		const string Lib = "OpenNI";
		/// <summary>
		/// Returns a pointer to a C string of text describing the status code.
		/// </summary>
		[DllImport(Lib)] public static extern sbyte* xnGetStatusString(uint status);
		/// <summary>
		/// Writes the new context through the double pointer; xnShutdown later releases it.
		/// </summary>
		[DllImport(Lib)] public static extern uint xnInit(XnContext** context);
		[DllImport(Lib)] public static extern uint xnEnumerationErrorsAllocate(XnEnumerationErrors** errors);
		/// <summary>
		/// The int selects the kind of node to build. The node comes back through the out-pointer,
		/// and modules that failed are recorded in errors.
		/// </summary>
		[DllImport(Lib)] public static extern uint xnCreateAnyProductionTree(XnContext* context, int type, void* query, XnInternalNodeData** node, XnEnumerationErrors* errors);
		[DllImport(Lib)] public static extern uint xnStartGeneratingAll(XnContext* context);
		[DllImport(Lib)] public static extern uint xnStopGeneratingAll(XnContext* context);
		[DllImport(Lib)] public static extern uint xnWaitAndUpdateAll(XnContext* context);
		/// <summary>
		/// Waits for new data on the given node only, rather than on every node, before updating.
		/// </summary>
		[DllImport(Lib)] public static extern uint xnWaitOneUpdateAll(XnContext* context, XnInternalNodeData* node);
		[DllImport(Lib)] public static extern void xnShutdown(XnContext* context);
		[DllImport(Lib)] public static extern uint xnEnumerationErrorsClear(XnEnumerationErrors* errors);
		[DllImport(Lib)] public static extern void xnEnumerationErrorsFree(XnEnumerationErrors* errors);
		/// <summary>
		/// GetFirst starts the walk, GetNext advances from an entry, and GetCurrentError reads the
		/// status stored at an entry.
		/// </summary>
		[DllImport(Lib)] public static extern XnModuleError* xnEnumerationErrorsGetFirst(XnEnumerationErrors* errors);
		[DllImport(Lib)] public static extern XnModuleError* xnEnumerationErrorsGetNext(XnModuleError* it);
		[DllImport(Lib)] public static extern uint xnEnumerationErrorsGetCurrentError(XnModuleError* it);
		/// <summary>
		/// These map pointers refer to native frame buffers that each update refreshes. Depth and
		/// label entries are 16 bits wide, and image entries are bytes.
		/// </summary>
		[DllImport(Lib)] public static extern ushort* xnGetDepthMap(XnInternalNodeData* node);
		[DllImport(Lib)] public static extern byte* xnGetImageMap(XnInternalNodeData* node);
		[DllImport(Lib)] public static extern ushort* xnGetLabelMap(XnInternalNodeData* node);
		[DllImport(Lib)] public static extern uint xnSetViewPoint(XnInternalNodeData* node, XnInternalNodeData* other);
		[DllImport(Lib)] public static extern uint xnResetViewPoint(XnInternalNodeData* node);
		/// <summary>
		/// Flags cross the boundary as int, with nonzero meaning true.
		/// </summary>
		[DllImport(Lib)] public static extern int xnIsViewPointAs(XnInternalNodeData* node, XnInternalNodeData* other);
		[DllImport(Lib)] public static extern int xnIsViewPointSupported(XnInternalNodeData* node, XnInternalNodeData* other);
		[DllImport(Lib)] public static extern ushort xnGetNumberOfUsers(XnInternalNodeData* node);
		[DllImport(Lib)] public static extern int xnIsSkeletonTracking(XnInternalNodeData* node, uint user);
		[DllImport(Lib)] public static extern uint xnStartSkeletonTracking(XnInternalNodeData* node, uint user);
		[DllImport(Lib)] public static extern uint xnStopSkeletonTracking(XnInternalNodeData* node, uint user);
		[DllImport(Lib)] public static extern uint xnResetSkeleton(XnInternalNodeData* node, uint user);
		[DllImport(Lib)] public static extern uint xnRequestSkeletonCalibration(XnInternalNodeData* node, uint user, int force);
		[DllImport(Lib)] public static extern uint xnSetSkeletonSmoothing(XnInternalNodeData* node, float factor);
		[DllImport(Lib)] public static extern uint xnSetJointActive(XnInternalNodeData* node, XnSkeletonJoint joint, int state);
		/// <summary>
		/// The handle written through the last argument is what the matching unregister call takes.
		/// </summary>
		[DllImport(Lib)] public static extern uint xnRegisterUserCallbacks(XnInternalNodeData* node, XnUserHandler newUser, XnUserHandler lostUser, void* cookie, void** callback);
		[DllImport(Lib)] public static extern uint xnRegisterCalibrationCallbacks(XnInternalNodeData* node, XnUserHandler start, XnCalibrationEnd end, void* cookie, void** callback);
		[DllImport(Lib)] public static extern void xnUnregisterUserCallbacks(XnInternalNodeData* node, void* callback);
		[DllImport(Lib)] public static extern void xnUnregisterCalibrationCallbacks(XnInternalNodeData* node, void* callback);
	}
}
