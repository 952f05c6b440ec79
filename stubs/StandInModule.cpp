// Stand-in, not the real thing: an OpenNI 1.5 module in place of the sensor's colour camera
// and the user-tracking middleware, which no package serves. Plain scripted nodes (400x300):
// image pixel (x, y) of frame f is (x % 256, y % 256, f % 256); user 1 is in view on frames
// 1 to 30 (labels at x 50-149), user 2 from frame 10 on (x 250-349), both at y 50-249.
#include <XnModuleCppRegistratration.h>
#include <list>
#include <string.h>

static const XnUInt32 W = 400, H = 300;
static bool InView(XnUserID user, XnUInt32 frame) { return user == 1 ? frame >= 1 && frame <= 30 : user == 2 && frame >= 10; }

#define NO_EVENT_OF(Name, Handler) \
	XnStatus RegisterTo##Name(Handler, void*, XnCallbackHandle& h) { h = this; return XN_STATUS_OK; } \
	void UnregisterFrom##Name(XnCallbackHandle) {}
#define NO_EVENT(Name) NO_EVENT_OF(Name, XnModuleStateChangedHandler)

// The generator and map-generator methods of all three nodes; Fill draws frame `frame`.
template <class Base, class Pixel> class StandIn : public virtual Base {
public:
	StandIn() : frame(0), generating(FALSE) {}
	virtual void Fill() = 0;
	XnStatus StartGenerating() { generating = TRUE; return XN_STATUS_OK; }
	XnBool IsGenerating() { return generating; }
	void StopGenerating() { generating = FALSE; }
	NO_EVENT(GenerationRunningChange)
	NO_EVENT(NewDataAvailable)
	NO_EVENT(MapOutputModeChange)
	XnBool IsNewDataAvailable(XnUInt64& timestamp) { timestamp = GetTimestamp() + 33333; return generating; }
	XnStatus UpdateData() { frame++; Fill(); return XN_STATUS_OK; }
	XnUInt32 GetDataSize() { return sizeof(map); }
	XnUInt64 GetTimestamp() { return frame * 33333ULL; }
	XnUInt32 GetFrameID() { return frame; }
	XnUInt32 GetSupportedMapOutputModesCount() { return 1; }
	XnStatus GetSupportedMapOutputModes(XnMapOutputMode modes[], XnUInt32& count) { count = 1; return GetMapOutputMode(modes[0]); }
	XnStatus SetMapOutputMode(const XnMapOutputMode& mode) { return mode.nXRes == W && mode.nYRes == H ? XN_STATUS_OK : XN_STATUS_BAD_PARAM; }
	XnStatus GetMapOutputMode(XnMapOutputMode& mode) { mode.nXRes = W; mode.nYRes = H; mode.nFPS = 30; return XN_STATUS_OK; }
protected:
	XnUInt32 frame;
	XnBool generating;
	Pixel map[W * H];
};

class ImageStandIn : public StandIn<ModuleImageGenerator, XnRGB24Pixel>, public virtual ModuleAlternativeViewPointInterface {
	XnNodeHandle viewPoint;
public:
	ImageStandIn() : viewPoint(NULL) {}
	void Fill() {
		for (XnUInt32 i = 0; i < W * H; i++) { map[i].nRed = i % W % 256; map[i].nGreen = i / W % 256; map[i].nBlue = frame % 256; }
	}
	XnBool IsCapabilitySupported(const XnChar* name) { return strcmp(name, XN_CAPABILITY_ALTERNATIVE_VIEW_POINT) == 0; }
	ModuleAlternativeViewPointInterface* GetAlternativeViewPointInterface() { return this; }
	XnUInt8* GetImageMap() { return (XnUInt8*)map; }
	XnBool IsPixelFormatSupported(XnPixelFormat format) { return format == XN_PIXEL_FORMAT_RGB24; }
	XnStatus SetPixelFormat(XnPixelFormat format) { return IsPixelFormatSupported(format) ? XN_STATUS_OK : XN_STATUS_BAD_PARAM; }
	XnPixelFormat GetPixelFormat() { return XN_PIXEL_FORMAT_RGB24; }
	NO_EVENT(PixelFormatChange)
	XnBool IsViewPointSupported(ProductionNode&) { return TRUE; }
	XnStatus SetViewPoint(ProductionNode& other) { viewPoint = other.GetHandle(); return XN_STATUS_OK; }
	XnBool IsViewPointAs(ProductionNode& other) { return viewPoint == other.GetHandle(); }
	XnStatus ResetViewPoint() { viewPoint = NULL; return XN_STATUS_OK; }
	NO_EVENT(ViewPointChange)
};

class SceneStandIn : public StandIn<ModuleSceneAnalyzer, XnLabel> {
public:
	void Fill() {
		for (XnUInt32 i = 0; i < W * H; i++) {
			XnUInt32 x = i % W, y = i / W;
			XnUserID user = x >= 50 && x < 150 ? 1 : x >= 250 && x < 350 ? 2 : 0;
			map[i] = y >= 50 && y < 250 && InView(user, frame) ? user : 0;
		}
	}
	const XnLabel* GetLabelMap() { return map; }
	XnStatus GetFloor(XnPlane3D&) { return XN_STATUS_NOT_IMPLEMENTED; }
};

class UserStandIn : public StandIn<ModuleUserGenerator, XnUInt8>, public virtual ModuleSkeletonInterface {
	struct Callbacks { XnModuleUserHandler newUser, lostUser; XnModuleCalibrationStart start; XnModuleCalibrationEnd end; void* cookie; };
	std::list<Callbacks*> callbacks;
	int calibration[3]; // 0 none, 1 requested, 2 started
	XnBool calibrated[3], tracking[3], jointActive[XN_SKEL_RIGHT_FOOT + 1];
	XnFloat smoothing;
	XnStatus Add(Callbacks c, XnCallbackHandle& h) { callbacks.push_back(new Callbacks(c)); h = callbacks.back(); return XN_STATUS_OK; }
	void Remove(XnCallbackHandle h) { callbacks.remove((Callbacks*)h); delete (Callbacks*)h; }
public:
	UserStandIn() : smoothing(0) { memset(calibration, 0, sizeof(calibration)); Reset(1); Reset(2); memset(jointActive, 0, sizeof(jointActive)); }
	~UserStandIn() { while (!callbacks.empty()) Remove(callbacks.front()); }
	void Fill() {
		for (XnUserID u = 1; u <= 2; u++) {
			bool was = InView(u, frame - 1), is = InView(u, frame);
			int step = calibration[u];
			if (step) calibration[u] = step == 1 ? 2 : 0;
			if (step == 2) calibrated[u] = is;
			if (was && !is) { calibration[u] = 0; Reset(u); }
			std::list<Callbacks*> all(callbacks);
			for (std::list<Callbacks*>::iterator c = all.begin(); c != all.end(); c++) {
				if (is && !was && (*c)->newUser) (*c)->newUser(u, (*c)->cookie);
				if (step == 1 && (*c)->start) (*c)->start(u, (*c)->cookie);
				if (step == 2 && (*c)->end) (*c)->end(u, is, (*c)->cookie);
				if (was && !is && (*c)->lostUser) (*c)->lostUser(u, (*c)->cookie);
			}
		}
	}
	XnBool IsCapabilitySupported(const XnChar* name) { return strcmp(name, XN_CAPABILITY_SKELETON) == 0; }
	ModuleSkeletonInterface* GetSkeletonInterface() { return this; }
	XnUInt16 GetNumberOfUsers() { return InView(1, frame) + InView(2, frame); }
	XnStatus GetUsers(XnUserID* users, XnUInt16& count) {
		XnUInt16 n = 0;
		for (XnUserID u = 1; u <= 2 && n < count; u++) if (InView(u, frame)) users[n++] = u;
		count = n;
		return XN_STATUS_OK;
	}
	XnStatus GetCoM(XnUserID, XnPoint3D&) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus GetUserPixels(XnUserID, XnSceneMetaData*) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus RegisterUserCallbacks(XnModuleUserHandler newUser, XnModuleUserHandler lostUser, void* cookie, XnCallbackHandle& h) { Callbacks c = { newUser, lostUser, NULL, NULL, cookie }; return Add(c, h); }
	void UnregisterUserCallbacks(XnCallbackHandle h) { Remove(h); }
	NO_EVENT_OF(UserExit, XnModuleUserHandler)
	NO_EVENT_OF(UserReEnter, XnModuleUserHandler)

	XnStatus RequestCalibration(XnUserID user, XnBool) {
		if (user > 2 || !InView(user, frame)) return XN_STATUS_NO_SUCH_USER;
		calibration[user] = 1;
		return XN_STATUS_OK;
	}
	XnStatus StartTracking(XnUserID user) {
		if (user > 2 || !calibrated[user]) return XN_STATUS_INVALID_OPERATION;
		tracking[user] = TRUE;
		return XN_STATUS_OK;
	}
	XnStatus StopTracking(XnUserID user) { if (user <= 2) tracking[user] = FALSE; return XN_STATUS_OK; }
	XnStatus Reset(XnUserID user) { if (user <= 2) calibrated[user] = tracking[user] = FALSE; return XN_STATUS_OK; }
	XnBool IsTracking(XnUserID user) { return user <= 2 && tracking[user]; }
	XnBool IsCalibrated(XnUserID user) { return user <= 2 && calibrated[user]; }
	XnBool IsCalibrating(XnUserID user) { return user <= 2 && calibration[user] != 0; }
	XnStatus SetSmoothing(XnFloat factor) { smoothing = factor; return XN_STATUS_OK; }
	XnStatus SetJointActive(XnSkeletonJoint joint, XnBool state) {
		if (joint < XN_SKEL_HEAD || joint > XN_SKEL_RIGHT_FOOT) return XN_STATUS_BAD_PARAM;
		jointActive[joint] = state;
		return XN_STATUS_OK;
	}
	XnBool IsJointActive(XnSkeletonJoint joint) { return joint >= XN_SKEL_HEAD && joint <= XN_SKEL_RIGHT_FOOT && jointActive[joint]; }
	XnStatus RegisterCalibrationCallbacks(XnModuleCalibrationStart start, XnModuleCalibrationEnd end, void* cookie, XnCallbackHandle& h) { Callbacks c = { NULL, NULL, start, end, cookie }; return Add(c, h); }
	void UnregisterCalibrationCallbacks(XnCallbackHandle h) { Remove(h); }

	XnBool IsJointAvailable(XnSkeletonJoint) { return TRUE; }
	XnBool IsProfileAvailable(XnSkeletonProfile) { return FALSE; }
	XnStatus SetSkeletonProfile(XnSkeletonProfile) { return XN_STATUS_NOT_IMPLEMENTED; }
	NO_EVENT(JointConfigurationChange)
	XnStatus EnumerateActiveJoints(XnSkeletonJoint*, XnUInt16& count) { count = 0; return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus GetSkeletonJoint(XnUserID, XnSkeletonJoint, XnSkeletonJointTransformation&) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus GetSkeletonJointPosition(XnUserID, XnSkeletonJoint, XnSkeletonJointPosition&) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus GetSkeletonJointOrientation(XnUserID, XnSkeletonJoint, XnSkeletonJointOrientation&) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus AbortCalibration(XnUserID) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus SaveCalibrationDataToFile(XnUserID, const XnChar*) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus LoadCalibrationDataFromFile(XnUserID, const XnChar*) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus SaveCalibrationData(XnUserID, XnUInt32) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus LoadCalibrationData(XnUserID, XnUInt32) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnStatus ClearCalibrationData(XnUInt32) { return XN_STATUS_NOT_IMPLEMENTED; }
	XnBool IsCalibrationData(XnUInt32) { return FALSE; }
	XnBool NeedPoseForCalibration() { return FALSE; }
	XnStatus GetCalibrationPose(XnChar* pose) { pose[0] = 0; return XN_STATUS_OK; }
	NO_EVENT_OF(CalibrationInProgress, XnModuleCalibrationInProgress)
	NO_EVENT_OF(CalibrationComplete, XnModuleCalibrationComplete)
	NO_EVENT_OF(CalibrationStart, XnModuleCalibrationStart)
};

template <class Node, XnProductionNodeType Type> class Exporter : public ModuleExportedProductionNode {
public:
	void GetDescription(XnProductionNodeDescription* d) {
		d->Type = Type;
		strcpy(d->strVendor, "StandIn");
		strcpy(d->strName, "StandIn");
		d->Version.nMajor = 1; d->Version.nMinor = d->Version.nMaintenance = 0; d->Version.nBuild = 0;
	}
	XnStatus EnumerateProductionTrees(Context&, NodeInfoList& trees, EnumerationErrors*) {
		XnProductionNodeDescription d;
		GetDescription(&d);
		return trees.Add(d, NULL, NULL);
	}
	XnStatus Create(Context&, const XnChar*, const XnChar*, NodeInfoList*, const XnChar*, ModuleProductionNode** node) { *node = new Node(); return XN_STATUS_OK; }
	void Destroy(ModuleProductionNode* node) { delete node; }
};
typedef Exporter<ImageStandIn, XN_NODE_TYPE_IMAGE> ImageExporter;
typedef Exporter<UserStandIn, XN_NODE_TYPE_USER> UserExporter;
typedef Exporter<SceneStandIn, XN_NODE_TYPE_SCENE> SceneExporter;

XN_EXPORT_MODULE(Module)
XN_EXPORT_IMAGE(ImageExporter)
XN_EXPORT_USER(UserExporter)
XN_EXPORT_SCENE(SceneExporter)
