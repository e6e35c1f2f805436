/*
 * Drives camera-based card recognition and tracking through a native library. Categories are
 * reference images with precalculated keypoints and, optionally, mark layouts. They are loaded
 * from JSON batches, and then each Unity Update takes the newest camera frame, submits it as a
 * native request and polls for recognition and tracking results. Request objects live in a
 * dictionary keyed by request id, and up to three are kept for reuse by later frames of the same
 * size. A recognition result fires a category event; for categories with marks it also decodes a
 * 48-bit card value guarded by an 8-bit checksum, by sampling pixel colours through the
 * homography. A tracking result is turned into a camera-space position and orientation. The
 * expected call order is prepare, registerBatch for each batch, activate, and finally deactivate,
 * which OnDestroy also runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Framework;

public class FusionTagClient : MonoBehaviour {
	/// <summary>
	/// Tried first by setActiveCamera. If selecting this format throws or capture fails to start,
	/// WEBCAM_FORMAT_FALLBACK is tried once before the camera is given up.
	/// </summary>
	private readonly FusionCam.PresetCaptureFormat WEBCAM_FORMAT						= FusionCam.SMALL_30FPS;
	private readonly FusionCam.PresetCaptureFormat WEBCAM_FORMAT_FALLBACK				= FusionCam.SMALL_60FPS;

	/// <summary>
	/// Passed to the native request as an int, so ROUGH_THEN_FINE is 0 and FINE_ONLY is 1.
	/// </summary>
	public enum MatchMode {
		ROUGH_THEN_FINE,
		FINE_ONLY
	}

	/// <summary>
	/// Passed to the native request as an int. Any value other than NONE makes
	/// checkForFinishedRecognition hand the native side a 500-float buffer to fill.
	/// </summary>
	public enum SaveMatchedPoints {
		NONE = 0,
		ROUGH = 1,
		FINE = 2
	}

	/// <summary>
	/// Cast from the value returned by the native recognition check. Any status other than
	/// IN_PROGRESS ends the request and recycles it, but only COMPLETED with a nonzero best match
	/// is decoded.
	/// </summary>
	private enum RecognitionStatus {
		IN_PROGRESS = 1,
		COMPLETED = 2,
		FAILED = 3,
		SKIPPED = 4
	}

	private const  bool PRINT_PROFILING 												= false;
	private const  bool PRINT_STATISTICS 												= false;
	/// <summary>
	/// Per-channel window around the category border colour used in mark decoding. A border channel
	/// of 240 gives the window 220 to 255, because the upper bound is capped at 0xFF.
	/// </summary>
	private const  int MARK_COLOUR_TOLERANCE											= 20;

	private const  string CAMERA_OUTPUT_GAMEOBJECT_NAME									= "FusionTag Camera output";
	private const  string WATERMARK_GAMEOBJECT_NAME									= "FusionTag Watermark";

	private static readonly UnityEngine.Logger logger									= Logging.GetLogger(typeof(FusionTagClient));

	public event OnCategoryDataLoaded onCategoryDataLoaded;
	public event OnFrameAnalysed onFrameAnalysed;
	public event OnObjectTracked onObjectTracked;
	public event OnObjectLost onObjectLost;
	public event OnCategoryMatch onCategoryMatch;
	public event OnCardMatch onCardMatch;
	public event OnCardChecksumFailed onCardChecksumFailed;

	/// <summary>
	/// While true, every eligible frame is submitted. manualAttempt sets it false, and nothing in
	/// this class sets it back, so from then on only one frame is submitted per manual request.
	/// </summary>
	private bool autoAttempt 															= true;
	private bool useMainThreadForTracking												= false;
	private int maxToTrack												                = 1;
	private bool manualAttemptRequested													= false;
	/// <summary>
	/// Set when a frame is taken for processing. checkForFinishedTracking uploads that frame to the
	/// preview, discards it and clears the flag, and until then Update takes no new frame.
	/// </summary>
	private bool gotFrameToDisplay														= false;
	/// <summary>
	/// Ids start at 1 because 0 means no match to the native calls, and id N is looked up as
	/// categories[N - 1]. That lookup holds because each new category takes the next id and is
	/// added to the list straight away. Categories that reference another batch take no id.
	/// </summary>
	private uint categoryIdGenerator													= 1;
	private readonly List<FusionTagCategory> categories									= new List<FusionTagCategory>();
	/// <summary>
	/// Requests whose image the native side may still be using, keyed by request id. An entry is
	/// removed when the native side returns its id as freed, or when a request with this id or a
	/// later one finishes recognition.
	/// </summary>
	private readonly Dictionary<uint, FusionTagNativeRequest> nativeRequests			= new Dictionary<uint, FusionTagNativeRequest>();
	/// <summary>
	/// Reusable requests. Every add site checks the count first, so no more than three are kept.
	/// </summary>
	private readonly List<FusionTagNativeRequest> recycledNativeRequests				= new List<FusionTagNativeRequest>();
	/// <summary>
	/// The last submitted request. While it is non-null no new frame is submitted;
	/// checkForFinishedTracking clears it once tracking results for it have been read.
	/// </summary>
	private FusionTagNativeRequest nativeRequestForTracking								= null;
	private SaveMatchedPoints saveMatchedPoints											= SaveMatchedPoints.NONE;
	/// <summary>
	/// Corners (0,0), (w,0), (w,h), (0,h) as x,y pairs. The 200s are overwritten with the category
	/// size by updateOriginalImageTrackingCoordinates before each use in processTrackingResult.
	/// </summary>
	private readonly float[] originalImageTrackingCoordinates							= { 0,0, (200),0, (200),(200), 0,(200) };
	
	private bool recognitionActive														= false;
	/// <summary>
	/// Loading is complete only when this count and categoriesRemainingToLoad are both zero. That
	/// gates both onCategoryDataLoaded and frame submission.
	/// </summary>
	private int batchesRemainingToLoad													= 0;
	private int categoriesRemainingToLoad												= 0;
	private bool usingPrimaryCam														= true;

	private uint nativeRequestIds														= 0;
	/// <summary>
	/// Zero asks for a rough match. Any other value is the category id that a fine-only request is
	/// told to expect.
	/// </summary>
	private uint lastFineMatchCategoryId 												= 0;
	private const uint LAST_FINE_MATCH_CATEGORYID_DO_ROUGH_MATCH						= 0;
	/// <summary>
	/// Millisecond timestamp of the last rough request. A fine-only request is made only within
	/// MAXIMUM_ROUGH_REQUEST_INTERVAL ms of it.
	/// </summary>
	private ulong timeOfLastRoughRequest 												= 0;
	private const ulong MAXIMUM_ROUGH_REQUEST_INTERVAL 									= 1000;
	
	private Sprite debugGreen;
	private Sprite debugOrange;
	private Sprite debugWhite;
	private GameObject[] debugMarkObjects;
	private GameObject[] debugCalibrationObjects;
	/// <summary>
	/// Buffer the native side writes matched points into. Its length is 0 or 500, and it is also
	/// the array handed to onFrameAnalysed.
	/// </summary>
	private float[] savedMatchedPoints;
	private FusionCam fusionCam															= null;
	private Texture2D fakeCamera														= null;
	private bool cameraPaused															= false;
	private Texture2D cameraOutputComponentMainTexture									= null;
	private Texture2D cameraOutputComponentSecondTexture								= null;
	/// <summary>
	/// Starts with the black fallback shader so the preview stays blank. supplyFrameToCameraPreview
	/// switches it to the primary shader once a frame is available.
	/// </summary>
	public Material cameraOutputMaterial 												{ get; private set; }
	private Shader cameraOutputPrimaryShader											= null;
	private Shader cameraOutputFallbackShader											= null;
	private readonly List<TrackedHomography> trackedHomographies						= new List<TrackedHomography>();
	
	//Method hooks for native library functions
	private const string DLL_NAME = "fusiontag-android-armv7";
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_create(bool printProfiling, bool printStatistics,
		int briskThreshold, int briskOctaves, float briskPatternScale, int lshTableNumber, int lshKeySize,
		int lshMultiProbeLevel, int flannChecks, int ransacIterations, float ransacConfidence
	);
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_destroy();
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_provideOriginalPrecalculated(
		uint categoryId, uint originalImageWidth, uint originalImageHeight, uint briskKeyPointCount,
		byte[] briskKeyPointData, byte[] briskDescriptorData
	);
	
	/// <summary>
	/// Returns the id of an older request whose image the native side no longer needs, or a
	/// negative value if none was freed.
	/// </summary>
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern int zalvatro_fusiontag_requestRecognitionAndTracking(uint requestId, ulong requestTime,
		int matchMode, int expectedFineMatchOriginalImageId,
		byte[] inputImage, uint inputImageWidth, uint inputImageHeight,
		uint imageFormat, uint imageOrigin, bool imageHorizontallyMirrored, int saveMatchedPoints, bool useMainThreadForTracking,
		int maxToTrack
	);
	
	/// <summary>
	/// Writes the finished request id, best category id, homography and matched-point counts into
	/// the out parameters, and returns a RecognitionStatus value.
	/// </summary>
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern uint zalvatro_fusiontag_checkRecognition(ref uint requestIdOut, ref uint bestMatchOut,
		double[] homographyOut, ref uint savedMatchedPointsRoughOut, ref uint savedMatchedPointsFineOut,
		float[] savedMatchedPointsOut, uint savedMatchedPointsSize);
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_calculatePlanarTransformation(
		uint pointCount, float[] originalImagePoints, float[] cameraImagePoints, float focalX, float focalY,
		float centerX, float centerY, double[] rotationMatrixInOut, double[] translationVectorInOut
	);

	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_setConfiguration(float ransacReprojThreshold,
		float distanceFactor, float autoAcceptMinimum, float minimumMatchSpacing,
		uint minimumInputKeyPoints, uint minimumMatches, uint minimumInliers);

	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_setTrackingConfiguration(int localNormBoxSize,
		int opticalFlowWindowSize, int opticalFlowMaxIterations, float opticalFlowEpsilon,
		float trackingRansacReprojThreshold, int trackingRansacIterations, float trackingRansacConfidence);

	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern uint zalvatro_fusiontag_getNextNewTrackedId();
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern void zalvatro_fusiontag_provideLowResImage(uint matchId,
		[System.Runtime.InteropServices.In] byte[] rawImageFile, int len);
	
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern bool zalvatro_fusiontag_waitingForTracking();
		
	/// <summary>
	/// Returns false once the native side stops tracking the given match. Otherwise it fills the
	/// homography and writes the id of the request the homography came from.
	/// </summary>
	[System.Runtime.InteropServices.DllImport(DLL_NAME)]
	private static extern bool zalvatro_fusiontag_getTrackedHomography(uint matchId, ref uint requestIdOut,
		double[] homographyOut);
	
	
	/// <summary>
	/// Post-increment, so the first request id is 0. Later ids only grow, and
	/// checkForFinishedRecognition relies on this when it compares ids with less-than to find older
	/// requests.
	/// </summary>
	private uint getNextNativeRequestId() {
		return nativeRequestIds++;
	}
	
	/// <summary>
	/// Writes the width into the x of corners 1 and 2 and the height into the y of corners 2 and 3.
	/// A 300x400 category gives 0,0, 300,0, 300,400, 0,400.
	/// </summary>
	private void updateOriginalImageTrackingCoordinates(float width, float height) {
		originalImageTrackingCoordinates[2] = originalImageTrackingCoordinates[4]	= width;
		originalImageTrackingCoordinates[5] = originalImageTrackingCoordinates[7]	= height;
	}

	/// <summary>
	/// Creates the native state, so it must run before categories are supplied to it. The literals
	/// map in order onto the create parameters: key-point threshold 45, 4 octaves, pattern scale
	/// 1.0, hash tables 1, key size 16, multi-probe level 1, 64 checks, 2000 RANSAC iterations and
	/// confidence 0.995.
	/// </summary>
	public void prepare(Texture2D fakeCamera = null, bool useMainThreadForTracking=false, int maxToTrack=1) {
		this.fakeCamera 			= fakeCamera;
		this.useMainThreadForTracking 	= useMainThreadForTracking;
		this.maxToTrack 			    = maxToTrack;
		// Only the category count is reset here; batchesRemainingToLoad keeps its current value.
		categoriesRemainingToLoad 	= 0;
		zalvatro_fusiontag_create(PRINT_PROFILING, PRINT_STATISTICS,
			45, 4, 1.0f, 1, 16, 1, 64,
			2000, 0.995f
		);
	}
	
	/// <summary>
	/// Counts the batch before starting the asynchronous JSON load, so completion cannot be
	/// reported between this call and the load. Each category either points at a same-named
	/// category from an already loaded batch and is counted down at once, or is new. A new category
	/// gets an id and optional mark data, and is counted down only after two further binary loads.
	/// </summary>
	public void registerBatch(string directory) {
		if (recognitionActive) {
			throw new InvalidOperationException("Can't register a new batch whilst recognition is active");
		}
		batchesRemainingToLoad++;
		string clientConfigPath = Path.Combine(directory, "clientcarddata.json");

        StreamingAssetsAsyncLoader.LoadAsset(clientConfigPath, true, false, (string jsonText) => {
            if (jsonText != null) {
                JObject jsonParsed	= Json.ParseJObject(jsonText);
                JObject markLayouts	= (JObject)jsonParsed["markLayouts"];
                JObject categories	= (JObject)jsonParsed["categories"];
                
                // Every category in the batch is counted up before any is processed. This stops
                // the nested binary loads from bringing the count to zero while other categories
                // of this batch are still pending.
                categoriesRemainingToLoad += categories.Count;
                foreach (JProperty categoryProp in categories.Properties()) {
                    string categoryName		= categoryProp.Name;
                    JObject category		= (JObject)categoryProp.Value;
                    uint batchId			= uint.Parse((string)category["batchId"]);

                    // A referenced category must already be in the list, so the other batch's JSON
                    // has to have been processed first. Otherwise an IOException is thrown.
                    if (category["otherBatchId"] != null) {
                        //Allow the detection of bunched cards with a single image
                        uint referencedBatchId	= uint.Parse((string)category["otherBatchId"]);
                        bool foundReferenced	= false;
                        foreach (FusionTagCategory matchCategory in this.categories) {
                            if (matchCategory.categoryName == categoryName && matchCategory.batchId == referencedBatchId) {
                                foundReferenced = true;
                                break;
                            }
                        }
                        if (!foundReferenced) {
                            throw new IOException("Couldn't find referenced category in another batch, check batch load order. Category: " + categoryName + " batch: " + batchId + " referenced batch: " + referencedBatchId);
                        }
                        categoriesRemainingToLoad--;
                        if (categoriesRemainingToLoad == 0 && batchesRemainingToLoad == 0 && onCategoryDataLoaded != null) {
                            onCategoryDataLoaded();
                        }
                    } else {
                    
                        // Names are unique across all loaded batches. Reusing a name is allowed
                        // only through otherBatchId.
                        foreach (FusionTagCategory categoryExists in this.categories) {
                            if (categoryExists.categoryName == categoryName) {
                                throw new IOException("Duplicate category name found: " + categoryName + " in batches " + categoryExists.batchId + " and " + batchId);
                            }
                        }
                        
                        uint categoryId;
                        // The id is taken immediately before the category is added below, which
                        // keeps id N at list index N - 1.
                        categoryId = categoryIdGenerator++;
                        uint imageWidth			= uint.Parse((string)category["imageWidth"]);
                        uint imageHeight		= uint.Parse((string)category["imageHeight"]);
                        string lowResImagePath	= (string)category["lowResImage"];
                        // Low-resolution images are read from a categories folder under the batch
                        // directory; checkForFinishedTracking later loads this path.
                        string fullLowResPath	= Path.Combine(directory, Path.Combine("categories", lowResImagePath));
                        
                        if (category["markLayout"] != null) {
                            //Marks are defined for the card. They must be fully specified (count, position and detection colours)
                            //or not specified at all. Anything fully specified will be decoded if present, otherwise nothing happens.
                            uint markColour					= Convert.ToUInt32((string)category["markColour"], 16);
                            uint borderSize					= uint.Parse((string)category["borderSize"]);
                            uint borderColour				= Convert.ToUInt32((string)category["borderColour"], 16);
                            List<Vector2> calibrationPoints	= new List<Vector2>();
                            List<Vector2> markPoints		= new List<Vector2>();
                            List<Color32> colours			= new List<Color32>();
                            
                            //Calculate file-specific mark points
                            float locationMultiplier		= float.Parse((string)category["markLayoutScale"]);
                            string markLayout				= (string)category["markLayout"];
                            JArray items					= (JArray)markLayouts[markLayout];
                            if (items == null) {
                                throw new IOException("Unmatched mark layout referenced in category: " + categoryName + " in batch " + batchId);
                            }
                            foreach (JObject point in items) {
                                Vector2 markLocation = new Vector2(float.Parse((string)point["x"]) * locationMultiplier, float.Parse((string)point["y"]) * locationMultiplier);
                                markPoints.Add(markLocation);

                                //Calculate colinear point clearly outside border to force a perspective calculation (# points must be equal, blah, blah, blah...)
                                float goRight				= imageWidth - markLocation.x;
                                float goDown				= imageHeight - markLocation.y;
                                Vector2 calibrationPoint;

                                // Picks the nearest edge and places the calibration point half a
                                // border width outside the image on it, in the same row or column.
                                // For a 400x600 image and mark (30,300), goRight is 370 and goDown
                                // is 300, so the left edge wins and the point is (-borderSize/2,
                                // 300).
                                if (markLocation.x < goRight && markLocation.x < markLocation.y && markLocation.x < goDown) {
                                    calibrationPoint = new Vector2(-borderSize / 2f, markLocation.y);

                                } else if (goRight < markLocation.y && goRight < goDown) {
                                    calibrationPoint = new Vector2(imageWidth + borderSize / 2f, markLocation.y);

                                } else if (markLocation.y < goDown) {
                                    calibrationPoint = new Vector2(markLocation.x, -borderSize / 2f);

                                } else {
                                    calibrationPoint = new Vector2(markLocation.x, imageHeight + borderSize / 2f);
                                }

                                calibrationPoints.Add(calibrationPoint);
                            }

                            //Colours
                            JArray unmarkedColours			= (JArray)category["unmarkedColours"];
                            // Each entry is parsed as hex RGB and given full alpha, so "FF8000"
                            // becomes (255,128,0,255).
                            foreach (string colourString in unmarkedColours) {
                                uint intColour = Convert.ToUInt32(colourString, 16);
                                colours.Add(new Color32((byte)((intColour & 0xFF0000) >> 16), (byte)((intColour & 0x00FF00) >> 8), (byte)(intColour & 0x0000FF), 0xFF));
                            }

                            // Categories with a mark layout carry mark points, calibration points,
                            // colours and the border settings. processRecognitionResult decodes
                            // card values only for these.
                            this.categories.Add(new FusionTagCategory(categoryId, batchId, categoryName,
                                imageWidth, imageHeight, fullLowResPath, markPoints, calibrationPoints, colours,
                                new Color32((byte)((markColour & 0xFF0000) >> 16), (byte)((markColour & 0x00FF00) >> 8), (byte)(markColour & 0x0000FF), 0xFF), borderSize, new Color32((byte)((borderColour & 0xFF0000) >> 16), (byte)((borderColour & 0x00FF00) >> 8), (byte)(borderColour & 0x0000FF), 0xFF)
                            ));
                        } else {
                            this.categories.Add(new FusionTagCategory(categoryId, batchId, categoryName, imageWidth, imageHeight, fullLowResPath));
                        }
                        // Keypoint data is required for every new category; without it an
                        // IOException is thrown.
                        if (category["briskKeyPointCount"] != null) {
                            uint briskKeyPointCount	= (uint)category["briskKeyPointCount"];
                            
                            string briskKeyPointsPath = (string)category["briskKeyPoints"];
                            string briskKeyPointsRawPath = Path.Combine(directory, Path.Combine("categories", briskKeyPointsPath));
                            // Keypoints and then descriptors are loaded one after the other, and
                            // both arrays are passed to the native side together. The locals
                            // captured here are declared inside the loop body, so each callback
                            // sees its own category's values.
                            StreamingAssetsAsyncLoader.LoadBinaryAsset(briskKeyPointsRawPath, true, false, (byte[] briskKeyPointsData) => {
                                string briskDescriptorsPath = (string)category["briskDescriptor"];
                                string briskDescriptorsRawPath = Path.Combine(directory, Path.Combine("categories", briskDescriptorsPath));
                                StreamingAssetsAsyncLoader.LoadBinaryAsset(briskDescriptorsRawPath, true, false, (byte[] briskDescriptorData) => {
                                    // Unity's overloaded equality makes a destroyed component
                                    // compare equal to null. In that case, or when the component
                                    // is disabled, the count is not decremented and
                                    // onCategoryDataLoaded does not fire.
                                    if (this != null && this.enabled) {
                                        zalvatro_fusiontag_provideOriginalPrecalculated(categoryId, imageWidth, imageHeight,
                                        briskKeyPointCount, briskKeyPointsData, briskDescriptorData);
                                        
                                        categoriesRemainingToLoad--;

                                        if (categoriesRemainingToLoad == 0 && batchesRemainingToLoad == 0 && onCategoryDataLoaded != null) {
                                            onCategoryDataLoaded();
                                        }
                                    }
                                });
                            });
                        } else {
                            throw new IOException("Invalid client data JSON file - category does not contain keypoint data: " + clientConfigPath);
                        }
                    }
                }
                
                // The batch is counted down only after its categories are queued. Whichever of the
                // last batch and the last category counts down last reports the load complete.
                batchesRemainingToLoad--;
                if (categoriesRemainingToLoad == 0 && batchesRemainingToLoad == 0 && onCategoryDataLoaded != null) {
                    onCategoryDataLoaded();
                }
            } else {
                // A null result from the loader is treated as a missing file.
                throw new IOException("Missing client data JSON file: " + clientConfigPath);
            }
        });
	}
	
	/// <summary>
	/// Adds a new FusionCam component on every call. A failed camera start is only logged, and the
	/// result of the first camera selection is returned.
	/// </summary>
	public bool activate() {
		if (recognitionActive) {
			throw new InvalidOperationException("Cannot activate FusionTagClient - already active!");
		}
		recognitionActive = true;
		
		fusionCam = gameObject.AddComponent<FusionCam>();
		if (fakeCamera != null) {
			fusionCam.provideFakeDebugImage(fakeCamera);
		}
		if (!fusionCam.activate()) {
			logger.LogWarning("FusionTagClient: Failed to start FusionCam service");
		}
		
		cameraOutputFallbackShader = Shader.Find("FusionCam/PreviewBlack");
		// With YUY2 frames the preview combines a luminance texture and a UV texture through the
		// NV21 shader; other formats use a single texture with an unlit shader. Either way the
		// material starts black.
		if (fusionCam.getNativeTextureFormat() == TextureFormat.YUY2) {
			cameraOutputPrimaryShader = Shader.Find("FusionCam/PreviewNV21");
			cameraOutputMaterial = new Material(cameraOutputFallbackShader);
		} else {
			cameraOutputPrimaryShader = Shader.Find("Unlit/Texture");
			cameraOutputMaterial = new Material(cameraOutputFallbackShader);
		}

		// Passing false selects the primary camera, preferring a rear-facing one.
		return setActiveCamera(false); //Blank primary output until first frame is available
	}

	public FusionCam getCamera() {
		return fusionCam;
	}

	/// <summary>
	/// While on the primary camera this asks for the secondary one, and the other way round. With
	/// fewer than two cameras a request for the secondary camera still selects the primary one.
	/// </summary>
	public bool switchCamera() {
		return setActiveCamera(usingPrimaryCam);
	}
	
	public void setConfiguration(float ransacReprojThreshold, float distanceFactor, float autoAcceptMinimum, float minimumMatchSpacing, uint minimumInputKeyPoints, uint minimumMatches, uint minimumInliers) {
		zalvatro_fusiontag_setConfiguration(ransacReprojThreshold, distanceFactor, autoAcceptMinimum, minimumMatchSpacing, minimumInputKeyPoints, minimumMatches, minimumInliers);
	}

	public void setTrackingConfiguration(int localNormBoxSize, int opticalFlowWindowSize, int opticalFlowMaxIterations, float opticalFlowEpsilon, float trackingRansacReprojThreshold, int trackingRansacIterations, float trackingRansacConfidence) {
		zalvatro_fusiontag_setTrackingConfiguration(localNormBoxSize, opticalFlowWindowSize, opticalFlowMaxIterations, opticalFlowEpsilon, trackingRansacReprojThreshold, trackingRansacIterations, trackingRansacConfidence);
	}

	/// <summary>
	/// While paused, queued frames are still trimmed to one, but none are submitted or displayed.
	/// </summary>
	public void pauseVideo() {
		cameraPaused = true;
	}
	
	public void unpauseVideo() {
		cameraPaused = false;
	}
	
	/// <summary>
	/// This tears down native state, drops tracked objects and resets id counters so a later prepare
	/// and activate starts from category id 1. The camera component added by activate stays attached.
	/// </summary>
	public void deactivate() {
		// Does nothing unless active, so repeated calls, including the one from OnDestroy, are
		// harmless.
		if (recognitionActive) {
			if (fusionCam != null) {
				fusionCam.stopCapture();
			}
			zalvatro_fusiontag_destroy();
			categories.Clear();
			categoryIdGenerator		= 1;
			nativeRequestIds		= 0;
			nativeRequests.Clear();
			recycledNativeRequests.Clear();
			trackedHomographies.Clear();
			nativeRequestForTracking	= null;
			recognitionActive		= false;
		}
	}
	
	/// <summary>
	/// The request stays pending until a frame is actually submitted, which waits for loading to
	/// finish and for any tracked request to be collected.
	/// </summary>
	public void manualAttempt() {
		autoAttempt					= false;
		manualAttemptRequested		= true;
	}

	public void setSaveMatchedPoints(SaveMatchedPoints saveMatchedPoints){
		this.saveMatchedPoints 		= saveMatchedPoints;
	}
	
	public void OnDestroy() {
		deactivate();
	}

	/// <summary>
	/// Tracking results are collected first, which frees nativeRequestForTracking and releases the
	/// held frame. Only then is a new frame submitted, and recognition is polled last.
	/// </summary>
	private void Update() {
		if (!recognitionActive) {
			return;
		}
		// Nothing runs until a capture device has been selected.
		if (fusionCam.getActiveDevice() == null) {
			return;
		}
		checkForFinishedTracking();
		if (!gotFrameToDisplay && fusionCam.getAvailableFrameCount() > 0) {
			processCameraFrame();
		}
		checkForFinishedRecognition();
	}
	
	/// <summary>
	/// Primary means the first rear-facing device, or else device 0. Secondary means the first
	/// front-facing device, or else device 1. With devices [front id 5, rear id 7], primary selects
	/// 7 and secondary selects 5. Returns true only when capture actually started.
	/// </summary>
	private bool setActiveCamera(bool secondary) {
		int selectedDevice							= -1;
		FusionCam.CaptureDevice[] availableDevices	= fusionCam.getDevices();
		int numCameras								= 0;
		if (availableDevices != null) {
			numCameras								= availableDevices.Length;
		}
		
		if (!secondary || numCameras < 2) {
			if (availableDevices != null) {
				foreach (FusionCam.CaptureDevice device in availableDevices) {
					if (!device.frontFacing) {
						selectedDevice = device.id;
						break;
					}
				}
			}
			if (selectedDevice == -1 && numCameras > 0) {
				selectedDevice = fusionCam.getDevices()[0].id;
			}
			usingPrimaryCam = true;
		} else {
			if (availableDevices != null) {
				foreach (FusionCam.CaptureDevice device in availableDevices) {
					if (device.frontFacing) {
						selectedDevice = device.id;
						break;
					}
				}
			}
			if (selectedDevice == -1 && numCameras > 1) {
				selectedDevice = fusionCam.getDevices()[1].id;
			}
			usingPrimaryCam = false;
		}
		if (selectedDevice != -1) {
			if (fusionCam.selectDevice(selectedDevice)) {
				try {
					fusionCam.selectVideoFormat(WEBCAM_FORMAT);
					if (!fusionCam.startCapture()) {
						// Routes a failed start into the same fallback path as a format selection
						// that throws.
						throw new Exception();
					}
				} catch (Exception) {
					try {
						fusionCam.selectVideoFormat(WEBCAM_FORMAT_FALLBACK);
						if (!fusionCam.startCapture()) {
							throw new Exception();
						}
					} catch (Exception) {
						logger.Log("FusionTag: Failed to select main or fallback video format");
						return false;
					}
				}
			} else {
				logger.Log("FusionTag: Failed to select fusionCam device for video");
				return false;
			}

			// Sizes the preview textures for whichever format ended up active.
			prepareCameraPreviewTextures();
			return true;
		} else {
			logger.Log("FusionTag: Failed to find a suitable camera device to use");
			return false;
		}
	}

    /// <summary>
    /// Keeps only the newest queued frame, so recognition never works through a backlog.
    /// </summary>
    private void processCameraFrame() {
        while (fusionCam.getAvailableFrameCount() > 1) {
            fusionCam.discardOldestFrame();
        }
        
        if (cameraPaused) {
            return;
        }
        
        // The frame is held for display until tracking for it has been collected.
        gotFrameToDisplay = true;
        
        // Only one request is awaited for tracking at a time, so frames arriving meanwhile are not
        // submitted.
        if (nativeRequestForTracking == null) {
            if (autoAttempt || manualAttemptRequested) {
                // Frames are not submitted until every batch and category has finished loading.
                if (categoriesRemainingToLoad == 0 && batchesRemainingToLoad == 0) {
                    FusionCam.ImageOrigin imageOrigin = fusionCam.getActiveDevice().imageOrigin;
                    bool horizontallyMirrored = fusionCam.getActiveDevice().horizontallyMirrored;
                    int imageWidth = fusionCam.getActiveFormat().presetEquivalent.width;
                    int imageHeight = fusionCam.getActiveFormat().presetEquivalent.height;

                    FusionTagNativeRequest request = null;
                    // Takes requests from the front of the pool until one matches the frame size.
                    // Mismatched ones are dropped, so after a resolution change their buffers are
                    // not reused.
                    while (recycledNativeRequests.Count > 0) {
                        FusionTagNativeRequest recycledRequest = recycledNativeRequests.First();
                        recycledNativeRequests.RemoveAt(0);
                        if (recycledRequest.imageWidth == imageWidth && recycledRequest.imageHeight == imageHeight) {
                            request = recycledRequest;
                            break;
                        }
                    }
                    if (request == null) {
                        request = new FusionTagNativeRequest();
                    }

                    ulong time = (ulong)(DateTimeExt.UnixTimeMS());
                    // update receives the camera and a fresh id; the image, format and time it
                    // leaves on the request are what the native call below receives.
                    request.update(fusionCam, getNextNativeRequestId(),
                        time, (uint)imageWidth, (uint)imageHeight, imageOrigin, horizontallyMirrored);
                    nativeRequests.Add(request.requestId, request);

                    MatchMode matchMode;
                    // Example: with last fine match category 3 and the last rough request at 10000
                    // ms, a frame at 10600 gives 10000 > 9600, so a fine-only request expects
                    // category 3. At 11100 the test fails, so a rough request is made and 11100 is
                    // stored.
                    if (lastFineMatchCategoryId != LAST_FINE_MATCH_CATEGORYID_DO_ROUGH_MATCH && timeOfLastRoughRequest > time - MAXIMUM_ROUGH_REQUEST_INTERVAL) {
                        matchMode = MatchMode.FINE_ONLY;
                    } else {
                        timeOfLastRoughRequest = time;
                        matchMode = MatchMode.ROUGH_THEN_FINE;
                    }

                    int freedId = zalvatro_fusiontag_requestRecognitionAndTracking(
                        request.requestId,
                        request.requestTime,
                        (int)matchMode,
                        (int)lastFineMatchCategoryId,
                        request.image,
                        (uint)imageWidth, (uint)imageHeight,
                        (uint)request.imageFormat, (uint)imageOrigin, horizontallyMirrored,
                        (int)saveMatchedPoints,
                        useMainThreadForTracking,
                        maxToTrack
                    );
                    // This request is now the one whose tracking results checkForFinishedTracking
                    // waits for.
                    nativeRequestForTracking = request;


                    // The freed id must still be in nativeRequests, or the dictionary indexer
                    // throws. It returns to the pool only while the pool holds fewer than three.
                    if (freedId >= 0) {
                        if (recycledNativeRequests.Count < 3) {
                            recycledNativeRequests.Add(nativeRequests[(uint)freedId]);
                        }
                        nativeRequests.Remove((uint)freedId);
                    }

                    // Cleared only on actual submission, so a manual request made during loading
                    // is kept.
                    manualAttemptRequested = false;
                }
            }
        }
        // If the native side is already done tracking, results and the preview are handled in this
        // same Update.
        checkForFinishedTracking();
    }

	/// <summary>
	/// Polls the native side once. When a request has finished, it drops every older request,
	/// reports the frame, decodes any match and recycles the finished request.
	/// </summary>
	private void checkForFinishedRecognition() {
		uint requestIdFireRoughMatch							= 0;
		uint bestMatchOut										= 0;
		double[] homographyOut									= new double[9];
		
		uint savedMatchedPointsRoughOut							= 0;
		uint savedMatchedPointsFineOut							= 0;

		uint savedMatchedPointsCount							= 0;

		if(saveMatchedPoints != SaveMatchedPoints.NONE) {
			// Capacity offered to the native side for matched points. The buffer is reallocated
			// only when this changes between 0 and 500.
			savedMatchedPointsCount 							= 500;
		}

		//Allocate buffer if needed
		if (savedMatchedPoints == null || savedMatchedPoints.Length != savedMatchedPointsCount) {
			savedMatchedPoints = new float[savedMatchedPointsCount];
		}

		// The id of the finished request comes back through requestIdFireRoughMatch.
		RecognitionStatus recognitionStatus						= (RecognitionStatus)zalvatro_fusiontag_checkRecognition(
			ref requestIdFireRoughMatch, ref bestMatchOut, homographyOut, ref savedMatchedPointsRoughOut, ref savedMatchedPointsFineOut, savedMatchedPoints,
			(uint)savedMatchedPoints.Length
		);
		
		// Requests with smaller ids than the finished one are assumed to be of no further use and
		// are dropped, with up to three kept for reuse.
		if (recognitionStatus != RecognitionStatus.IN_PROGRESS) {
			//Recognition completed or failed, recycle any older requests
            List<uint> criminalHandshakes							= new List<uint>();
            foreach (FusionTagNativeRequest pendingRequest in nativeRequests.Values) {
                if (pendingRequest.requestId < requestIdFireRoughMatch) {
                    criminalHandshakes.Add(pendingRequest.requestId);
                }
            }
            foreach (uint criminalHandshake in criminalHandshakes) {
                if (recycledNativeRequests.Count < 3) {
                    recycledNativeRequests.Add(nativeRequests[criminalHandshake]);
                }
                nativeRequests.Remove(criminalHandshake);
            }
			
			// The finished request must still be in nativeRequests, or the indexer throws
			// KeyNotFoundException.
			FusionTagNativeRequest request							= nativeRequests[requestIdFireRoughMatch];

			// More than 50 fine matched points keeps the best category for fine-only requests; 51
			// qualifies and 50 sends the next request back to a rough match.
			lastFineMatchCategoryId									= (savedMatchedPointsFineOut > 50 ? bestMatchOut : LAST_FINE_MATCH_CATEGORYID_DO_ROUGH_MATCH);
			if (onFrameAnalysed != null) {
				// While its length stays the same, the same array is refilled on later calls, so a
				// handler that keeps it will see it change.
				onFrameAnalysed(request.requestTime, recognitionStatus == RecognitionStatus.COMPLETED, savedMatchedPointsRoughOut, savedMatchedPointsFineOut, savedMatchedPoints);
			}
			// A best match of 0 means no category, so only real matches are decoded.
			if (recognitionStatus == RecognitionStatus.COMPLETED && bestMatchOut != 0) {
				processRecognitionResult(request, bestMatchOut, homographyOut);
			}
			if (recycledNativeRequests.Count < 3) {
				recycledNativeRequests.Add(nativeRequests[requestIdFireRoughMatch]);
			}
			// The finished request must still be in nativeRequests at this point, or this throws.
			if (!nativeRequests.Remove(requestIdFireRoughMatch)) {
				throw new InvalidOperationException("Homography request " + requestIdFireRoughMatch + " was not found to tidy up");
			}
		}
	}

	/// <summary>
	/// Runs in three phases. New tracked ids get their low-resolution images loaded. Results for
	/// the awaited request are read once the native side stops waiting. Then the held frame is
	/// shown and released.
	/// </summary>
	private void checkForFinishedTracking() {
		//Retrieve any new tracking homographies if available, load their low-res images for tracking
		while (true) {
			// Zero means no further new tracked ids this call.
			uint id													= zalvatro_fusiontag_getNextNewTrackedId();
			if (id == 0) {
				break;
			}
			TrackedHomography thisTrackedHomography					= null;
			foreach (TrackedHomography existing in trackedHomographies) {
				if (existing.matchId == id) {
					thisTrackedHomography							= existing;
					break;
				}
			}

			// Each match id has one entry. A repeated id reuses its entry but still starts another
			// low-resolution image load.
			if (thisTrackedHomography == null) {
				thisTrackedHomography								= new TrackedHomography();
				thisTrackedHomography.matchId						= id;
				trackedHomographies.Add(thisTrackedHomography);
			}

			// Native match ids are category ids, so they index the list at id - 1.
			FusionTagCategory category								= categories[(int)id - 1];

			// The id is captured per iteration because it is declared inside the loop.
			StreamingAssetsAsyncLoader.LoadBinaryAsset(category.lowResImagePath, (byte[] data) => {
				zalvatro_fusiontag_provideLowResImage(id, data, data.Length);
			});
		}

		if (nativeRequestForTracking != null) {
			// Returning here also skips the preview step. The frame stays held and
			// gotFrameToDisplay stays true, so Update submits nothing new until tracking finishes.
			if (zalvatro_fusiontag_waitingForTracking()) {
				return;
			}

			for (int i = 0; i<trackedHomographies.Count; i++){
				TrackedHomography trackedHomography						= trackedHomographies[i];
				uint matchId											= 0;
				// When true, matchId is the request the homography came from. A mismatch means the
				// object was not found in the current frame, so it is reported lost but kept. When
				// false the native side has stopped tracking it and the entry is removed.
				if (zalvatro_fusiontag_getTrackedHomography(trackedHomography.matchId, ref matchId, trackedHomography.homography)) {
					if (matchId != nativeRequestForTracking.requestId) {
						//Still tracking an object but we need to check the new frame for this object in case it's moved out of view
						if (trackedHomography.published) {
							trackedHomography.published				= false;
							if (onObjectLost != null) {
								FusionTagCategory category			= categories[(int)trackedHomography.matchId - 1];
								onObjectLost(nativeRequestForTracking.requestTime, category.categoryName);
							}
						}
					} else {
						//New request matched successfully
						bool newlyFound							    = false;
						// newlyFound is true only on the first successful frame after the object
						// was unpublished.
						if (!trackedHomography.published) {
							trackedHomography.published				= true;
							newlyFound								= true;
						}
						// processTrackingResult invokes onObjectTracked directly, so it runs only
						// when a handler exists.
						if (onObjectTracked != null) {
							processTrackingResult(nativeRequestForTracking,
								trackedHomography.matchId, trackedHomography.homography, newlyFound);
						}
					}
				} else {
					// Decrementing i makes the loop revisit the index that the next entry has
					// shifted into.
					trackedHomographies.RemoveAt(i--);
					if (trackedHomography.published && onObjectLost != null) {
						FusionTagCategory category			        = categories[(int)trackedHomography.matchId - 1];
						onObjectLost(nativeRequestForTracking.requestTime, category.categoryName);
					}
				}
			}
			
			// Clearing this lets the next frame be submitted.
			nativeRequestForTracking						        = null;
		}

		if (gotFrameToDisplay) {
			supplyFrameToCameraPreview();
			// The held frame is released only after it has been copied to the preview.
			fusionCam.discardOldestFrame();
			gotFrameToDisplay								        = false;
		}
	}
	
	/// <summary>
	/// Textures are recreated only when the main texture is missing or the active format's size
	/// differs. For YUY2 the luminance is full size and the UV texture is half size, so 640x480
	/// gives 640x480 and 320x240.
	/// </summary>
	private void prepareCameraPreviewTextures() {
		int imageWidth = fusionCam.getActiveFormat().presetEquivalent.width;
		int imageHeight = fusionCam.getActiveFormat().presetEquivalent.height;
		if (cameraOutputComponentMainTexture == null || cameraOutputComponentMainTexture.width != imageWidth || cameraOutputComponentMainTexture.height != imageHeight) {
			if (fusionCam.getNativeTextureFormat() == TextureFormat.YUY2) {
				//Note half-size 2-channel UV channel
				cameraOutputComponentMainTexture					= new Texture2D(
					imageWidth, imageHeight, TextureFormat.Alpha8, false
				);
				cameraOutputComponentMainTexture.filterMode			= FilterMode.Point;
				cameraOutputComponentSecondTexture					= new Texture2D(
					imageWidth / 2, imageHeight / 2, TextureFormat.RGBA4444, false
				);
				cameraOutputComponentSecondTexture.filterMode		= FilterMode.Point;
			} else {
				cameraOutputComponentMainTexture					= new Texture2D(
					imageWidth,
					imageHeight,
					fusionCam.getNativeTextureFormat(), false
				);
			}
		}
	}
	
	//Transfer a frame from FusionCam to the shared FusionTagClient output (debug view), handling channel conversions
	private void supplyFrameToCameraPreview() {
		// Rechecks the texture sizes because the camera or format may have changed since the last
		// frame, for example after switchCamera.
		prepareCameraPreviewTextures();
	
		// Leaves the black fallback shader once real frame data is available.
		cameraOutputMaterial.shader = cameraOutputPrimaryShader;
	
		if (fusionCam.getNativeTextureFormat() == TextureFormat.YUY2) {
			//Split into luminance and UV textures, combined by the preview shader
			fusionCam.getOldestFrameUnityTextureYUV(cameraOutputComponentMainTexture, cameraOutputComponentSecondTexture);
			
			cameraOutputMaterial.SetTexture("_MainTex", cameraOutputComponentMainTexture);
			cameraOutputMaterial.SetTexture("_UVChannels", cameraOutputComponentSecondTexture);
		} else {
			//Fill texture with 4-channel data
			fusionCam.getOldestFrameUnityTexture4Channel(cameraOutputComponentMainTexture);
			
            cameraOutputMaterial.SetTexture("_MainTex", cameraOutputComponentMainTexture);
		}
	}

	/// <summary>
	/// Always reports the category match. Then, for each mark i, it averages a 3x3 sample at the
	/// mark's calibration point in the border and takes the expected border colour minus that
	/// average as a lighting correction. The correction is added to the mark's own 3x3 average, and
	/// bit i is set when the corrected colour falls within tolerance of the border colour.
	/// </summary>
	private void processRecognitionResult(FusionTagNativeRequest request, uint homographyBestMatch, double[] homography) {
		FusionTagCategory category			= categories[(int)homographyBestMatch - 1];
		if (onCategoryMatch != null) {
			onCategoryMatch(request.requestTime, category.categoryName, homography);
		}

		if (!category.hasMarkData()) {
			return;
		}
		
		// Lower and upper bounds of the tolerance window, clamped to 0 and 0xFF. Alpha plays no
		// part in the comparison.
		Color32 borderWhite					= new Color32((byte)Math.Max(category.borderColour.r - MARK_COLOUR_TOLERANCE, 0x00),
			(byte)Math.Max(category.borderColour.g - MARK_COLOUR_TOLERANCE, 0x00),
			(byte)Math.Max(category.borderColour.b - MARK_COLOUR_TOLERANCE, 0x00), 0x00);
		Color32 white						= new Color32((byte)Math.Min(category.borderColour.r + MARK_COLOUR_TOLERANCE, 0xFF),
			(byte)Math.Min(category.borderColour.g + MARK_COLOUR_TOLERANCE, 0xFF),
			(byte)Math.Min(category.borderColour.b + MARK_COLOUR_TOLERANCE, 0xFF), 0x00);
		ulong markRegisters					= 0;
		// Bit i of markRegisters records mark i. Only bits 0 to 55 are read afterwards: 48 data
		// bits and an 8-bit checksum.
		for (int i = 0; i<category.markPoints.Count; i++) {
			//Sample 3x3 grid at border for contrast
			int borderR						= 0;
			int borderG						= 0;
			int borderB						= 0;
			for (int x = -1; x<=1; x++) {
				for (int y = -1; y<=1; y++) {
					Vector2 calibrationPoint= category.calibrationPoints[i];
					// The offsets are applied in the original image before the homography, so the
					// 3x3 neighbourhood is in card coordinates.
					Vector2 perspectiveMarkPoint = perspectiveTransform(calibrationPoint + new Vector2(x, y), homography);
					Color32 rgba			= request.getRGBA(perspectiveMarkPoint);
					borderR					+= rgba.r;
					borderG					+= rgba.g;
					borderB					+= rgba.b;
				}
			}
			// Example: an expected border channel of 240 with an observed average of 200 gives a
			// correction of +40.
			int contrastR					= category.borderColour.r - borderR / 9;
			int contrastG					= category.borderColour.g - borderG / 9;
			int contrastB					= category.borderColour.b - borderB / 9;

			//Sample 9 around mark point to ignore jpeg noise
			int r							= 0;
			int g							= 0;
			int b							= 0;
			for (int x = -1; x<=1; x++) {
				for (int y = -1; y<=1; y++) {
					Vector2 markPoint		= category.markPoints[i];
					Vector2 perspectiveMarkPoint = perspectiveTransform(markPoint + new Vector2(x, y), homography);
					Color32 rgba			= request.getRGBA(perspectiveMarkPoint);
					r						+= rgba.r;
					g						+= rgba.g;
					b						+= rgba.b;
				}
			}
			float multiplier				= 1.0f;
			// Continuing the example, a mark averaging 190 corrects to 230, which lies within 220
			// to 255 and sets the bit; a mark averaging 100 corrects to 140 and does not.
			int correctedRed				= r / 9 + (int)((contrastR) * multiplier);
			if (correctedRed < 0) {
				correctedRed				= 0x00;
			} else if (correctedRed > 0xFF) {
				correctedRed				= 0xFF;
			}
			int correctedGreen				= g / 9 + (int)((contrastG) * multiplier);
			if (correctedGreen < 0) {
				correctedGreen				= 0x00;
			} else if (correctedGreen > 0xFF) {
				correctedGreen				= 0xFF;
			}
			int correctedBlue				= b / 9 + (int)((contrastB) * multiplier);
			if (correctedBlue < 0) {
				correctedBlue				= 0x00;
			} else if (correctedBlue > 0xFF) {
				correctedBlue				= 0xFF;
			}
			bool withinBorderColour			= (correctedRed <= white.r && correctedRed >= borderWhite.r &&
				correctedGreen <= white.g && correctedGreen >= borderWhite.g &&
				correctedBlue <= white.b && correctedBlue >= borderWhite.b);
			if (withinBorderColour) {
				markRegisters				|= (ulong)1 << i;
			}
		}
		//Check checksum in last byte
		uint checksum					= 0;
		for (int i = 0; i < 6; i++) {
			checksum					= (uint)(((long)checksum + ((long)(UInt32)((long)(markRegisters >> (8 * i)) & 0xFF))) & 0xFF);
		}
		checksum						= (((checksum ^ 0xFF) + 1) & 0xFF);
		// The checksum is compared with byte 6, bits 48 to 55. An all-zero register passes the
		// checksum arithmetic, so it is rejected explicitly.
		if (markRegisters != 0 && checksum == ((long)(markRegisters >> 48) & 0xFF)) {
			if (onCardMatch != null) {
				// The low 48 bits are reported as the card value, and byte 5 (bits 40 to 47) is
				// also reported separately as the counter.
				ulong reportedCard		= markRegisters & (ulong)0xFFFFFFFFFFFF;
				uint incrementCounter	= (uint)((reportedCard >> 0x28) & 0xFF);
				onCardMatch(reportedCard, incrementCounter);
			}
		} else {
			if (onCardChecksumFailed != null) {
				onCardChecksumFailed();
			}
		}
	}
	
	/*Convert the 2D perspective transformation to a 3D transformation which can be applied directly to the capture device.
	The set up splits our representation into three 3D vectors rX, rY, and translationOut*/
	private void processTrackingResult(FusionTagNativeRequest request, uint homographyBestMatch, double[] homography, bool newlyFound) {
		// Projects the category corners through the homography. It then builds intrinsics from the
		// focal length and sensor size; 4 mm focal length, 640 px width and a 4.8 mm sensor give
		// focusX of about 533.3 px. The inverted intrinsics are applied to the homography, and the
		// result is normalised into an initial pose that the native planar solve refines.
		FusionTagCategory category = categories[(int)homographyBestMatch - 1];
		updateOriginalImageTrackingCoordinates(category.imageWidth, category.imageHeight);
		float[] trackCoordinates				= new float[originalImageTrackingCoordinates.Length];
		for (int i = 0; i < originalImageTrackingCoordinates.Length / 2; i++) {
			Vector2 perspectiveLocation				= perspectiveTransform(
				new Vector2(originalImageTrackingCoordinates[i * 2], originalImageTrackingCoordinates[i * 2 + 1]), homography
			);
			trackCoordinates[i * 2]					= perspectiveLocation.x;
			trackCoordinates[i * 2 + 1]				= perspectiveLocation.y;
		}
		float focalLength						= fusionCam.getCameraFocalLength();
		float sensorWidth						= fusionCam.getCameraSensorWidth();
		float sensorHeight						= fusionCam.getCameraSensorHeight();
		float focusX							= focalLength * ((float)request.imageWidth / sensorWidth);
		float focusY							= focalLength * ((float)request.imageHeight / sensorHeight);
		float opticalCenterX					= request.imageWidth / 2.0f;
		float opticalCenterY					= request.imageHeight / 2.0f;
		
		// This is the inverse of the intrinsic matrix, so multiplying by it maps pixel coordinates
		// to normalised camera coordinates.
		float[] cameraMatrix					= new float[9] { 1 / focusX, 0, -opticalCenterX / focusX, 0, 1 / focusY, -opticalCenterY / focusY, 0, 0, 1 }; //Row/column ordering
		float[] cameraOrientationInverted		= new float[9] { (float)homography[0], (float)homography[1], (float)homography[2], (float)homography[3], (float)homography[4], (float)homography[5], (float)homography[6], (float)homography[7], (float)homography[8] };
		float[] combined						= multiplyMatrices(cameraMatrix, cameraOrientationInverted);
		Vector3 rX								= new Vector3( combined[0], -combined[3],  combined[6]); //Transposed into 2D coordinate set, but Y axis is inverted to convert OpenGL to OpenCV coordinates
		Vector3 rY								= new Vector3( combined[1], -combined[4],  combined[7]);
		Vector3 translationOut					= new Vector3( combined[2], -combined[5],  combined[8]);
		
		/*Magnitudes multiplied by the image size in that dimension gives the total dimensional scale of the transform.
		Coordinate for each corner from P(0,0) to Q(width,height)=Px+Qy+(0,0,1). Each coordinate has an X (=Rx+Ry+1)
		and Y co-ordinate and a relative weighting Z, so X' = Xx/Z and Y' = Yy/Z.*/
		float totalScale						= rX.magnitude * category.imageWidth + rY.magnitude * category.imageHeight;
		float scale								= category.imageWidth + category.imageHeight;
		// Rescales the columns so that their size-weighted lengths match the card size. If both
		// column lengths are 0.5, the factor is 2 and both become unit length.
		float factor							= scale / totalScale;
		translationOut							*= factor;
		rX										*= factor;
		rY										*= factor;		
		
		//Rotation matrix from the perspective transform, turned into a Unity quaternion
		Vector3 rZ								= Vector3.Cross(rX, rY);
		Quaternion rotation						= Quaternion.LookRotation(rZ, rY);
		Vector3 rZ2								= Vector3.Cross(rZ, rX);
		Quaternion rotation2					= Quaternion.LookRotation(rZ, rZ2);
		// Blends two orthonormal frames that share rZ: one keeps rY as up and the other keeps rX
		// as right. The weight is h/(w+h), so a square card uses 0.5 and a 300x400 card uses about
		// 0.571, favouring the frame that keeps rY.
		Quaternion rotationBlended				= Quaternion.Slerp(rotation2, rotation, (float)category.imageHeight/(float)(category.imageWidth+category.imageHeight));
		Vector3 unityRX							= rotationBlended * Vector3.right;
		Vector3 unityRY							= rotationBlended * Vector3.up;
		Vector3 unityRZ							= rotationBlended * Vector3.forward;
		// Unity axes are written into the native row-major layout with y rows and the z column
		// negated. The array is both the initial guess and the output of the native solve.
		double[] rotationMatrix					= new double[9] {
			unityRX.x, unityRY.x, -unityRZ.x,
			-unityRX.y, -unityRY.y, unityRZ.y,
			unityRX.z, unityRY.z, -unityRZ.z
		};

		// y is negated into the native convention here, and the lines after the call convert it
		// back.
		double[] translationVector				= new double[3] { translationOut.x, -translationOut.y, translationOut.z };
		zalvatro_fusiontag_calculatePlanarTransformation(
			(uint)(originalImageTrackingCoordinates.Length / 2), originalImageTrackingCoordinates, trackCoordinates, focusX, focusY, opticalCenterX, opticalCenterY,
			rotationMatrix, translationVector
		);
		translationOut.x						= (float)translationVector[0];
		translationOut.y						= -(float)translationVector[1];
		translationOut.z						= (float)translationVector[2];
		
		//Help C# out by making unity orientation vectors
		Vector3 orientationRight				= new Vector3((float)rotationMatrix[0], -(float)rotationMatrix[3],  (float)rotationMatrix[6]);
		Vector3 orientationUp					= new Vector3((float)rotationMatrix[1], -(float)rotationMatrix[4],  (float)rotationMatrix[7]);
		Vector3 orientationForwards				= new Vector3((float)rotationMatrix[2], -(float)rotationMatrix[5],  (float)rotationMatrix[8]);
		
		//Compensate for rotated images
		Quaternion orientationOffset			= Quaternion.AngleAxis((float)fusionCam.getCurrentOrientation(), Vector3.forward);
		translationOut							= orientationOffset * translationOut;
		orientationRight						= orientationOffset * orientationRight;
		orientationUp							= orientationOffset * orientationUp;
		orientationForwards						= orientationOffset * orientationForwards;
		
		//Super hack to make card rendering work - PlanarTransformation actually gives the position of the centre of the card when what we want is coordinate zero
		translationOut							+= orientationRight * (category.imageWidth * 0.5f) + orientationUp * (category.imageHeight * 0.5f);
		onObjectTracked(request.requestTime, category.categoryName,
			category.imageWidth, category.imageHeight, translationOut, orientationRight, orientationUp, orientationForwards, newlyFound);
	}
	
	/// <summary>
	/// Applies a row-major 3x3 homography with perspective division. The matrix 2,0,0, 0,2,0, 0,0,1
	/// maps (3,4) to (6,8), and a zero weight returns the origin instead of dividing.
	/// </summary>
	private Vector2 perspectiveTransform(Vector2 pointIn, double[] homography) {
		Vector3 result							= new Vector3();
		result.x								= (float)(homography[0] * pointIn.x + homography[1] * pointIn.y + homography[2] * 1);
		result.y								= (float)(homography[3] * pointIn.x + homography[4] * pointIn.y + homography[5] * 1);
		result.z								= (float)(homography[6] * pointIn.x + homography[7] * pointIn.y + homography[8] * 1);
		if (result.z != 0) {
			return new Vector2(result.x / result.z, result.y / result.z);
		} else {
			return new Vector2(0, 0);
		}
	}
	
	/// <summary>
	/// Row-major 3x3 product of left times right; neither input is modified.
	/// </summary>
	private float[] multiplyMatrices(float[] left, float[] right) {
		float[] result							= new float[9];
		result[0] = left[0] * right[0] + left[1] * right[3] + left[2] * right[6];
		result[1] = left[0] * right[1] + left[1] * right[4] + left[2] * right[7];
		result[2] = left[0] * right[2] + left[1] * right[5] + left[2] * right[8];
		result[3] = left[3] * right[0] + left[4] * right[3] + left[5] * right[6];
		result[4] = left[3] * right[1] + left[4] * right[4] + left[5] * right[7];
		result[5] = left[3] * right[2] + left[4] * right[5] + left[5] * right[8];
		result[6] = left[6] * right[0] + left[7] * right[3] + left[8] * right[6];
		result[7] = left[6] * right[1] + left[7] * right[4] + left[8] * right[7];
		result[8] = left[6] * right[2] + left[7] * right[5] + left[8] * right[8];
		return result;
	}

	//Method hooks for Android library
	private AndroidJavaObject fusionTagAndroid = null;
	/// <summary>
	/// Attaches the current thread to JNI and gets the Java singleton through its static
	/// getInstance.
	/// </summary>
	private void android_create() {
		AndroidJNI.AttachCurrentThread();
		fusionTagAndroid				= new AndroidJavaClass("com.zalvatro.opencv2.AndroidLink").CallStatic<AndroidJavaObject>("getInstance");
	}
	/// <summary>
	/// Depends on android_create having set fusionTagAndroid first.
	/// </summary>
	private void android_startThread(int threadId) {
		fusionTagAndroid.Call("startThread", threadId);
	}

	//Tracked homographies let us fire off alternating recognition requests whilst tracking is still going
	private class TrackedHomography {
		public uint matchId;
		/// <summary>
		/// Filled in place by the native call on every tracking poll.
		/// </summary>
		public readonly double[] homography				= new double[9];
		/// <summary>
		/// True while onObjectTracked has announced the object and no lost event has followed.
		/// </summary>
		public bool published							= false;
	}
}
