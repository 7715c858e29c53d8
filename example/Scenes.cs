// The example's scenes: builds each of the three scenes in code as the missing .unity files would hold
// them, loads it, feeds it one command at a time and describes what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using GoogleMobileAds.Api;
using com.garvinia.unityandroidbridge;
using Title = DetectedGesture.GestureTitle;
using Hand = GestureObject.Hand;
using Interaction = GestureObject.Interaction;

/// <summary>
/// Builds one of three scenes in code: the camera, recogniser, simulator, canvas buttons and
/// managers, then stages made of gesture effects. Private serialized fields are filled by
/// reflection. Build clears the shared statics, builds the common objects and then one scene's
/// stages, runs beforeLoad, and only then calls Player.Load. After that, Execute drives the scene
/// one text command at a time. A gesture goes either to the Java-side ColorGesture or to a
/// simulator slot, and waits step Player frames. State reads the objects kept in this class's
/// fields and lists back what the screen shows.
/// </summary>
public class Scene
{
    /// <summary>
    /// The only names Build accepts. MiteZoPlusDemo has its own builder, and the other two share
    /// _CameraApp.
    /// </summary>
    public static readonly string[] Names = { "ARCameraApp", "ColorGestureDemo", "MiteZoPlusDemo" };
    /// <summary>
    /// The instruction panel is built at 800x600, and the managers are given 100 as the shrink
    /// width and height. State uses these same limits to call a panel collapsed, expanded or
    /// moving.
    /// </summary>
    public const int PanelWidth = 800, PanelHeight = 600, PanelShrunk = 100;
    /// <summary>
    /// Invariant culture, so commands parse and State prints numbers with a dot whatever the
    /// machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // what a stage of ARCameraApp or ColorGestureDemo holds, before it goes into the manager's own Stage
    private class Part
    {
        /// <summary>
        /// _CameraApp copies each of these fields one for one into the manager's own Stage, in
        /// m_Parts order.
        /// </summary>
        public string Name;
        public bool Enabled;
        public GameObject Scenario, UI;
        public RectTransform Panel;
    }

    public string Name;
    /// <summary>
    /// Chooses where Execute sends gestures: ColorGesture.Current when true, the simulator's slots
    /// when false.
    /// </summary>
    public bool Android;
    /// <summary>
    /// Holds whichever TotalManager the scene built; _CameraApp casts it back to the concrete type.
    /// </summary>
    public MonoBehaviour Manager;
    public Camera MainCamera;
    public CameraFilterPack_Distortion_ShockWaveManual ShockWave;
    public CameraImage CameraImage;
    public GarviNiaColorGesture Recogniser;
    public GestureDataSimulator Simulator;
    public Button CaptureButton, SwitchButton, GalleryButton, InstructionButton;
    public ButtonMediaController MediaController;
    public ButtonSwitchCamera SwitchCamera;
    public ButtonOpenGallery Gallery;
    public CountingDownManager CountingDown;
    public Image CountingDownImage;
    public PhotoManager Photo;
    public VideoManager Video;
    public AdManager Ads;
    public BufferRendering Buffer;
    public GameObject WelcomeMessage;
    public AudioSource StageSwitchAudio;
    /// <summary>
    /// StageNames keeps creation order, which is both the manager's StageArray order and the order
    /// CurrentStage searches. Stages maps the same names to their scenario objects.
    /// </summary>
    public readonly List<string> StageNames = new List<string>();
    public readonly Dictionary<string, GameObject> Stages = new Dictionary<string, GameObject>();
    /// <summary>
    /// Only camera-app stages get a panel, so in MiteZoPlusDemo State prints no panel entry.
    /// </summary>
    public readonly Dictionary<string, RectTransform> Panels = new Dictionary<string, RectTransform>();
    /// <summary>
    /// One effect per type: Effect overwrites an earlier entry of the same type.
    /// </summary>
    public readonly Dictionary<Type, GestureObject> Gestures = new Dictionary<Type, GestureObject>();

    private readonly List<Part> m_Parts = new List<Part>();
    private Transform m_Canvas;
    /// <summary>
    /// _PhotosWritten counts only files written at or after this moment.
    /// </summary>
    private DateTime m_Started;

    /// <summary>
    /// Throws KeyNotFoundException for an effect type this scene did not build, and
    /// InvalidCastException never arises because entries are keyed by their own type.
    /// </summary>
    public T Gesture<T>() where T : GestureObject { return (T)Gestures[typeof(T)]; }

    /// <summary>Builds the scene as its scene file holds it, loads it and, in the editor, turns the simulator on again.
    /// beforeLoad may change the machine (Player settings) or the built scene before it loads.</summary>
    public static Scene Build(string name, bool android, bool buffer, Action<Scene> beforeLoad = null)
    {
        // An unknown name is rejected before any shared state is touched.
        if (Array.IndexOf(Names, name) < 0) throw new ArgumentException("unknown scene: " + name);
        Player.Reset();
        // These static slots are cleared so that Execute and State can only see a Java object or
        // banner made for this scene.
        ColorGesture.Current = null;
        BannerView.Last = null;
        if (android)
        {
            // The two devices, back then front, are set before Load so the components find them
            // when they start.
            Player.Platform = RuntimePlatform.Android;
            Player.CameraDevices = new[] { new WebCamDevice("Back Camera", false), new WebCamDevice("Front Camera", true) };
        }
        // Set before _Common, which creates the BufferRendering object only when buffer is true.
        BufferRendering.Enabled = buffer;

        Scene scene = new Scene { Name = name, Android = android, m_Started = DateTime.Now };
        // Must come before the stage builders, which parent UI to m_Canvas and hand ShockWave to
        // the managers.
        scene._Common(buffer);
        if (name == "MiteZoPlusDemo") scene._MiteZoPlusDemo();
        else scene._CameraApp(name == "ARCameraApp");
        // beforeLoad sees every object built but not yet loaded, so its changes are in place when
        // the components first run.
        if (beforeLoad != null) beforeLoad(scene);
        Player.Load();
        // The simulator is activated only off Android and only after Load; on Android, gestures go
        // through ColorGesture.Current instead.
        if (!android) scene.Simulator.gameObject.SetActive(true);
        return scene;
    }

    // The scene file's value for a serialized field, private or public.
    private static void Set(object target, string field, object value)
    {
        // The lookup covers the runtime type only, so a private field declared on a base class is
        // not found and throws.
        FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A field name that does not exist fails the build here instead of leaving the component
        // silently unset.
        if (info == null) throw new MissingFieldException(target.GetType().Name, field);
        info.SetValue(target, value);
    }

    private static GameObject Child(Transform parent, string name, Vector3 position, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent);
        // The position is local to the new parent.
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Sprites and clips carry only a name, and clips also a half-second length. The sprite name is
    /// what State prints for the countdown.
    /// </summary>
    private static Sprite Sprite(string name) { return new Sprite { name = name }; }
    private static AudioClip Clip(string name) { return new AudioClip { name = name, length = 0.5f }; }

    private static AudioSource Audio(GameObject go, string clip)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip);
        return source;
    }

    /// <summary>
    /// Every button gets a RectTransform, an Image and a Button under the canvas, plus the given
    /// script when it is not null. The caller wires onClick itself.
    /// </summary>
    private Button UIButton(string name, Type script)
    {
        GameObject go = Child(m_Canvas, name, Vector3.zero, typeof(RectTransform), typeof(Image), typeof(Button));
        if (script != null) go.AddComponent(script);
        return go.GetComponent<Button>();
    }

    // The camera with its image, the recogniser, the simulator and the UI every scene holds.
    private void _Common(bool buffer)
    {
        // The shock wave filter sits on the main camera. Every manager is later given it as the
        // stage switch effect, and State reports while it is in effect.
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraFilterPack_Distortion_ShockWaveManual));
        MainCamera = cam.GetComponent<Camera>();
        ShockWave = cam.GetComponent<CameraFilterPack_Distortion_ShockWaveManual>();
        CameraImage = Child(cam.transform, "CameraImage", new Vector3(0, 0, 10), typeof(Renderer), typeof(CameraImage)).GetComponent<CameraImage>();
        Recogniser = new GameObject(ColorGesture.UnityObjectName, typeof(GarviNiaColorGesture)).GetComponent<GarviNiaColorGesture>();

        GameObject sim = new GameObject("GestureDataSimulator", typeof(GestureDataSimulator));
        Simulator = sim.GetComponent<GestureDataSimulator>();
        // Three input objects and three gesture slots with Ids "0" to "2". Slot in Execute accepts
        // only 0, 1 and 2 to match.
        Simulator.SimulatedGestureDataInput = new GameObject[3];
        Simulator.SimulatedGestureDataArray = new DetectedGesture[3];
        for (int i = 0; i < 3; i++)
        {
            Simulator.SimulatedGestureDataInput[i] = Child(sim.transform, "GestureInput" + i, Vector3.zero, typeof(GestureDataSimulatorInput));
            Simulator.SimulatedGestureDataArray[i] = new DetectedGesture { Id = i.ToString(Inv) };
        }

        m_Canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        CaptureButton = UIButton("ButtonCapture", typeof(ButtonMediaController));
        MediaController = CaptureButton.GetComponent<ButtonMediaController>();
        Set(MediaController, "m_SpriteNormal", Sprite("capture_normal"));
        Set(MediaController, "m_SpritePressed", Sprite("capture_pressed"));
        Set(MediaController, "m_SpriteSelected", Sprite("capture_selected"));
        // Listeners are added by hand, because a button made in code carries none of the
        // persistent calls a scene file would hold.
        CaptureButton.onClick.AddListener(MediaController.OnButtonClicked);

        GameObject counting = Child(m_Canvas, "CountingDownManager", Vector3.zero, typeof(RectTransform), typeof(CountingDownManager));
        CountingDown = counting.GetComponent<CountingDownManager>();
        CountingDownImage = Child(counting.transform, "CountingDownNumber", Vector3.zero, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        // Five digit sprites named "0" to "4". The countdown image's sprite name is what State
        // shows.
        Sprite[] digits = new Sprite[5];
        for (int i = 0; i < digits.Length; i++) digits[i] = Sprite(i.ToString(Inv));
        Set(CountingDown, "m_ImageCountingDownNumber", CountingDownImage);
        Set(CountingDown, "m_ImageSources", digits);

        Photo = new GameObject("PhotoManager", typeof(PhotoManager)).GetComponent<PhotoManager>();
        Set(Photo, "clip", Clip("shutter"));
        GameObject video = new GameObject("VideoManager", typeof(VideoManager));
        Video = video.GetComponent<VideoManager>();
        Video.ButtonAudioSource = Audio(video, "record");

        SwitchButton = UIButton("ButtonSwitchCamera", typeof(ButtonSwitchCamera));
        SwitchCamera = SwitchButton.GetComponent<ButtonSwitchCamera>();
        SwitchCamera.CameraButton = SwitchButton;
        SwitchButton.onClick.AddListener(SwitchCamera.OnButtonClicked);
        GalleryButton = UIButton("ButtonOpenGallery", typeof(ButtonOpenGallery));
        Gallery = GalleryButton.GetComponent<ButtonOpenGallery>();
        GalleryButton.onClick.AddListener(Gallery.OnButtonClicked);

        Ads = new GameObject("AdManager", typeof(AdManager)).GetComponent<AdManager>();
        new GameObject("EventSystem", typeof(EventSystem));
        // Without buffer, Buffer stays null and State leaves out the "buffered" entry.
        if (buffer) Buffer = new GameObject("BufferRendering", typeof(BufferRendering)).GetComponent<BufferRendering>();
    }

    private Transform Scenario(string name)
    {
        // Registers a stage in creation order. A repeated name would add a second StageNames entry
        // but replace the Stages entry.
        GameObject go = new GameObject(name);
        StageNames.Add(name);
        Stages[name] = go;
        return go.transform;
    }

    /// <summary>A gesture object of type T under the stage, with its child, one interaction and one filter.</summary>
    private T Effect<T>(Transform parent, Title gesture, Hand hand, Interaction interaction, Title second = Title.palm) where T : GestureObject
    {
        // The shown child is named after T without "Controller". For example,
        // HeartBeatingController gives a child "HeartBeating" under an object
        // "HeartBeatingController", and State prints the child's name.
        string name = typeof(T).Name.Replace("Controller", "");
        GameObject go = Child(parent, typeof(T).Name, Vector3.zero);
        GameObject child = Child(go.transform, name, new Vector3(0, 0, 10));
        T effect = go.AddComponent<T>();
        effect.GestureGameObject = new List<GameObject> { child };
        // One filter with both thresholds at 5 and one interaction at confidence 0.5. The second
        // title is the per-hand title used with DualHands and defaults to palm.
        effect.DetectionFilterList = new List<GestureObject.DetectionFilter>
            { new GestureObject.DetectionFilter { LostDetectionThreshold = 5, ValidDetectionThreshold = 5 } };
        effect.AllInteractions = new List<GestureObject.SingleInteraction> { new GestureObject.SingleInteraction
            { Gesture = gesture, hand = hand, Interaction = interaction, SingleGestureForDualHands = second, ConfidenceThreshold = 0.5f } };
        // Registered by type, so Gesture<T> and State can find it.
        Gestures[typeof(T)] = effect;
        return effect;
    }

    private static GameObject Particles(Transform parent, string name)
    {
        return Child(parent, name, Vector3.zero, typeof(ParticleSystem));
    }

    private void _MiteZoPlusDemo()
    {
        GameObject go = new GameObject("TotalManager_MiteZoPlusDemo", typeof(TotalManager_MiteZoPlusDemo));
        TotalManager_MiteZoPlusDemo manager = go.GetComponent<TotalManager_MiteZoPlusDemo>();
        Manager = manager;
        // The same AudioSource goes to both the manager and this Scene's own field.
        manager.StageSwitchAudio = StageSwitchAudio = Audio(go, "stage_switch");
        manager.StageSwitchEffect = ShockWave;

        Transform stage = Scenario("Valentine");
        HeartBeatingController beating = Effect<HeartBeatingController>(stage, Title.heart, Hand.FirstHand, Interaction.Move);
        GameObject heart = beating.GestureGameObject[0];
        // The private m_Renderer is set by reflection. State reads this renderer's material alpha
        // for HeartBeatingController.
        Set(beating, "m_Renderer", heart.AddComponent<Renderer>());
        beating.m_AudioSource = Audio(heart, "heart_beat");
        HeartParticleController particles = Effect<HeartParticleController>(stage, Title.fheart, Hand.FirstHand, Interaction.Move);
        HeartParticleObj hearts = particles.GestureGameObject[0].AddComponent<HeartParticleObj>();
        hearts.duration = 0.1f;
        // Four particle systems, each with its own pop sound, go under the hearts object and into
        // its private group_ps. State sums their EmittedCount.
        ParticleSystem[] group = new ParticleSystem[4];
        for (int i = 0; i < group.Length; i++)
        {
            GameObject system = Particles(hearts.transform, "Hearts" + i);
            Audio(system, "heart_pop");
            group[i] = system.GetComponent<ParticleSystem>();
        }
        Set(hearts, "group_ps", group);
        Effect<LoveBirdController>(stage, Title.yeah, Hand.FirstHand, Interaction.Move);
        Effect<FallingRosesController>(stage, Title.beg, Hand.FirstHand, Interaction.Stay);
        Effect<TeddyBearController>(stage, Title.hand2up, Hand.FirstHand, Interaction.Move);

        stage = Scenario("NewYear");
        Effect<FudaiController>(stage, Title.palm, Hand.FirstHand, Interaction.Move);
        Effect<HappyNewYearController>(stage, Title.yeah, Hand.FirstHand, Interaction.Move);
        Effect<HelloNewYearController>(stage, Title.fheart, Hand.FirstHand, Interaction.Move);
        Effect<NewYear2019Generator>(stage, Title.hand2up, Hand.FirstHand, Interaction.Stay);
        Effect<NewYearBlessingController>(stage, Title.honor, Hand.FirstHand, Interaction.Move);
        // Dual-hand effects use the two-hand title for the pair and palm, or beg for the sparks
        // below, for each hand.
        Effect<ScaledObject_newyear>(stage, Title.two_hand_palm, Hand.DualHands, Interaction.ScaleAndMove, Title.palm);
        SparksParticleController sparks = Effect<SparksParticleController>(stage, Title.two_hand_beg, Hand.DualHands, Interaction.ScaleAndMove, Title.beg);
        // The three spark systems sit under the shown object. State reports the first one found,
        // SparksA, by rate and start speed.
        Transform fire = sparks.GestureGameObject[0].transform;
        sparks.SparksA = Particles(fire, "SparksA").GetComponent<ParticleSystem>();
        sparks.SparksB = Particles(fire, "SparksB").GetComponent<ParticleSystem>();
        sparks.SparksC = Particles(fire, "SparksC").GetComponent<ParticleSystem>();

        stage = Scenario("Christmas");
        Effect<SnowmanController>(stage, Title.palm, Hand.FirstHand, Interaction.Move);
        SnowParticleController snow = Effect<SnowParticleController>(stage, Title.yeah, Hand.FirstHand, Interaction.NumOfHand);
        // The snow system sits on the shown object itself. State reports whether it is playing,
        // paused or stopped.
        Set(snow, "snow", snow.GestureGameObject[0].AddComponent<ParticleSystem>());
        // GameObjectSelfRotate on the crystal ball makes State add its y angle.
        Effect<CrystalBallController>(stage, Title.fheart, Hand.FirstHand, Interaction.Move)
            .GestureGameObject[0].AddComponent<GameObjectSelfRotate>();

        stage = Scenario("Thanksgiving");
        Effect<BakedTurkeyController>(stage, Title.palm, Hand.FirstHand, Interaction.Move);
        Effect<FallingLeavesController>(stage, Title.yeah, Hand.FirstHand, Interaction.Stay);
        Effect<HappyThanksgivingController>(stage, Title.beg, Hand.FirstHand, Interaction.Move);

        // StageArray is indexed by StageTitle: Valentine, NewYear, Christmas, Thanksgiving
        manager.StageArray = StageNames.ConvertAll(n => new TotalManager_MiteZoPlusDemo.Stage
            { Scenario = Stages[n], ValidGestureTitles = new List<Title>() }).ToArray();
    }

    // A stage of ARCameraApp or ColorGestureDemo: its scenario, and its UI holding the instruction
    // panel "Name_1" (the manager writes the full size into the name) with its background.
    private Transform CameraStage(string name, bool enabled, bool canvasGroup)
    {
        // The stage is also added to m_Parts, whose order becomes the manager's StageArray order.
        Transform scenario = Scenario(name);
        GameObject ui = Child(m_Canvas, name + "UI", Vector3.zero, typeof(RectTransform));
        RectTransform panel = (RectTransform)Child(ui.transform, name + "_1", Vector3.zero, typeof(RectTransform)).transform;
        panel.sizeDelta = new Vector2(PanelWidth, PanelHeight);
        // Only ARCameraApp gets a CanvasGroup on the background, because _CameraApp passes
        // arCameraApp as canvasGroup.
        Type[] background = canvasGroup ? new[] { typeof(RectTransform), typeof(Image), typeof(CanvasGroup) }
                                        : new[] { typeof(RectTransform), typeof(Image) };
        Child(panel, "Background", Vector3.zero, background);
        Panels[name] = panel;
        m_Parts.Add(new Part { Name = name, Enabled = enabled, Scenario = scenario.gameObject, UI = ui, Panel = panel });
        return scenario;
    }

    private void _CameraApp(bool arCameraApp)
    {
        // The welcome message and instruction button exist only in these two scenes. In
        // MiteZoPlusDemo InstructionButton stays null, so "click instruction" throws
        // FormatException there.
        WelcomeMessage = Child(m_Canvas, "WelcomeMessage", Vector3.zero, typeof(RectTransform), typeof(Image));
        InstructionButton = UIButton("ButtonInstruction", null);
        InstructionButton.spriteState = new SpriteState { pressedSprite = Sprite("instruction_pressed"), disabledSprite = Sprite("instruction_disabled") };
        GameObject go = new GameObject(arCameraApp ? "TotalManager_ARCameraApp" : "TotalManager_ColorGestureDemo",
            arCameraApp ? typeof(TotalManager_ARCameraApp) : typeof(TotalManager_ColorGestureDemo));
        Manager = go.GetComponent<MonoBehaviour>();
        StageSwitchAudio = Audio(go, "stage_switch");

        Effect<AikitController>(CameraStage("Aikit", true, arCameraApp), Title.palm, Hand.FirstHand, Interaction.Move);
        PictureMaskController mask = Effect<PictureMaskController>(CameraStage("PictureMask", true, arCameraApp), Title.palm, Hand.DualHands, Interaction.Move);
        mask.HideIfNotTriggered = false;
        // The mask shows three objects: the centre child that Effect made, renamed, plus a left
        // and a right object one unit to each side. The side objects are parented to the
        // controller itself, not to the centre.
        mask.GestureGameObject[0].name = "MaskCentre";
        mask.GestureGameObject.Add(Child(mask.transform, "MaskLeft", new Vector3(-1, 0, 10)));
        mask.GestureGameObject.Add(Child(mask.transform, "MaskRight", new Vector3(1, 0, 10)));
        Effect<ScaledObject>(CameraStage("ScaledObject", true, arCameraApp), Title.two_hand_palm, Hand.DualHands, Interaction.ScaleAndMove, Title.palm);
        // Traker is the only stage built disabled.
        Effect<TrakerController>(CameraStage("Traker", false, arCameraApp), Title.yeah, Hand.FirstHand, Interaction.Move);
        Effect<VELLAVANCameraController>(CameraStage("VELLAVANCamera", true, arCameraApp), Title.beg, Hand.FirstHand, Interaction.Move);

        // Each branch casts Manager to its own type and builds that type's Stage array from the
        // same m_Parts values.
        UnityAction clicked;
        if (arCameraApp)
        {
            TotalManager_ARCameraApp manager = (TotalManager_ARCameraApp)Manager;
            manager.StageArray = m_Parts.ConvertAll(p => new TotalManager_ARCameraApp.Stage { Name = p.Name, Enabled = p.Enabled,
                Scenario = p.Scenario, UI = p.UI, Instructions = p.Panel, ValidGestureTitles = new List<Title>() }).ToArray();
            clicked = manager.OnInstructionButtonClicked;
        }
        else
        {
            TotalManager_ColorGestureDemo manager = (TotalManager_ColorGestureDemo)Manager;
            manager.StageArray = m_Parts.ConvertAll(p => new TotalManager_ColorGestureDemo.Stage { Name = p.Name, Enabled = p.Enabled,
                Scenario = p.Scenario, UI = p.UI, Instructions = p.Panel, ValidGestureTitles = new List<Title>() }).ToArray();
            clicked = manager.OnInstructionButtonClicked;
        }
        InstructionButton.onClick.AddListener(clicked);

        // the two managers hold the same serialized settings under the same names
        Dictionary<string, object> settings = new Dictionary<string, object>
        {
            { "StageSwitchAudio", StageSwitchAudio }, { "StageSwitchEffect", ShockWave },
            { "m_WelcomeMessageObject", WelcomeMessage }, { "m_InstructionButton", InstructionButton },
            { "InstructionExpandDuration", 0.5f }, { "InstructionShrinkDuration", 0.5f },
            { "InstructionShrinkWidth", PanelShrunk }, { "InstructionShrinkHeight", PanelShrunk },
            { "InstructionExpandEaseType", Ease.OutQuad }, { "InstructionShrinkEaseType", Ease.InQuad },
            { "InstructionFinalAlpha", 1f }, { "InstructionAlphaEaseType", Ease.Linear },
        };
        // Each setting is written by field name through Set, so a name missing on either manager
        // throws MissingFieldException while the scene is built.
        foreach (KeyValuePair<string, object> setting in settings) Set(Manager, setting.Key, setting.Value);
    }

    // ---- input --------------------------------------------------------------------------------

    private static FormatException Bad(string line) { return new FormatException("bad command: " + line); }

    /// <summary>
    /// Float style under invariant culture: "0.5" and "1e3" parse, while "0,5" throws
    /// FormatException.
    /// </summary>
    private static float Number(string text) { return float.Parse(text, NumberStyles.Float, Inv); }

    private static int Slot(string text, string line)
    {
        // NumberStyles.None allows digits only, so signs, spaces and points are refused, and
        // overflow fails too. With the upper check, only 0, 1 or 2 pass; for example, "3" or "-1"
        // throw.
        int slot;
        if (!int.TryParse(text, NumberStyles.None, Inv, out slot) || slot > 2) throw Bad(line);
        return slot;
    }

    /// <summary>One command; throws FormatException for a line it does not know.</summary>
    public void Execute(string line)
    {
        // Splits on any whitespace and drops empty entries, so a blank line does nothing.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "gesture":
                {
                    // Takes slot, title, confidence, x, y and an optional size. The title must be
                    // a defined GestureTitle name, matched case-sensitively.
                    if (w.Length < 6 || w.Length > 7 || !Enum.IsDefined(typeof(Title), w[2])) throw Bad(line);
                    int slot = Slot(w[1], line);
                    Title title = (Title)Enum.Parse(typeof(Title), w[2]);
                    float confidence = Number(w[3]), x = Number(w[4]), y = Number(w[5]);
                    // Size defaults to 900. For example, "gesture 0 palm 0.9 400 300" puts a palm
                    // in slot 0 at (400, 300) with size 900.
                    float size = w.Length > 6 ? Number(w[6]) : 900;
                    if (Android)
                    {
                        // On Android the title word goes to the Java side as written, and the
                        // simulator is left untouched.
                        ColorGesture.Current.SetGesture(slot, w[2], confidence, x, y, size);
                        break;
                    }
                    // as one sets the slot in the simulator's inspector: screen pixels
                    DetectedGesture data = Simulator.SimulatedGestureDataArray[slot];
                    data.Exists = true;
                    data.Title = title;
                    data.Confidence = confidence;
                    data.PosInScreen = new Vector2(x, y);
                    data.Size = size;
                    break;
                }
            case "lose":
                {
                    if (w.Length != 2) throw Bad(line);
                    int slot = Slot(w[1], line);
                    // Clears a slot the same two ways that gesture sets it.
                    if (Android) ColorGesture.Current.Lose(slot);
                    else Simulator.SimulatedGestureDataArray[slot].Exists = false;
                    break;
                }
            case "wait":
                {
                    if (w.Length != 2) throw Bad(line);
                    // The frame rate is the target frame rate, or 30 when none is set. For
                    // example, "wait 1.5" at 30 fps runs 45 frames of 1/30 s each, stopping early
                    // once quit is requested.
                    int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                    // Rounded to whole frames, so "wait 0.01" at 30 fps gives 0.3, rounds to 0 and
                    // runs no frame.
                    int frames = (int)Math.Round(Number(w[1]) * fps);
                    for (int i = 0; i < frames && !Player.QuitRequested; i++) Player.Frame(1f / fps);
                    break;
                }
            case "click":
                {
                    // Only these four button words are known; any other word or word count throws.
                    Button button = null;
                    if (w.Length == 2 && w[1] == "capture") button = CaptureButton;
                    else if (w.Length == 2 && w[1] == "switch") button = SwitchButton;
                    else if (w.Length == 2 && w[1] == "gallery") button = GalleryButton;
                    else if (w.Length == 2 && w[1] == "instruction") button = InstructionButton;
                    if (button == null) throw Bad(line);
                    button.onClick.Invoke();
                    break;
                }
            case "tap":
                // Touches the centre of the screen, for example (400, 300) on an 800x600 screen;
                // any further words are ignored.
                Player.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f), false);
                break;
            case "back":
                // Escape is the key Unity reports for Android's back button.
                Player.PressKey(KeyCode.Escape);
                break;
            case "adclose":
                // Does nothing when no banner has been made since Build cleared BannerView.Last.
                if (BannerView.Last != null) BannerView.Last.CloseByUser();
                break;
            default:
                throw Bad(line);
        }
    }

    // ---- what the screen shows ----------------------------------------------------------------

    /// <summary>The stage whose scenario is shown (the old one until the shock wave ends).</summary>
    public string CurrentStage()
    {
        // Returns the first active scenario in creation order, or "none" when all are inactive;
        // State then finds no panel for it.
        foreach (string name in StageNames)
            if (Stages[name].activeSelf) return name;
        return "none";
    }

    /// <summary>
    /// Values within 0.005 of zero print as 0, so -0.001 does not show as "-0". At most two
    /// decimals: 1.234 gives "1.23" and 2.5 gives "2.5".
    /// </summary>
    private static string F(float value) { return (Math.Abs(value) < 0.005f ? 0f : value).ToString("0.##", Inv); }
    private static string F(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }

    private static string Describe(GestureObject effect, GameObject shown)
    {
        StringBuilder s = new StringBuilder();
        // The position is the world position; the scale is only the x of the local scale.
        s.Append("  ").Append(shown.name).Append(' ').Append(F(shown.transform.position)).Append(" scale ").Append(F(shown.transform.localScale.x));
        if (effect is HeartBeatingController)
            s.Append(" alpha ").Append(F(shown.GetComponent<Renderer>().material.color.a));
        if (shown.GetComponent<GameObjectSelfRotate>() != null)
            s.Append(" turned ").Append(F(shown.transform.localRotation.eulerAngles.y));
        // Searches the shown object and its children. Sparks and snow read the first system found,
        // other effects sum EmittedCount over all systems, and an effect with no systems gets no
        // particle entry.
        ParticleSystem[] systems = shown.GetComponentsInChildren<ParticleSystem>();
        if (effect is SparksParticleController)
            s.Append(" rate ").Append(F(systems[0].emission.rateOverTime)).Append(" speed ").Append(F(systems[0].main.startSpeed));
        else if (effect is SnowParticleController)
            s.Append(systems[0].isPlaying ? " playing" : systems[0].isPaused ? " paused" : " stopped");
        else if (systems.Length > 0)
        {
            int emitted = 0;
            foreach (ParticleSystem system in systems) emitted += system.EmittedCount;
            s.Append(" emitted ").Append(emitted);
        }
        return s.ToString();
    }

    private int _PhotosWritten()
    {
        // The editor looks in the parent of the working directory and the device in DCIM. A
        // missing folder counts as 0.
        string folder = Application.isEditor ? "../" : "/storage/emulated/0/DCIM/";
        if (!Directory.Exists(folder)) return 0;
        int count = 0;
        foreach (string file in Directory.GetFiles(folder, "*.png"))
            if (Regex.IsMatch(Path.GetFileName(file), @"^\d{8}_\d{6}\.png$") && File.GetLastWriteTime(file) >= m_Started) count++;
        return count;
    }

    /// <summary>One short block: time, stage, the effects shown, the panel, camera, banner, recording, files, Android requests.</summary>
    public string State()
    {
        StringBuilder s = new StringBuilder();
        string stage = CurrentStage();
        // The first line holds the time to two decimals and the stage, with notes while the shock
        // wave runs and once quit is requested.
        s.Append("time ").Append(Time.time.ToString("0.00", Inv)).Append("  stage ").Append(stage);
        if (ShockWave.InEffect) s.Append(" (shock wave)");
        if (Player.QuitRequested) s.Append("  quit");
        s.AppendLine();
        // One line per shown object that is active in the hierarchy, so effects of an inactive
        // stage drop out.
        foreach (GestureObject effect in Gestures.Values)
            foreach (GameObject shown in effect.GestureGameObject)
                if (shown.activeInHierarchy) s.AppendLine(Describe(effect, shown));

        List<string> line = new List<string>();
        RectTransform panel;
        if (Panels.TryGetValue(stage, out panel))
        {
            Vector2 size = panel.sizeDelta;
            // For example, 800x600 is expanded, 100x100 is collapsed and 450x350 is moving;
            // 100x600 is also moving, since both sides must be within a limit.
            string look = size.x <= PanelShrunk && size.y <= PanelShrunk ? "collapsed"
                : size.x >= PanelWidth && size.y >= PanelHeight ? "expanded" : "moving";
            line.Add("panel " + look + " " + F(size.x) + "x" + F(size.y));
        }
        if (WelcomeMessage != null && WelcomeMessage.activeSelf)
            line.Add("welcome alpha " + F(WelcomeMessage.GetComponent<Image>().color.a));
        if (CountingDownImage.enabled) line.Add("countdown " + CountingDownImage.sprite.name);
        WebCamTexture device = CameraImage.WebCamTexture;
        // Adds "stopped" when there is no WebCamTexture or it is not playing.
        line.Add("camera " + (CameraImage.UseFrontCamera ? "front" : "back") + (device != null && device.isPlaying ? "" : " stopped"));
        if (Buffer != null) line.Add("buffered " + Buffer.FrameList.Count);
        // "none" until a banner is made, then shown or hidden by its IsShown.
        line.Add("banner " + (BannerView.Last == null ? "none" : BannerView.Last.IsShown ? "shown" : "hidden"));
        line.Add("recording " + (VideoManager.InVideoRecording ? "yes" : "no"));
        line.Add("photos " + _PhotosWritten());
        s.AppendLine(string.Join("  ", line));
        ColorGesture java = ColorGesture.Current;
        // Printed only while ColorGesture.Current is set; Build clears it, so any value here
        // belongs to this scene.
        if (java != null)
            s.AppendLine("toasts [" + string.Join(" | ", java.Toasts) + "]  requests [" + string.Join(" | ", java.Requests) + "]"
                + (java.RecordingFlag ? "  recording flag" : ""));
        // Drops the final newline left by AppendLine, so the block ends on its last line.
        return s.ToString().TrimEnd('\n');
    }
}
