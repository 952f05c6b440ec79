/*
 * Wraps a native sensor library in managed classes. A Context owns the native context pointer, and
 * each node type (depth, image, user, scene) builds its native production tree through Node.Create
 * against that context, then hands out native buffers as IntPtr. Native calls return a uint
 * status, and a nonzero status becomes an exception carrying the code in hex and the library's
 * status text. UserGenerator registers static delegates with native code, which route each
 * callback back to the right instance's managed events through a GCHandle cookie. A Context must
 * be built before any node, because Create reads context.handle. The second namespace keeps a
 * stack of handlers run on domain unload or process exit.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace RALRORIO.OpenNI {
	public struct PositionNormal {
		public Vector3 Normal;
		public Vector3 Position;
		public override string ToString() {
			// Doubled braces are literal braces, so each vector prints wrapped in { }, and the
			// text ends with a trailing comma.
			return String.Format("Normal = {{{0}}}, Position = {{{1}}},", Normal, Position);
		}
	}
	public struct MapOutputMode {
		public uint Width;
		public uint Height;
		public uint FramesPerSecond;
		public override string ToString() {
			// For example, Width 640, Height 480, FramesPerSecond 30 prints "640, 480, 30".
			return String.Format("{0}, {1}, {2}", Width, Height, FramesPerSecond);
		}
	}
	
	public struct FieldOfView {
		public double Horizontal;
		public double Vertical;
		public override string ToString() {
			return Horizontal + ", " + Vertical;
		}
	}
	/// <summary>
	/// Each value is a distinct power of two from 1 to 512, so several capabilities can be ORed
	/// into one mask.
	/// </summary>
	public enum Capability {
		UserPosition = 512,
		UserSkeleton = 256,
		UserPoseDetection = 128,
		Mirror = 64,
		LockAware = 32,
		FrameSync = 16,
		ExtendedSerialization = 8,
		ErrorState = 4,
		Cropping = 2,
		AlternativeViewPoint = 1,
	}
	/// <summary>
	/// Owns a native error-list pointer from construction until Dispose. Node.Create hands it to
	/// native code, which fills it, and foreach walks it through the struct iterator.
	/// </summary>
	public class ErrorCollection : IDisposable {
		internal unsafe XnEnumerationErrors *handle;
		/// <summary>
		/// fixed takes the address of the handle field so that the native allocator writes the new
		/// pointer straight into it.
		/// </summary>
		public unsafe ErrorCollection() { fixed (XnEnumerationErrors **p = &handle) Check(Unsafe.xnEnumerationErrorsAllocate(p)); }

		/// <summary>
		/// Zero is success. Otherwise X8 prints the status as eight upper-case hex digits, so 65537
		/// gives "00010001: " followed by the library's text for that code.
		/// </summary>
		internal static unsafe void Check(uint status) {
			if (status != 0) throw new Exception(string.Format("{0,0:X8}: {1}", status, new String (Unsafe.xnGetStatusString(status))));
		}
		[CLSCompliant(false)]
		public unsafe ErrorCollectionIterator GetEnumerator() {
			ErrorCollectionIterator enumerator;
			enumerator.errors = this;
			enumerator.iterator = Unsafe.xnEnumerationErrorsGetFirst(this.handle);
			enumerator.started = false;
			return enumerator;
		}
		private unsafe void Release() {
			Unsafe.xnEnumerationErrorsFree(handle);
			handle = null;
		}
		public unsafe void Clear() {
			uint status = Unsafe.xnEnumerationErrorsClear(handle);
			// Uses the same message format as Check, so a failed clear reads like any other failed
			// native call.
			if (status != 0) throw new Exception(string.Format("{0,0:X8}: {1}", status, new String (Unsafe.xnGetStatusString(status))));
		}
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				Unsafe.xnEnumerationErrorsFree(handle);
				// The handle is nulled after the free so the object no longer holds the released
				// pointer.
				handle = null;
			}
		}
		public void Dispose() {
			Dispose(true); GC.SuppressFinalize(this);
		}
	}
	
	
	/// <summary>
	/// Walks the native error list one node at a time. Each node yields its error as a Status.
	/// </summary>
	public struct ErrorCollectionIterator : System.Collections.Generic.IEnumerator<Status> {
		internal ErrorCollection errors;
		[CLSCompliant(false)]
		internal unsafe XnModuleError *iterator;
		/// <summary>
		/// False until the first MoveNext. That call only sets it and leaves the iterator on the
		/// head, so the head is reported.
		/// </summary>
		internal bool started;

		[CLSCompliant(false)]
		public unsafe ErrorCollectionIterator(ErrorCollection errors) {
			this.errors = errors;
			iterator = Unsafe.xnEnumerationErrorsGetFirst(errors.handle);
			started = false;
		}
		public unsafe void Reset() { iterator = Unsafe.xnEnumerationErrorsGetFirst(errors.handle); started = false; }
		
		public unsafe Status Current { get {
			// A null node reads as Status.Ok rather than going to native code with a null pointer.
			if (iterator == null) return Status.Ok;
			return (Status)Unsafe.xnEnumerationErrorsGetCurrentError(iterator);
		} }
		unsafe object System.Collections.IEnumerator.Current { get {
			if (iterator == null) return Status.Ok;
			return (Status)Unsafe.xnEnumerationErrorsGetCurrentError(iterator);
		} }
		
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool MoveNext() {
			if (iterator == null) return false;
			if (!started) return started = true;
			iterator = Unsafe.xnEnumerationErrorsGetNext(iterator);
			return iterator != null;
		}
		/// <summary>
		/// Nothing to release: the native list belongs to the ErrorCollection, not the iterator.
		/// </summary>
		public void Dispose() {}
	}
	
	
	/// <summary>
	/// Sequential layout keeps the fields in declared order so the struct can match a native
	/// layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DepthMetaData {
		public IntPtr Map;
	
		public IntPtr Data;
	
		public ushort Depth;
	
	}
	
	
	[StructLayout(LayoutKind.Sequential)]
	public struct SceneMetaData {
		public IntPtr Map;
	
		public IntPtr Labels;
	
	}
	
	
	/// <summary>
	/// Copies a string into unmanaged ANSI memory for native calls that take a char pointer. The
	/// memory stays valid until Dispose frees it.
	/// </summary>
	internal class StringToCharPtr : IDisposable {

		private IntPtr h_;

		public StringToCharPtr(string text) {
			h_ = Marshal.StringToHGlobalAnsi(text);
		}

		private void Release() { Marshal.FreeHGlobal(h_);}

		[CLSCompliant(false)]
		public unsafe sbyte * ToPointer() {
			return (sbyte *)h_.ToPointer();
		}
		
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) { Marshal.FreeHGlobal(h_); h_ = IntPtr.Zero; }
		}
		public void Dispose() {
			Dispose(true); GC.SuppressFinalize(this);
		}
	}
	
	/// <summary>
	/// Owns the native context that every node is created in. Start and Stop return their status to
	/// the caller, while the constructor and WaitAndUpdateAll throw on failure.
	/// </summary>
	public class Context : IDisposable {

		internal unsafe XnContext *handle;
		/// <summary>
		/// The native init writes the new context pointer into handle through the fixed address. A
		/// failure throws, so no usable object is handed out.
		/// </summary>
		public unsafe Context() { fixed (XnContext **p = &handle) Check(Unsafe.xnInit(p)); }
		/// <summary>
		/// The status is returned, not thrown. Pass it to Context.Check(Status) to turn a failure
		/// into an exception.
		/// </summary>
		public unsafe Status Start() { unsafe {
			return (Status)Unsafe.xnStartGeneratingAll(handle);
		} }
		public unsafe Status Stop() { unsafe {
			return (Status)Unsafe.xnStopGeneratingAll(handle);
		} }
		public unsafe void WaitAndUpdateAll() { unsafe {
			// Routed through ErrorCollection.Check, so a failed update throws instead of returning
			// a code.
			ErrorCollection.Check(Unsafe.xnWaitAndUpdateAll(handle) );
		} }
		private unsafe void Shutdown() { Unsafe.xnShutdown(handle);handle = null;}
		static unsafe void Check(uint status) {
			if (status != 0) throw new Exception(string.Format("{0,0:X8}: {1}", status, new String (Unsafe.xnGetStatusString(status))));
		}
		/// <summary>
		/// Accepts the Status values that Start, Stop and Generator.Wait return. The value is cast
		/// to int only for the hex text and to uint for the native status lookup.
		/// </summary>
		public static unsafe void Check(Status status) {
			if (status != Status.Ok) throw new Exception(string.Format("{0,0:X8}: {1}", (int)status, new String (Unsafe.xnGetStatusString((uint)status))));
		}
		/// <summary>
		/// Shuts the native context down and nulls handle. Nodes keep a reference to this object
		/// and read context.handle, so a node used after this sees a null context pointer.
		/// </summary>
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				Unsafe.xnShutdown(handle);
				handle = null;
			}
		}
		public void Dispose() {
			Dispose(true);GC.SuppressFinalize(this);
		}
	}
	
	/// <summary>
	/// The numbering runs from None = 0 through 24. SetJointActive casts these values straight to
	/// XnSkeletonJoint, so each number must match the native joint id.
	/// </summary>
	public enum SkeletonJoint {
		RightFoot = 24,
		RightAnkle = 23,
		RightKnee = 22,
		RightHip = 21,
		LeftFoot = 20,
		LeftAnkle = 19,
		LeftKnee = 18,
		LeftHip = 17,
		RightFingertip = 16,
		RightHand = 15,
		RightWrist = 14,
		RightElbow = 13,
		RightShoulder = 12,
		RightCollar = 11,
		LeftFingertip = 10,
		LeftHand = 9,
		LeftWrist = 8,
		LeftElbow = 7,
		LeftShoulder = 6,
		LeftCollar = 5,
		Waist = 4,
		Torso = 3,
		Neck = 2,
		Head = 1,
		None = 0,
	}
	
	
	[StructLayout(LayoutKind.Sequential)]
	public struct SkeletonJointOrientation {
		public Matrix3x3 Orientation;
	
		public float Confidence;
	
	}
	
	
	[StructLayout(LayoutKind.Sequential)]
	public struct SkeletonJointPosition {
		public Vector3 Position;
	
		public float Confidence;
	
	}
	
	
	/// <summary>
	/// Holds position and orientation, each with its own confidence, plus a third confidence for
	/// the transform as a whole.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SkeletonJointTransform {
		public SkeletonJointPosition Position;
	
		public SkeletonJointOrientation Orientation;
	
		public float Confidence;
	
	}
	
	/// <summary>
	/// Only Ok is named. Every other code arrives as a cast native value, and its meaning comes
	/// from xnGetStatusString.
	/// </summary>
	public enum Status {
		Ok = 0,
	}
	/// <summary>
	/// Base for every native-backed node. handle is filled by Create, and context is kept so that
	/// generators can reach the native context later.
	/// </summary>
	public abstract class Node {

		internal unsafe XnInternalNodeData *handle;
		internal Context context;
		public Node() {}
		/// <summary>
		/// The context is stored before the native call. A null errors argument becomes a null
		/// pointer, and type is the number each subclass constructor passes in.
		/// </summary>
		internal unsafe void Create(Context context, ErrorCollection errors, int type) {
			this.context = context;
			fixed (XnInternalNodeData **p = &handle) ErrorCollection.Check(Unsafe.xnCreateAnyProductionTree(context.handle, type, null, p, errors == null ? null : errors.handle));
		}
	}
	
	public abstract class Generator : Node {

		/// <summary>
		/// Needs both the context handle and this node's handle, so the context must still be
		/// alive.
		/// </summary>
		public unsafe Status Wait() { unsafe {
			return (Status)Unsafe.xnWaitOneUpdateAll(context.handle, handle);
		} }
		/// <summary>
		/// Write-only. Assigning null resets this generator's viewpoint; any other generator is
		/// passed to xnSetViewPoint. A failure throws either way.
		/// </summary>
		public unsafe Generator ViewPoint {set { unsafe {
			if (value == null) ErrorCollection.Check(Unsafe.xnResetViewPoint(handle));
			else ErrorCollection.Check(Unsafe.xnSetViewPoint(handle, value.handle));
		} } }
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsViewPointAs(Generator other) {return Unsafe.xnIsViewPointAs(handle, other.handle) != 0; }
		
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsViewPointSupported(Generator other) {return Unsafe.xnIsViewPointSupported(handle, other.handle) != 0; }
	}
	
	
	public class SceneAnalyzer : Node {
		public SceneAnalyzer(Context context, ErrorCollection errors) { Create(context, errors, 10); }

		[CLSCompliant(false)]
		public unsafe IntPtr LabelMap {
			get {
				unsafe {
					return new IntPtr(Unsafe.xnGetLabelMap(handle));
				}
			}
		}
	}
	
	
	public class ImageGenerator : Generator {
		public ImageGenerator(Context context, ErrorCollection errors) { Create(context, errors, 3); }

		[CLSCompliant(false)]
		public unsafe IntPtr Map {
			get {
				unsafe {
					return new IntPtr(Unsafe.xnGetImageMap(handle));
				}
			}
		}
	}
	
	
	/// <summary>
	/// Receives native user and calibration callbacks and raises them as managed events. The
	/// GCHandle cookie ties each native callback back to this instance.
	/// </summary>
	public class UserGenerator : Generator, IDisposable {

		private System.Runtime.InteropServices.GCHandle holder;
		public unsafe UserGenerator(Context context, ErrorCollection errors) {
			Create(context, errors, 6);
			// Keeps this instance reachable and gives it a stable IntPtr. Native code returns that
			// IntPtr as the cookie, and From turns it back into the instance.
			holder = GCHandle.Alloc(this);
			void *cookie = GCHandle.ToIntPtr(holder).ToPointer();
			// The registration handle is written into the field so that UnregisterUserCallback can
			// later remove this exact registration.
			fixed (void **h = &userCallbackHandle) ErrorCollection.Check(Unsafe.xnRegisterUserCallbacks(handle, onUserEntered, onUserLeft, cookie, h));
			fixed (void **h = &calibrationCallbackHandle) ErrorCollection.Check(Unsafe.xnRegisterCalibrationCallbacks(handle, onCalibrationStart, onCalibrationEnd, cookie, h));
		}
		// Static, so the delegates that native code holds stay alive.
		private static unsafe UserGenerator From(void *cookie) { return (UserGenerator)GCHandle.FromIntPtr(new IntPtr(cookie)).Target; }
		private static unsafe readonly XnUserHandler onUserEntered = (node, user, cookie) => From(cookie).PerformUserEntered(user);
		private static unsafe readonly XnUserHandler onUserLeft = (node, user, cookie) => From(cookie).PerformUserLeft(user);
		private static unsafe readonly XnUserHandler onCalibrationStart = (node, user, cookie) => From(cookie).PerformCalibrationStart(user);
		/// <summary>
		/// The native success flag arrives as an int; PerformCalibrationEnd treats any nonzero
		/// value as true.
		/// </summary>
		private static unsafe readonly XnCalibrationEnd onCalibrationEnd = (node, user, success, cookie) => From(cookie).PerformCalibrationEnd(user, success);
		[CLSCompliant(false)]
		private unsafe void * userCallbackHandle;
		[CLSCompliant(false)]
		private unsafe void * calibrationCallbackHandle;
		private unsafe void Release() {
			if (handle != null) { UnregisterUserCallback(); handle = null; }
		}
		public unsafe ushort Count { get { return Unsafe.xnGetNumberOfUsers(handle); } }
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsSkeletonTracking(ushort user) {
			return Unsafe.xnIsSkeletonTracking(handle, user) != 0;
		}
		public unsafe void StartSkeletonTracking(ushort user) { 
			ErrorCollection.Check(Unsafe.xnStartSkeletonTracking(handle, user) );
		}
		public unsafe void StopSkeletonTracking(ushort user) { 
			ErrorCollection.Check(Unsafe.xnStopSkeletonTracking(handle, user) );
		}
		public unsafe void ResetSkeleton(ushort user) { 
			ErrorCollection.Check(Unsafe.xnResetSkeleton(handle, user) );
		}
		public unsafe void RequestSkeletonCalibration(ushort user, [MarshalAs(UnmanagedType.U1)]bool force) { 
			// The bool is passed to the native call as 1 or 0.
			ErrorCollection.Check(Unsafe.xnRequestSkeletonCalibration(handle, user, force ? 1 : 0) );
		}
		public unsafe void SetSkeletonSmoothing(float factor) { 
			ErrorCollection.Check(Unsafe.xnSetSkeletonSmoothing(handle, factor) );
		}

		private unsafe void UnregisterUserCallback() {
			Unsafe.xnUnregisterUserCallbacks(handle, userCallbackHandle);
			Unsafe.xnUnregisterCalibrationCallbacks(handle, calibrationCallbackHandle);
			// holder is freed only after both native registrations are removed, so no callback
			// can arrive through it once it is gone. GCHandle.Free throws if holder was never
			// allocated.
			holder.Free();
		}

		/// <summary>
		/// Synchronized accessors lock on this instance, so concurrent add and remove calls do not
		/// lose handlers. Raisers copy the field to a local first, so a handler removed during a
		/// raise cannot null the delegate mid-call.
		/// </summary>
		private System.Action<ushort> userEntered;
		public event System.Action<ushort> UserEntered {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				userEntered = (System.Action<ushort>) System.Delegate.Combine(userEntered, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				userEntered = (System.Action<ushort>) System.Delegate.Remove(userEntered, value);
			}
		}
		protected void raise_UserEntered(ushort user) {
			System.Action<ushort> evt = userEntered;
			if (evt != null) evt(user);
		}

		private System.Action<ushort> userLeft;
		public event System.Action<ushort> UserLeft {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				userLeft = (System.Action<ushort>) System.Delegate.Combine(userLeft, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				userLeft = (System.Action<ushort>) System.Delegate.Remove(userLeft, value);
			}
		}
		protected void raise_UserLeft(ushort user) {
			System.Action<ushort> evt = userLeft;
			if (evt != null) evt(user);
		}

		private System.Action<ushort> calibrationStart;
		public event System.Action<ushort> CalibrationStart {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				calibrationStart = (System.Action<ushort>) System.Delegate.Combine(calibrationStart, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				calibrationStart = (System.Action<ushort>) System.Delegate.Remove(calibrationStart, value);
			}
		}
		protected void raise_CalibrationStart(ushort user) {
			System.Action<ushort> evt = calibrationStart;
			if (evt != null) evt(user);
		}

		private System.Action<ushort, bool> calibrationEnd;
		public event System.Action<ushort, bool> CalibrationEnd {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				calibrationEnd = (System.Action<ushort, bool>) System.Delegate.Combine(calibrationEnd, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				calibrationEnd = (System.Action<ushort, bool>) System.Delegate.Remove(calibrationEnd, value);
			}
		}
		protected void raise_CalibrationEnd(ushort user, [MarshalAs(UnmanagedType.U1)] bool success) {
			System.Action<ushort, bool> evt = calibrationEnd;
			if (evt != null) evt(user, success);
		}

		/// <summary>
		/// Called from the native callback. The uint id is narrowed to ushort, which keeps only its
		/// low 16 bits: 65537 arrives as 1.
		/// </summary>
		internal void PerformUserEntered(uint user) { var evt = userEntered; if (evt != null) evt((ushort) user);} 

		internal void PerformUserLeft(uint user) { var evt = userLeft; if (evt != null) evt((ushort) user);} 

		internal void PerformCalibrationStart(uint user) { var evt = calibrationStart; if (evt != null) evt((ushort) user);} 

		internal void PerformCalibrationEnd(uint user, int success) { var evt = calibrationEnd; if (evt != null) evt((ushort) user, success != 0);} 
		public unsafe void SetJointActive(SkeletonJoint joint, [MarshalAs(UnmanagedType.U1)] bool active) { 
			ErrorCollection.Check(Unsafe.xnSetJointActive(handle, (XnSkeletonJoint) joint, active ? 1 : 0 ) );
		}
		/// <summary>
		/// Because handle is nulled after the first unregister, a second Dispose does nothing and
		/// holder is freed only once.
		/// </summary>
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {if (handle != null) { UnregisterUserCallback(); handle = null; }}
		}
		public void Dispose() {Dispose(true);GC.SuppressFinalize(this);}
	}
	
	
	public class DepthGenerator : Generator {
		public DepthGenerator(Context context, ErrorCollection errors) { Create(context, errors, 2); }

		[CLSCompliant(false)]
			public unsafe IntPtr Map {
			get {
				unsafe {
					// As with LabelMap, the native pointer is only wrapped in an IntPtr, never
					// read here.
					return new IntPtr(Unsafe.xnGetDepthMap(handle));
				}
			}
		}
	}
}

namespace CrtImplementationDetails {
	/// <summary>
	/// A single stack of EventHandlers, created by the static constructor. It runs every pushed
	/// handler, under _lock, when the domain unloads or the process exits.
	/// </summary>
	internal class ModuleUninitializer : System.Collections.Stack {
		private static object _lock;
		internal static ModuleUninitializer _ModuleUninitializer;

		[System.Security.SecuritySafeCritical]
		internal void AddHandler(EventHandler handler) {
			// Monitor.Enter sets lockTaken only once the lock is held, so the finally block
			// releases only a lock that was really acquired.
			bool lockTaken = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try {
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				System.Threading.Monitor.Enter(_lock, ref lockTaken);
				// Prepares the handler ahead of time so that it can run inside the constrained
				// region during unload.
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
					System.Threading.Monitor.Exit(_lock);
			}
		}

		[System.Security.SecuritySafeCritical]
		private ModuleUninitializer() {
			// Both events go to the same method, and the stack is not popped while it runs, so
			// each event that fires runs every handler again.
			EventHandler domainUnloadHandler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += domainUnloadHandler;
			AppDomain.CurrentDomain.ProcessExit += domainUnloadHandler;
		}

		[System.Security.SecurityCritical]
		static ModuleUninitializer() {
			// The lock object is created before the instance, so AddHandler always has something
			// to lock.
			_lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[System.Security.SecurityCritical]
		[System.Runtime.ConstrainedExecution.PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments) {
			bool lockTaken = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try {
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				System.Threading.Monitor.Enter(_lock, ref lockTaken);
				System.Collections.IEnumerator Enumerator = this.GetEnumerator();
				try {
					while (Enumerator.MoveNext())
						((EventHandler)Enumerator.Current)(source, arguments);
				} finally
				{
					// Disposes the enumerator only if it implements IDisposable.
					System.IDisposable disposable = Enumerator as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			} finally
			{
				if (lockTaken)
					System.Threading.Monitor.Exit(_lock);
			}
		}
	}
}
namespace CrtImplementationDetails {
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : Exception {
		/// <summary>
		/// This constructor lets a [Serializable] exception be rebuilt when it is deserialized.
		/// </summary>
		protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		public OpenMPWithMultipleAppdomainsException() {}
	}
}
