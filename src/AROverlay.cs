/*
 * Draws an augmented-reality layer over a live camera feed and turns touches on the rendered
 * models into tap and swipe calls. Prepare builds a virtual camera that draws the camera image on
 * a quad near its far plane and renders into a RenderTexture shown by a RawImage, plus an inactive
 * orthographic card camera holding a card builder. OnObjectTracked and OnObjectLost create, pose
 * and destroy one model hierarchy per category name. Update keeps the quad aligned with the device
 * image, activates models whose delay has passed, renders at most one queued card texture at a
 * time, and routes input to each tracked object's interaction handler. Prepare must succeed first:
 * Update does nothing and the tracking callbacks throw until it has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using static FusionCam;
using Framework;

public class AROverlay : MonoBehaviour
{
    public CameraUI cameraUI;
    public GameObject arRoot;
    public GameObject cardBuilder;
    public RawImage arOutput;
    public CardCarouselInfoPopup cardCarouselInfoPopup;
    /// <summary>
    /// Set only at the end of a successful Prepare; a failed Prepare leaves it false.
    /// </summary>
    private bool prepared;
    private FusionTagClient fusionTagClient;
    /// <summary>
    /// Resolution of the AR output texture; Update also uses it to map screen touches into the
    /// virtual camera's pixel space.
    /// </summary>
    private const int AR_OUTPUT_WIDTH = 720;
    private const int AR_OUTPUT_HEIGHT = 540;
    private GameObject arVirtualCameraObject;
    private GameObject cameraOutputQuad;
    private GameObject arLightObject;
    /// <summary>
    /// Size of each per-model card texture the card camera renders into.
    /// </summary>
    private const int CARD_RENDER_WIDTH = 256;
    private const int CARD_RENDER_HEIGHT = 370;
    private GameObject cardGeneratorObject;
    /// <summary>
    /// Request whose card render is active. Update clears it once more than two frames have passed:
    /// started at frame 100, it is cleared at frame 103, so the card camera renders during frames
    /// 100 to 102.
    /// </summary>
    private ARCardRequest arCardInProgress;
    private GameObject cardCameraObject;
    /// <summary>
    /// FIFO queue; Update takes at most one request from the head per frame, and only when no
    /// render is in progress.
    /// </summary>
    private readonly List<ARCardRequest> arCardRequests = new List<ARCardRequest>();
    /// <summary>
    /// Pairs each target model with the RenderTexture on its material, so the texture can be
    /// released when the model is destroyed, re-rendered, or everything is torn down.
    /// </summary>
    private readonly List<KeyValuePair<GameObject, RenderTexture>> cardRenderTextures = new List<KeyValuePair<GameObject, RenderTexture>>();
    private static readonly UnityEngine.Logger logger = Logging.GetLogger(typeof(AROverlay));
    /// <summary>
    /// Inactive models waiting for their activation time; polled every Update.
    /// </summary>
    private readonly List<ARDelayedModel> delayedModels = new List<ARDelayedModel>();
    /// <summary>
    /// One entry per tracked category; OnObjectTracked rejects a second newly found entry for the
    /// same name.
    /// </summary>
    private readonly Dictionary<string, ARTrackedObject> arObjectsByCategory = new Dictionary<string, ARTrackedObject>();
    private InputHub inputHub;
    /// <summary>
    /// Screen position at touch down; compared with the touch-up position to tell a tap from a
    /// swipe.
    /// </summary>
    private Vector2 touchStart;
    /// <summary>
    /// Interactable model hit at touch down, or null; touch up only dispatches when it is set.
    /// </summary>
    private GameObject touchedGameObject;

    /// <summary>
    /// Keeps everything created for one tracked category so OnObjectLost and OnDisable can stop its
    /// audio and destroy its hierarchy.
    /// </summary>
    private class ARTrackedObject
    {
        public ARConfig config { get; private set; }
        public GameObject root { get; private set; }
        public ARInteractionHandler interactionHandler { get; private set; }
        public AudioController loopingAudioController { get; private set; }
        /// <summary>
        /// Unix time in ms at construction; OnObjectLost subtracts it to report how long the
        /// category was tracked.
        /// </summary>
        public readonly long trackingStarted;
        public ARTrackedObject(ARConfig config, GameObject root, ARInteractionHandler interactionHandler, AudioController loopingAudioController)
        {
            this.config = config;
            this.root = root;
            this.interactionHandler = interactionHandler;
            this.loopingAudioController = loopingAudioController;
            this.trackingStarted = DateTimeExt.UnixTimeMS();
        }
    }

    /// <summary>
    /// Added to models that receive an animator controller, carrying the config's hasIdleExtra
    /// flag.
    /// </summary>
    public class ARAnimatableModel : MonoBehaviour
    {
        public bool hasIdleExtra;
    }

    /// <summary>
    /// Attached to a deactivated model; Update polls ShouldActivate and calls Activate, which shows
    /// the model and removes this component.
    /// </summary>
    public class ARDelayedModel : MonoBehaviour
    {
        private long activationStartsAt;

        /// <summary>
        /// Only ever moves the activation time later. A call at time T with 0.5 s sets T+500; a
        /// call with 0.1 s at T+10 gives T+110, which is earlier, so T+500 stays. The int cast
        /// drops fractional milliseconds.
        /// </summary>
        public void UpdateDelay(float activateDelay)
        {
            long startsAt = DateTimeExt.UnixTimeMS() + (int)(activateDelay * 1000);
            if (startsAt > this.activationStartsAt)
            {
                this.activationStartsAt = startsAt;
            }
        }

        /// <summary>
        /// A component that never received a delay holds 0 and therefore activates on the first
        /// check.
        /// </summary>
        public bool ShouldActivate()
        {
            return this.activationStartsAt <= DateTimeExt.UnixTimeMS();
        }

        public void Activate()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // calling this after the component or its object was destroyed does nothing.
            if (this != null)
            {
                this.gameObject.SetActive(true);
                // Removes only this component, not the model, which stays active; Unity performs
                // the destruction at the end of the frame.
                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Marks models a touch raycast may select; it sits on the same object as the BoxCollider added
    /// in setupTrackedARConfigModel, so the raycast's hit transform carries it.
    /// </summary>
    public class ARInteractableModel : MonoBehaviour
    {
        public ARConfigModel configModel;
    }

    /// <summary>
    /// A model waiting for a rendered card texture; frameStarted is set only when Update starts
    /// rendering it.
    /// </summary>
    private class ARCardRequest
    {
        public readonly int cardId;
        public GameObject targetModel { get; private set; }
        public int frameStarted;
        public ARCardRequest(GameObject targetModel, int cardId)
        {
            this.targetModel = targetModel;
            this.cardId = cardId;
        }
    }
    
    /// <summary>
    /// Put on both AR cameras. Unity calls OnPreRender and OnPostRender around that camera's
    /// render, so fog and ambient light are switched off only for the AR output and scene settings
    /// are restored for other cameras.
    /// </summary>
    private class ArCameraRenderSettingsManager : MonoBehaviour
    {
        private bool preRenderFogState;
        private float preRenderAmbientIntensity;
        private Color preRenderAmbientColour;

        void OnPreRender()
        {
            this.preRenderFogState = RenderSettings.fog;
            RenderSettings.fog = false;
            this.preRenderAmbientIntensity = RenderSettings.ambientIntensity;
            RenderSettings.ambientIntensity = 0f;
            this.preRenderAmbientColour = RenderSettings.ambientLight;
            RenderSettings.ambientLight = Color.black;
        }

        /// <summary>
        /// Restores exactly the values saved in OnPreRender, so the two callbacks must stay paired.
        /// </summary>
        void OnPostRender()
        {
            RenderSettings.fog = this.preRenderFogState;
            RenderSettings.ambientIntensity = this.preRenderAmbientIntensity;
            RenderSettings.ambientLight = this.preRenderAmbientColour;
        }
    }

    /// <summary>
    /// Returns false if the output RenderTexture cannot be created; prepared then stays false, so
    /// Update returns early and both tracking callbacks throw.
    /// </summary>
    public bool Prepare(FusionTagClient fusionTagClient)
    {
        this.fusionTagClient = fusionTagClient;
        this.arVirtualCameraObject = new GameObject("arVirtualCamera");
        Camera arVirtualCamera = this.arVirtualCameraObject.AddComponent<Camera>();
        // The clip range 10 to 10000 encloses both the tracked models and the camera-image quad
        // placed just before the far plane.
        arVirtualCamera.nearClipPlane = 10f;
        arVirtualCamera.farClipPlane = 10000f;
        // Matching the physical camera's vertical field of view makes virtual models line up with
        // the camera image behind them.
        arVirtualCamera.fieldOfView = fusionTagClient.getCamera().getCameraVerticalFOV();
        arVirtualCamera.clearFlags = CameraClearFlags.Color;
        arVirtualCamera.backgroundColor = Color.black;
        // Only the AR layer is drawn; the quad, tracked objects and card canvas are all moved onto
        // that layer.
        arVirtualCamera.cullingMask = Layers.ARCameraMask;
        this.arVirtualCameraObject.AddComponent<ArCameraRenderSettingsManager>();
        // Colour target with a 16-bit depth buffer so models are depth-sorted correctly.
        RenderTexture arOutputRenderTexture = new RenderTexture(AR_OUTPUT_WIDTH, AR_OUTPUT_HEIGHT, 16, RenderTextureFormat.ARGB32);
        if (!arOutputRenderTexture.Create())
        {
            Framework.LoggerExt.LogWarning(logger, "Failed to create RenderTexture for AR output");
            return false;
        }
        arVirtualCamera.targetTexture = arOutputRenderTexture;
        this.arOutput.texture = arOutputRenderTexture;
        this.cameraOutputQuad = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("OutputPlane"));
        this.cameraOutputQuad.name = "cameraOutputQuad";
        this.cameraOutputQuad.layer = Layers.ARCameraBit;
        // Parenting to the virtual camera with local coordinates keeps the quad fixed in front of
        // it.
        this.cameraOutputQuad.transform.SetParent(arVirtualCameraObject.transform, false);
        // One unit before the far plane keeps the quad behind every model while still inside the
        // frustum.
        float depthIntoFrustum = arVirtualCamera.farClipPlane - 1f;
        this.cameraOutputQuad.transform.localPosition = new UnityEngine.Vector3(0, 0, depthIntoFrustum);
        // Frustum size at that depth is 2·d·tan(fov/2). With d = 9999 and fov 60°, tan 30° ≈ 0.577
        // gives height ≈ 11546; an aspect of 1.333 gives width ≈ 15395, so the quad exactly fills
        // the view.
        float frustumHeight = 2.0f * depthIntoFrustum * Mathf.Tan(arVirtualCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float frustumWidth = frustumHeight * arVirtualCamera.aspect;
        this.cameraOutputQuad.transform.localScale = new UnityEngine.Vector3(frustumWidth, frustumHeight, 1);
        MeshRenderer meshRenderer = this.cameraOutputQuad.GetComponent<MeshRenderer>();
        meshRenderer.material = fusionTagClient.cameraOutputMaterial;
        this.arLightObject = new GameObject("arLight");
        // A directional light under arRoot; OnObjectTracked overwrites its colour and intensity
        // with each tracked config's values.
        this.arLightObject.transform.SetParent(this.arRoot.transform);
        Light arLight = this.arLightObject.AddComponent<Light>();
        arLight.type = LightType.Directional;
        arLight.color = Color.white;
        arLight.range = arVirtualCamera.farClipPlane;
        this.cardCameraObject = new GameObject("cardCamera");
        // Rotated 180° about Y, so the card camera looks along world −Z.
        this.cardCameraObject.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
        Camera cardCamera = cardCameraObject.AddComponent<Camera>();
        cardCamera.farClipPlane = 1000f;
        cardCamera.orthographic = true;
        // An orthographic size is half the vertical view, so 185 shows 370 units, matching
        // CARD_RENDER_HEIGHT; the transparent clear colour leaves everything outside the card
        // see-through.
        cardCamera.orthographicSize = 185f;
        cardCamera.clearFlags = CameraClearFlags.Color;
        cardCamera.backgroundColor = Color.clear;
        cardCamera.cullingMask = Layers.ARCameraMask;
        this.cardCameraObject.AddComponent<ArCameraRenderSettingsManager>();
        GameObject cardCanvasObject = new GameObject("cardCanvas");
        // World-space canvas under the card camera holding an instance of cardBuilder; the whole
        // subtree goes onto the AR layer so the card camera's mask includes it.
        cardCanvasObject.transform.SetParent(cardCamera.transform, false);
        Canvas cardCanvas = cardCanvasObject.AddComponent<Canvas>();
        cardCanvas.renderMode = RenderMode.WorldSpace;
        cardCanvas.worldCamera = cardCamera;
        this.cardGeneratorObject = UnityEngine.Object.Instantiate(this.cardBuilder);
        this.cardGeneratorObject.transform.SetParent(cardCanvasObject.transform, false);
        cardCanvasObject.SetLayerRecursive(Layers.ARCameraBit);
        // Stays inactive until Update starts a card render.
        this.cardCameraObject.SetActive(false);

        inputHub = new InputHub();
        inputHub.Initialise();
        this.prepared = true;
        return true;
    }

    void Update()
    {
        if (!prepared)
        {
            return;
        }
        
        // Apply current camera orientation to output quad
        this.cameraOutputQuad.transform.localRotation = Quaternion.Euler(0, 0, fusionTagClient.getCamera().getCurrentOrientation());
        // The quad's scale is recomputed every frame because the active device's image origin and
        // mirroring can change its sign.
        var origin = fusionTagClient.getCamera().getActiveDevice().imageOrigin;
        var arVirtualCamera = this.arVirtualCameraObject.GetComponent<Camera>();
        var depthIntoFrustum = arVirtualCamera.farClipPlane - 1f;
        this.cameraOutputQuad.transform.localPosition = new UnityEngine.Vector3(0, 0, depthIntoFrustum);
        float frustumHeight = 2.0f * depthIntoFrustum * Mathf.Tan(arVirtualCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float frustumWidth = frustumHeight * arVirtualCamera.aspect;
        // A negative height flips the quad vertically for devices whose image starts at the
        // top-left.
        if (origin == ImageOrigin.TOP_LEFT)
        {
            frustumHeight *= -1;
        }
        // A negative width mirrors the quad horizontally for mirrored devices.
        if (fusionTagClient.getCamera().getActiveDevice().horizontallyMirrored)
        {
            frustumWidth *= -1;
        }
        this.cameraOutputQuad.transform.localScale = new Vector3(frustumWidth, frustumHeight, 1);
        
        // Manage delayed models
        List<ARDelayedModel> delayedModelsToActivate = new List<ARDelayedModel>();
        // Models are activated in this loop and removed in the next, since removing from a List
        // while enumerating it throws InvalidOperationException.
        foreach (ARDelayedModel delayedModel in this.delayedModels)
        {
            if (delayedModel.ShouldActivate())
            {
                delayedModel.Activate();
                delayedModelsToActivate.Add(delayedModel);
            }
        }
        foreach (ARDelayedModel delayedModel in delayedModelsToActivate)
        {
            delayedModels.Remove(delayedModel);
        }
        
        // Manage card render request generation
        ReleaseCardRenderTextures(false);
        // The call above drops textures whose model has been destroyed. A render in progress for
        // more than two frames is ended here so the next queued request can start.
        if (arCardInProgress != null && arCardInProgress.frameStarted < Time.frameCount - 2)
        {
            cardCameraObject.SetActive(false);
            arCardInProgress = null;
        }
        // A request whose model was destroyed before its turn is discarded without rendering,
        // because the head is removed either way.
        if (arCardRequests.Count > 0 && arCardInProgress == null)
        {
            var cardRequest = arCardRequests[0];
            if (cardRequest.targetModel != null)
            {
                // The card builder is set to the requested card and refreshed before the card
                // camera is enabled, so the camera renders the new card.
                UI3DCard uiCard = cardGeneratorObject.GetComponent<UI3DCard>();
                uiCard.m_CardID = cardRequest.cardId;
                uiCard.Refresh();
                cardCameraObject.SetActive(true);
                Camera cardCamera = cardCameraObject.GetComponent<Camera>();
                RenderTexture cardRenderTexture = new RenderTexture(CARD_RENDER_WIDTH, CARD_RENDER_HEIGHT, 0, RenderTextureFormat.ARGB32);
                // A failed Create only logs a warning; the texture is still assigned and tracked.
                if (!cardRenderTexture.Create())
                {
                    Framework.LoggerExt.LogWarning(logger, "Failed to create RenderTexture for card rendering");
                }
                cardCamera.targetTexture = cardRenderTexture;
                // Releases any older texture for the same model before adding the new one, so each
                // model has at most one entry and the new texture cannot be released by this call.
                ReleaseCardRenderTextures(false, cardRequest.targetModel);
                this.cardRenderTextures.Add(new KeyValuePair<GameObject, RenderTexture>(cardRequest.targetModel, cardRenderTexture));
                Renderer targetRenderer = cardRequest.targetModel.GetComponent<Renderer>();
                // Renderer.materials returns instanced copies, so the texture goes only onto this
                // model's first material.
                targetRenderer.materials[0].mainTexture = cardRenderTexture;
                cardRequest.frameStarted = Time.frameCount;
                arCardInProgress = cardRequest;
            }
            arCardRequests.RemoveAt(0);
        }
        
        // Route updates to AR objects using their interaction handler
        foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
        {
            // Every tracked object with a handler gets an Update call each frame; objects without
            // a handler are skipped here and in all input dispatch below.
            if (arObject.interactionHandler != null)
            {
                arObject.interactionHandler.Update();
            }
        }
        
        // Process user input
        if (inputHub.GetTouchDown(false))
        {
            // The touch is normalised by screen size and scaled to the 720×540 output. A touch at
            // (540, 960) on a 1080×1920 screen becomes (0.5, 0.5) and then (360, 270), the centre
            // of the output.
            touchStart = inputHub.GetTouchPosition();

            UnityEngine.Vector3 screenPoint = touchStart;
            Vector3 screenPointUnitized = new UnityEngine.Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, 0);
            Vector3 cameraScreenPoint = new UnityEngine.Vector3(screenPointUnitized.x * AR_OUTPUT_WIDTH, screenPointUnitized.y * AR_OUTPUT_HEIGHT, 0);
            Ray ray = this.arVirtualCameraObject.GetComponent<Camera>().ScreenPointToRay(cameraScreenPoint);
            
            UnityEngine.RaycastHit hit;
            // The ray only tests the AR layer, and a hit counts only if the collider's own object
            // has ARInteractableModel; anything else clears the selection.
            bool hasHit = Physics.Raycast(ray, out hit, Mathf.Infinity, Layers.ARCameraMask);
            if (hasHit && hit.transform.gameObject.GetComponent<ARInteractableModel>() != null)
            {
                touchedGameObject = hit.transform.gameObject;
            }
            else
            {
                touchedGameObject = null;
            }
        }
        if (inputHub.GetTouchUp(false))
        {
            if (touchedGameObject != null)
            {
                // A move under 100 pixels is a tap and every handler receives it with the touched
                // object. Otherwise the larger axis picks the swipe direction and the length is
                // divided by screen width: a move of (−300, 50) on a 1080-wide screen has length ≈
                // 304, x dominates and is negative, so OnSwipeLeft gets ≈ 0.28.
                var touchEnd = (Vector2)inputHub.GetTouchPosition();
                var touchMove = touchEnd - touchStart;
                if (touchMove.magnitude < 100f) {
                    foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
                    {
                        if (arObject.interactionHandler != null)
                        {
                            arObject.interactionHandler.OnTap(touchedGameObject);
                        }
                    }
                } else {
                    var unitizedTouchMove = touchMove.magnitude / Screen.width;
                    // When the x and y moves are equal in size, the vertical branch is taken.
                    if (Math.Abs(touchMove.x) > Math.Abs(touchMove.y)) {
                        if (touchMove.x < 0f) {
                            foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
                            {
                                if (arObject.interactionHandler != null)
                                {
                                    arObject.interactionHandler.OnSwipeLeft(touchedGameObject, unitizedTouchMove);
                                }
                            }
                        } else {
                            foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
                            {
                                if (arObject.interactionHandler != null)
                                {
                                    arObject.interactionHandler.OnSwipeRight(touchedGameObject, unitizedTouchMove);
                                }
                            }
                        }
                    } else {
                        // A negative y move goes to OnSwipeDown, anything else to OnSwipeUp.
                        if (touchMove.y < 0f) {
                            foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
                            {
                                if (arObject.interactionHandler != null)
                                {
                                    arObject.interactionHandler.OnSwipeDown(touchedGameObject, unitizedTouchMove);
                                }
                            }
                        } else {
                            foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
                            {
                                if (arObject.interactionHandler != null)
                                {
                                    arObject.interactionHandler.OnSwipeUp(touchedGameObject, unitizedTouchMove);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unknown or disabled categories are ignored. When newlyFound is true, an existing entry
    /// throws; when it is false, a missing entry makes the dictionary indexer throw
    /// KeyNotFoundException. Each call re-poses the hierarchy from the given image axes.
    /// </summary>
    public void OnObjectTracked(string categoryName, uint categoryImageWidth, uint categoryImageHeight, UnityEngine.Vector3 centreOfImage, UnityEngine.Vector3 rightAlongImage, UnityEngine.Vector3 downAlongImage, UnityEngine.Vector3 intoImage, bool newlyFound)
    {
        if (!this.prepared)
        {
            throw new InvalidProgramException("Cannot call OnObjectTracked() until after Prepare()");
        }

        var arConfig = GameCoreClient.ARDatabase.DefinitionFromCategoryName(categoryName);
        if (arConfig != null && !arConfig.disabled)
        {
            ARTrackedObject trackedObject;
            if (newlyFound)
            {
                if (this.arObjectsByCategory.ContainsKey(categoryName))
                {
                    throw new System.InvalidOperationException("Cannot start tracking an object we're already tracking");
                }
                
                GameObject trackedObjectRoot = new GameObject("ARTrackedObject-" + categoryName);
                // The root is a child of the virtual camera, so the tracking vectors are applied
                // as camera-local coordinates.
                trackedObjectRoot.transform.SetParent(arVirtualCameraObject.transform, false);
                foreach (var arModel in arConfig.models)
                {
                    setupTrackedARConfigModel(arModel, trackedObjectRoot.transform, categoryImageWidth, categoryImageHeight);
                }
                // Run after all models and children are built, so every descendant is drawn by the
                // AR camera and reachable by the touch raycast.
                trackedObjectRoot.SetLayerRecursive(Layers.ARCameraBit);
                ARInteractionHandler interactionHandler = null;
                // The handler is chosen from the config's enum; a value with no branch logs an
                // error and leaves the handler null.
                if (arConfig.interactionHandler != ARConfigInteractionHandler.NONE)
                {
                    if (arConfig.interactionHandler == ARConfigInteractionHandler.TRU_CARD_POSTER)
                    {
                        interactionHandler = new TRUCardPoster(trackedObjectRoot, this);
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.ACTIVATABLE_CARD)
                    {
                        interactionHandler = new ActivatableCard(trackedObjectRoot, this.cameraUI);
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_INTRO)
                    {
                        // Each packaging handler gets the list of orders it applies to; PROMO_CARD
                        // passes null instead of a list.
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Storm, Order.Tech });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_ASTRAL)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Astral });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_DREAD)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Dread });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_MOUNTAIN)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Mountain });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_NATURE)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Nature });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_STORM)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Storm });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_TECH)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Tech });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.CARD_PACKAGING_SUPERBOOSTER)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, new List<Order> { Order.Storm, Order.Tech, Order.Nature });
                    }
                    else if (arConfig.interactionHandler == ARConfigInteractionHandler.PROMO_CARD)
                    {
                        interactionHandler = new CardPackaging(trackedObjectRoot, this, null);
                    }
                    else
                    {
                        Framework.LoggerExt.LogError(logger, "Missing AR interaction handler for ar config category: " + arConfig.fusionTagCategory);
                    }
                }
                AudioController loopingAudio = null;
                if (arConfig.loopingSound != AudioTag.NONE)
                {
                    // Started once when tracking begins and faded out in OnObjectLost or
                    // OnDisable.
                    loopingAudio = GameCoreClient.AudioManager.PlaySFX2D(arConfig.loopingSound);
                }
                trackedObject = new ARTrackedObject(arConfig, trackedObjectRoot, interactionHandler, loopingAudio);
                arObjectsByCategory.Add(categoryName, trackedObject);
            }
            else
            {
                trackedObject = arObjectsByCategory[categoryName];
            }
            // Local +Z points out of the image, toward the camera, and local +Y runs down the
            // image, so the negative y used for the TOP anchors lies toward the image's top edge.
            Quaternion imageOrientation = Quaternion.LookRotation(-intoImage, downAlongImage);
            Transform imageTransform = trackedObject.root.transform;
            imageTransform.localRotation = imageOrientation;
            imageTransform.localPosition = centreOfImage;
            // The single shared light takes the colour and intensity of whichever config was posed
            // last.
            Light arLight = arLightObject.GetComponent<Light>();
            arLight.color = arConfig.lightingColour;
            arLight.intensity = arConfig.lightingIntensity;
        }
    }

    /// <summary>
    /// Builds one configured model, applies texture, shader, animation, placement and collider,
    /// then recurses into children attached to named bones in the new model.
    /// </summary>
    private void setupTrackedARConfigModel(ARConfigModel configModel, Transform parentTransform, uint categoryImageWidth, uint categoryImageHeight)
    {
        var modelObject = GameCoreClient.GameAssetDatabase.Instantiate<GameObject>(configModel.modelAssetId);
        modelObject.name = "ARTrackedModel-" + configModel.name;
        // A non-zero delay keeps the model hidden until Update activates it.
        if (configModel.activateDelay != 0f)
        {
            DelayModelActivation(modelObject, configModel.activateDelay);
        }
        // A whole-card texture comes from an asynchronous card render, so the model also gets at
        // least a 0.1 s delay; because UpdateDelay only extends, the longer of this and
        // activateDelay wins.
        if (configModel.textureOverrideMode == TextureOverrideMode.WHOLE_CARD)
        {
            if (configModel.cardId != 0)
            {
                QueueCardRender(modelObject, configModel.cardId);
                DelayModelActivation(modelObject, 0.1f);
            }
            else
            {
                Framework.LoggerExt.LogWarning(logger, "AR model " + configModel.name + " missing configured card for texture override");
            }
        }
        else if (configModel.textureOverrideMode == TextureOverrideMode.CARD_ART)
        {
            if (configModel.cardId != 0)
            {
                var card = GameCore.CardDatabase.CardDefinition(configModel.cardId);
                var modelRenderer = modelObject.GetComponentInChildren<Renderer>();
                var cardSprite = GameCoreClient.GameAssetDatabase.Instantiate<Sprite>(card.asset);
                modelRenderer.material.mainTexture = cardSprite.texture;
                // A packed sprite lives in an atlas, so offset and scale select its region. A
                // textureRect starting at (512, 0) with a 256×370 rect in a 1024×1024 atlas gives
                // offset (0.5, 0) and scale (0.25, ≈ 0.361). The offset comes from textureRect and
                // the scale from rect.
                if (cardSprite.packed)
                {
                    var textureOffset = new UnityEngine.Vector2(cardSprite.textureRect.xMin / cardSprite.texture.width, cardSprite.textureRect.yMin / cardSprite.texture.height);
                    modelRenderer.material.mainTextureOffset = textureOffset;
                    var textureScale = new UnityEngine.Vector2(cardSprite.rect.width / cardSprite.texture.width, cardSprite.rect.height / cardSprite.texture.height);
                    modelRenderer.material.mainTextureScale = textureScale;
                }
            }
            else
            {
                Framework.LoggerExt.LogWarning(logger, "AR model " + configModel.name + " missing configured card for texture override");
            }
        }
        else if (configModel.textureOverrideMode == TextureOverrideMode.CUSTOM_TEXTURE)
        {
            if (configModel.textureOverideId != 0)
            {
                var modelRenderer = modelObject.GetComponentInChildren<Renderer>();
                var textureOverride = GameCoreClient.GameAssetDatabase.Instantiate<Sprite>(configModel.textureOverideId);
                modelRenderer.material.mainTexture = textureOverride.texture;
                // Same atlas-region mapping as the card-art branch, applied to the custom texture
                // sprite.
                if (textureOverride.packed)
                {
                    var textureOffset = new UnityEngine.Vector2(textureOverride.textureRect.xMin / textureOverride.texture.width, textureOverride.textureRect.yMin / textureOverride.texture.height);
                    modelRenderer.material.mainTextureOffset = textureOffset;
                    var textureScale = new UnityEngine.Vector2(textureOverride.rect.width / textureOverride.texture.width, textureOverride.rect.height / textureOverride.texture.height);
                    modelRenderer.material.mainTextureScale = textureScale;
                }
            }
            else
            {
                Framework.LoggerExt.LogWarning(logger, "AR model " + configModel.name + " missing configured texture for texture override");
            }
        }
        
        // A skinned renderer is preferred over a plain mesh renderer. An unknown shader name falls
        // back to Mobile/Diffuse with a warning. Light probes and received shadows are turned off.
        Renderer renderer = modelObject.GetComponentInChildren<SkinnedMeshRenderer>();
        if (renderer == null)
        {
            renderer = modelObject.GetComponentInChildren<MeshRenderer>();
        }
        if (renderer != null)
        {
            Shader shader = Shader.Find(configModel.shader);
            if (shader == null)
            {
                shader = Shader.Find("Mobile/Diffuse");
                Framework.LoggerExt.LogWarning(logger, "AR model " + configModel.name + " has invalid shader: " + configModel.shader);
            }
            renderer.material.shader = shader;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.receiveShadows = false;
        }
        
        // Both ids are needed; the loaded controller goes on the Animator of the model root, and
        // AlwaysAnimate keeps it playing even when culled.
        if (configModel.animControllerId != AssetIndex.NONE && configModel.modelAssetId != AssetIndex.NONE)
        {
            ARAnimatableModel animatable = modelObject.AddComponent<ARAnimatableModel>();
            animatable.hasIdleExtra = configModel.hasIdleExtra;
            RuntimeAnimatorController animationController = GameCoreClient.GameAssetDatabase.Load<RuntimeAnimatorController>(configModel.animControllerId);
            Animator animator = modelObject.GetComponent<Animator>();
            animator.runtimeAnimatorController = animationController;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        // Every model gets an AudioSource.
        modelObject.AddComponent<AudioSource>();

        // Parenting with worldPositionStays false makes the following transforms local to the
        // parent, which is the tracked root or an attachment bone.
        modelObject.transform.SetParent(parentTransform, false);
        UnityEngine.Vector3 basePosition = new UnityEngine.Vector3();
        // Corner anchors sit half the image size from the centre; any other value keeps the
        // centre. For a 400×300 image BOTTOM_RIGHT gives (200, 150, 0). Unary minus on the uint
        // width yields a signed long, so −400 / 2f is −200. Children use the same image-based
        // anchor relative to their bone.
        if (configModel.positionRelativeTo == ARConfigPositionRelativeTo.TOP_LEFT)
        {
            basePosition.x = -categoryImageWidth / 2f;
            basePosition.y = -categoryImageHeight / 2f;
        }
        else if (configModel.positionRelativeTo == ARConfigPositionRelativeTo.TOP_RIGHT)
        {
            basePosition.x = categoryImageWidth / 2f;
            basePosition.y = -categoryImageHeight / 2f;
        }
        else if (configModel.positionRelativeTo == ARConfigPositionRelativeTo.BOTTOM_RIGHT)
        {
            basePosition.x = categoryImageWidth / 2f;
            basePosition.y = categoryImageHeight / 2f;
        }
        else if (configModel.positionRelativeTo == ARConfigPositionRelativeTo.BOTTOM_LEFT)
        {
            basePosition.x = -categoryImageWidth / 2f;
            basePosition.y = categoryImageHeight / 2f;
        }
        modelObject.transform.localPosition = basePosition + configModel.positionOffset;
        modelObject.transform.localRotation = Quaternion.Euler(configModel.rotationOffset);
        modelObject.transform.localScale = new UnityEngine.Vector3(configModel.scaleValue, configModel.scaleValue, configModel.scaleValue);

        // Any existing collider is destroyed and a BoxCollider is added, sized to the mesh bounds
        // so the touch raycast can hit the model.
        if (configModel.interactable)
        {
            var arInteractableModel = modelObject.AddComponent<ARInteractableModel>();
            arInteractableModel.configModel = configModel;
            if (modelObject.GetComponent<Collider>() != null)
            {
                Component.Destroy(modelObject.GetComponent<Collider>());
            }
            var collider = modelObject.AddComponent<BoxCollider>();
            var skinnedMeshRenderer = modelObject.GetComponentInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                // For skinned models the shared mesh bounds set the box; if the named child
                // transform exists, its local scale multiplies the size.
                collider.center = skinnedMeshRenderer.sharedMesh.bounds.center;
                var size = skinnedMeshRenderer.sharedMesh.bounds.size;
                var gizmoBone = modelObject.transform.Find("T_SH_ReferenceJ");
                if (gizmoBone != null)
                {
                    size.Scale(gizmoBone.localScale);
                }
                collider.size = size;
            }
            else
            {
                var meshFilter = modelObject.GetComponentInChildren<MeshFilter>();
                // A plain mesh sets the box only when a MeshFilter exists and all bounds sizes are
                // non-negative; otherwise the box keeps the values it was created with.
                if (meshFilter != null && meshFilter.mesh.bounds.size.x >= 0f && meshFilter.mesh.bounds.size.y >= 0f && meshFilter.mesh.bounds.size.z >= 0f)
                {
                    collider.center = meshFilter.mesh.bounds.center;
                    collider.size = meshFilter.mesh.bounds.size;
                }
            }
        }
        
        foreach (var childModel in configModel.children)
        {
            // A child needs a bone name; FindChildTransformContaining searches the new model for
            // it, and a child without a name or a match is skipped with a warning.
            if (childModel.attachmentBone != null)
            {
                Transform attachmentTransform = modelObject.FindChildTransformContaining(childModel.attachmentBone, true);
                if (attachmentTransform != null)
                {
                    setupTrackedARConfigModel(childModel, attachmentTransform, categoryImageWidth, categoryImageHeight);
                }
                else
                {
                    Framework.LoggerExt.LogWarning(logger, "AR child model " + childModel.name + " had invalid attachment bone: " + childModel.attachmentBone);
                }
            }
            else
            {
                Framework.LoggerExt.LogWarning(logger, "AR child model " + childModel.name + " had unconfigured attachment bone");
            }
        }
    }

    /// <summary>
    /// The first call adds the component, hides the model and registers it for polling; later calls
    /// only push the activation time later.
    /// </summary>
    private void DelayModelActivation(GameObject modelObject, float delay)
    {
        var delayedModel = modelObject.GetComponent<ARDelayedModel>();
        if (delayedModel == null)
        {
            delayedModel = modelObject.AddComponent<AROverlay.ARDelayedModel>();
            delayedModel.UpdateDelay(delay);
            modelObject.SetActive(false);
            this.delayedModels.Add(delayedModel);
        }
        else
        {
            delayedModel.UpdateDelay(delay);
        }
    }

    /// <summary>
    /// Does nothing for a category that is not tracked. Fades its looping audio, reports the
    /// tracking time when a networked player entity exists, and destroys its hierarchy. Card
    /// textures on the destroyed models are freed on the next Update, and delayed models left in
    /// the list do nothing when activated, since Activate checks for destruction.
    /// </summary>
    public void OnObjectLost(string categoryName)
    {
        if (!this.prepared)
        {
            throw new InvalidProgramException("Cannot call OnObjectLost() until after Prepare()");
        }
        
        if (this.arObjectsByCategory.ContainsKey(categoryName))
        {
            var lostObject = this.arObjectsByCategory[categoryName];
            if (lostObject.loopingAudioController != null)
            {
                lostObject.loopingAudioController.FadeAndDisable(-1f);
            }
            if (Framework.NetworkClient.ActiveClient != null && Framework.NetworkClient.ActiveClient.PlayerNetworkEntity != null)
            {
                // Tracking for 5500 ms, for example, means a start at 1000 and a loss at 6500.
                int trackingDurationMs = (int)(DateTimeExt.UnixTimeMS() - lostObject.trackingStarted);
                Framework.NetworkClient.ActiveClient.PlayerNetworkEntity.NetworkRPCWithReply<FusionTagProcessResult>("UntaggedTrack", categoryName, trackingDurationMs);
            }
            Destroy(lostObject.root);
            this.arObjectsByCategory.Remove(categoryName);
        }
    }

    /// <summary>
    /// Only queues the request; Update renders it later, one request at a time.
    /// </summary>
    public void QueueCardRender(GameObject modelObject, int cardId)
    {
        this.arCardRequests.Add(new ARCardRequest(modelObject, cardId));
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip entries. Key == null uses Unity's overloaded
    /// equality and is true for destroyed models, so a call with all false and no model frees only
    /// those entries.
    /// </summary>
    private void ReleaseCardRenderTextures(bool all, GameObject model = null)
    {
        for (int i = this.cardRenderTextures.Count - 1; i >= 0; i--)
        {
            if (all || this.cardRenderTextures[i].Key == null || this.cardRenderTextures[i].Key == model)
            {
                this.cardRenderTextures[i].Value.Release();
                Destroy(this.cardRenderTextures[i].Value);
                this.cardRenderTextures.RemoveAt(i);
            }
        }
    }

    /**
     * Clean up objects created by Prepare()
     */
    void OnDisable()
    {
        // Destroying the virtual camera also destroys its children: the output quad and every
        // tracked root.
        Destroy(this.arVirtualCameraObject);
        foreach (ARTrackedObject arObject in this.arObjectsByCategory.Values)
        {
            if (arObject.loopingAudioController != null)
            {
                arObject.loopingAudioController.FadeAndDisable(-1f);
            }
            Destroy(arObject.root);
        }
        this.arObjectsByCategory.Clear();
        this.arCardRequests.Clear();
        // Frees every card texture, whatever its model's state.
        ReleaseCardRenderTextures(true);
        this.arCardInProgress = null;
        // The card camera exists only if Prepare got past creating the output RenderTexture.
        if (cardCameraObject != null)
        {
            Destroy(this.cardCameraObject);
        }
    }
}
