/* Stand-in for the native card-recognition library "fusiontag" (FusionTagClient.cs, DllImport
 * "fusiontag-android-armv7"). It recognises nothing by itself: it answers from what its starter sets
 * (fusiontag_standin_*). Recognition stays in progress until a card is set; then the request it was
 * sent last completes with the card's category and homography. A tracked object is handed out once
 * as new and keeps its homography, answering for the request in hand, until it is cleared. The entry
 * points with nothing to answer do nothing. */
#include <string.h>

#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

static unsigned int s_LastRequestId;
static int s_RequestPending;

static int s_HasCard;
static unsigned int s_CardCategory;
static double s_CardHomography[9];

static int s_HasTracked;
static int s_TrackedIsNew;
static unsigned int s_TrackedCategory;
static double s_TrackedHomography[9];

/* What the starter sets. */

EXPORT void fusiontag_standin_setCard(unsigned int category, const double *homography)
{
    s_CardCategory = category;
    memcpy(s_CardHomography, homography, sizeof(s_CardHomography));
    s_HasCard = 1;
}

EXPORT void fusiontag_standin_clearCard(void)
{
    s_HasCard = 0;
}

EXPORT void fusiontag_standin_setTracked(unsigned int category, const double *homography)
{
    if (!s_HasTracked || s_TrackedCategory != category) {
        s_TrackedIsNew = 1;
    }
    s_TrackedCategory = category;
    memcpy(s_TrackedHomography, homography, sizeof(s_TrackedHomography));
    s_HasTracked = 1;
}

EXPORT void fusiontag_standin_clearTracked(void)
{
    s_HasTracked = 0;
    s_TrackedIsNew = 0;
}

/* The library's entry points. */

EXPORT void zalvatro_fusiontag_create(int printProfiling, int printStatistics, int briskThreshold, int briskOctaves,
    float briskPatternScale, int lshTableNumber, int lshKeySize, int lshMultiProbeLevel, int flannChecks,
    int ransacIterations, float ransacConfidence)
{
    s_RequestPending = 0;
}

EXPORT void zalvatro_fusiontag_destroy(void)
{
    s_RequestPending = 0;
}

EXPORT void zalvatro_fusiontag_provideOriginalPrecalculated(unsigned int categoryId, unsigned int originalImageWidth,
    unsigned int originalImageHeight, unsigned int briskKeyPointCount, const unsigned char *briskKeyPointData,
    const unsigned char *briskDescriptorData)
{
}

EXPORT int zalvatro_fusiontag_requestRecognitionAndTracking(unsigned int requestId, unsigned long long requestTime,
    int matchMode, int expectedFineMatchOriginalImageId, const unsigned char *inputImage, unsigned int inputImageWidth,
    unsigned int inputImageHeight, unsigned int imageFormat, unsigned int imageOrigin, int imageHorizontallyMirrored,
    int saveMatchedPoints, int useMainThreadForTracking, int maxToTrack)
{
    s_LastRequestId = requestId;
    s_RequestPending = 1;
    return -1;
}

/* 1: in progress; 2: completed, for the request it was sent last. */
EXPORT unsigned int zalvatro_fusiontag_checkRecognition(unsigned int *requestIdOut, unsigned int *bestMatchOut,
    double *homographyOut, unsigned int *savedMatchedPointsRoughOut, unsigned int *savedMatchedPointsFineOut,
    float *savedMatchedPointsOut, unsigned int savedMatchedPointsSize)
{
    if (!s_RequestPending || !s_HasCard) {
        return 1;
    }
    s_RequestPending = 0;
    *requestIdOut = s_LastRequestId;
    *bestMatchOut = s_CardCategory;
    memcpy(homographyOut, s_CardHomography, sizeof(s_CardHomography));
    return 2;
}

EXPORT void zalvatro_fusiontag_calculatePlanarTransformation(unsigned int pointCount, const float *originalImagePoints,
    const float *cameraImagePoints, float focalX, float focalY, float centerX, float centerY,
    double *rotationMatrixInOut, double *translationVectorInOut)
{
}

EXPORT void zalvatro_fusiontag_setConfiguration(float ransacReprojThreshold, float distanceFactor,
    float autoAcceptMinimum, float minimumMatchSpacing, unsigned int minimumInputKeyPoints, unsigned int minimumMatches,
    unsigned int minimumInliers)
{
}

EXPORT void zalvatro_fusiontag_setTrackingConfiguration(int localNormBoxSize, int opticalFlowWindowSize,
    int opticalFlowMaxIterations, float opticalFlowEpsilon, float trackingRansacReprojThreshold,
    int trackingRansacIterations, float trackingRansacConfidence)
{
}

/* 0: no newly tracked object. */
EXPORT unsigned int zalvatro_fusiontag_getNextNewTrackedId(void)
{
    if (!s_HasTracked || !s_TrackedIsNew) {
        return 0;
    }
    s_TrackedIsNew = 0;
    return s_TrackedCategory;
}

EXPORT void zalvatro_fusiontag_provideLowResImage(unsigned int matchId, const unsigned char *rawImageFile, int len)
{
}

EXPORT int zalvatro_fusiontag_waitingForTracking(void)
{
    return 0;
}

EXPORT int zalvatro_fusiontag_getTrackedHomography(unsigned int matchId, unsigned int *requestIdOut,
    double *homographyOut)
{
    if (!s_HasTracked || s_TrackedCategory != matchId) {
        return 0;
    }
    *requestIdOut = s_LastRequestId;
    memcpy(homographyOut, s_TrackedHomography, sizeof(s_TrackedHomography));
    return 1;
}
