using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Sprites;
using System;

namespace UnityEngine.UI
{
	[RequireComponent(typeof (CanvasRenderer))]
	public class UIFXSprite : MaskableGraphic
	{
		[System.Serializable]
		public class FinishedEvent : UnityEvent { }
		public FinishedEvent	onFinished = new FinishedEvent();
		public enum DirectionType
		{
			SplineNormal, SplineTangent, RandomAngle, FixedAngle, SplineCentre
		}
		public enum SpawnType
		{
			LinearSplineDistance, RandomSplineDistance, LifetimeAsSplinePosition
		}
		public enum SplineType
		{
			Splinepath, Anchors
		}
		public float 		wibbleoffset 			{ get { return m_WibbleOffset; } set { if (m_WibbleOffset != value) { m_WibbleOffset = value; SetSplineDirty(); } }}
		public float 		wibbleamount 			{ get { return m_WibbleAmount; } set { if (m_WibbleAmount != value) { m_WibbleAmount = value; SetSplineDirty(); } }}
		public bool 		useWibbleCurve 		{ get { return m_UseWibbleCurve; } set { if (m_UseWibbleCurve != value) { m_UseWibbleCurve = value; SetSplineDirty(); } }}
		public AnimationCurve wibbleCurve { get { return m_WibbleCurve; } set { if (m_WibbleCurve.keys.Equals(value.keys) == false) { m_WibbleCurve.keys = value.keys; SetSplineDirty(); } }}
		public bool 		useScatter 			{ get { return m_UseScatter; } set { if (m_UseScatter != value) { m_UseScatter = value; SetSplineDirty(); } }}
		public float 		sourcescatterdist 	{ get { return m_SourceScatterDist; } set { if (m_SourceScatterDist != value) { m_SourceScatterDist = value; SetSplineDirty(); } }}
		public float 		destscatterdist 		{ get { return m_DestScatterDist; } set { if (m_DestScatterDist != value) { m_DestScatterDist = value; SetSplineDirty(); } }}
		public SplineType 	Splinetype 			{ get { return m_SplineType; } set { if (m_SplineType != value) { m_SplineType = value; SetSplineDirty(); } }}
		public Sprite sprite
		{
			get { return m_Sprite; }
			set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } }
		}
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite == null ? m_Sprite : m_OverrideSprite; }
			set { if (m_OverrideSprite != value) { m_OverrideSprite = value; SetAllDirty(); } }
		}
		public UISpline 	splinePath			{ get { return m_SplinePath; } set { if (m_SplinePath != value) { m_SplinePath = value; SetSplineDirty(); } }}
		public int 			divisions 				{ get { return m_Divisions; } set { value = Mathf.Clamp(value, 1, 256); if (m_Divisions != value) { m_Divisions = value; SetSplineDirty(); } }}
		public float 		lifetimemin 			{ get { return m_LifetimeMin; } set { if (m_LifetimeMin != value) { m_LifetimeMin = value; SetSplineDirty(); } }}
		public float 		lifetimemax 			{ get { return m_LifetimeMax; } set { if (m_LifetimeMax != value) { m_LifetimeMax = value; SetSplineDirty(); } }}
		public float 		speedmin 				{ get { return m_SpeedMin; } set { if (m_SpeedMin != value) { m_SpeedMin = value; SetSplineDirty(); } }}
		public float 		speedmax 				{ get { return m_SpeedMax; } set { if (m_SpeedMax != value) { m_SpeedMax = value; SetSplineDirty(); } }}
		public float 		spawndelaymin 			{ get { return m_SpawnDelayMin; } set { if (m_SpawnDelayMin != value) { m_SpawnDelayMin = value; SetSplineDirty(); } }}
		public float 		spawndelaymax 			{ get { return m_SpawnDelayMax; } set { if (m_SpawnDelayMax != value) { m_SpawnDelayMax = value; SetSplineDirty(); } }}
		public float 		incrementalspawndelay 	{ get { return m_IncrementalSpawnDelay; } set { if (m_IncrementalSpawnDelay != value) { m_IncrementalSpawnDelay = value; SetSplineDirty(); } }}
		public bool 		useAlphaCurve 			{ get { return m_UseAlphaCurve; } set { if (m_UseAlphaCurve != value) { m_UseAlphaCurve = value; SetSplineDirty(); } }}
		public AnimationCurve alphaCurve 			{ get { return m_AlphaCurve; } set { if (m_AlphaCurve.keys.Equals(value.keys) == false) { m_AlphaCurve.keys = value.keys; SetSplineDirty(); } }}
		public bool 		useSpeedCurve 			{ get { return m_UseSpeedCurve; } set { if (m_UseSpeedCurve != value) { m_UseSpeedCurve = value; SetSplineDirty(); } }}
		public AnimationCurve speedCurve 			{ get { return m_SpeedCurve; } set { if (m_SpeedCurve.keys.Equals(value.keys) == false) { m_SpeedCurve.keys = value.keys; SetSplineDirty(); } }}
		public bool 		useRotationCurve 		{ get { return m_UseRotationCurve; } set { if (m_UseRotationCurve != value) { m_UseRotationCurve = value; SetSplineDirty(); } }}
		public AnimationCurve rotationCurve 		{ get { return m_RotationCurve; } set { if (m_RotationCurve.keys.Equals(value.keys) == false) { m_RotationCurve.keys = value.keys; SetSplineDirty(); } }}
		public bool 		useSizeCurve 			{ get { return m_UseSizeCurve; } set { if (m_UseSizeCurve != value) { m_UseSizeCurve = value; SetSplineDirty(); } }}
		public AnimationCurve sizeCurve 			{ get { return m_SizeCurve; } set { if (m_SizeCurve.keys.Equals(value.keys) == false ) { m_SizeCurve.keys = value.keys; SetSplineDirty(); } }}
		public bool 		scaleX 				{ get { return m_ScaleX; } set { if (m_ScaleX != value) { m_ScaleX = value; SetSplineDirty(); } }}
		public bool 		scaleY 				{ get { return m_ScaleY; } set { if (m_ScaleY != value) { m_ScaleY = value; SetSplineDirty(); } }}
		public float 		rotationmin 			{ get { return m_RotationMin; } set { if (m_RotationMin != value) { m_RotationMin = value; SetSplineDirty(); } }}
		public float 		rotationmax 			{ get { return m_RotationMax; } set { if (m_RotationMax != value) { m_RotationMax = value; SetSplineDirty(); } }}
		public float 		splinestart 			{ get { return m_SplineStart; } set { value = Mathf.Clamp01(value); if (m_SplineStart != value) { m_SplineStart = value; SetSplineDirty(); } }}
		public float 		splineend 				{ get { return m_SplineEnd; } set { value = Mathf.Clamp01(value); if (m_SplineEnd != value) { m_SplineEnd = value; SetSplineDirty(); } }}
		public bool 		disableRender 			{ get { return m_DisableRender; } set { if (m_DisableRender != value) { m_DisableRender = value; SetSplineDirty(); } }}
		public Vector2 spritesize 			{ get { return m_SpriteSize; } set { if (m_SpriteSize != value) { m_SpriteSize = value; SetSplineDirty(); } }}
		public DirectionType 	Directiontype 		{ get { return m_DirectionType; } set { if (m_DirectionType != value) { m_DirectionType = value; SetSplineDirty(); } }}
		public float 		directionangle {get { return m_DirectionAngle; } set { if (m_DirectionAngle != value) { m_DirectionAngle = value; SetSplineDirty(); } }}
		public float 		angleoffsetmin { get { return m_AngleOffsetMin; } set { if (m_AngleOffsetMin != value) { m_AngleOffsetMin = value; SetSplineDirty(); } }}
		public float 		angleoffsetmax { get { return m_AngleOffsetMax; } set { if (m_AngleOffsetMax != value) { m_AngleOffsetMax = value; SetSplineDirty(); } }}
		public SpawnType 	Spawntype 			{ get { return m_SpawnType; } set { if (m_SpawnType != value) { m_SpawnType = value; SetSplineDirty(); } }}
		public int 			randomdivisions { get { return m_RandomDivisions; } set { if (m_RandomDivisions != value) { m_RandomDivisions = value; SetSplineDirty(); } }}
		public bool 		prewarm 				{ get { return m_Prewarm; } set { if (m_Prewarm != value) { m_Prewarm = value; SetSplineDirty(); } }}
		public int 			prewarmiterations	{ get { return m_PrewarmIterations; } set { if (m_PrewarmIterations != value) { m_PrewarmIterations = value; SetSplineDirty(); } }}
		public bool 		oneshot 				{ get { return m_Oneshot; } set { if (m_Oneshot != value) { m_Oneshot = value; SetSplineDirty(); } }}
		public bool 		autoswitchoff	 		{ get { return m_AutoSwitchOff; } set { if (m_AutoSwitchOff != value) { m_AutoSwitchOff = value; SetSplineDirty(); } }}
		public bool 		looping	 		{ get { return m_Looping; } set { if (m_Looping != value) { m_Looping = value; SetSplineDirty(); } }}
		public bool			attachtoobject			{ get { return m_attachtoobject; } set { if (m_attachtoobject != value) { m_attachtoobject = value; SetSplineDirty(); } }}
		public override Texture mainTexture
		{
			get { return overrideSprite == null ? s_WhiteTexture : overrideSprite.texture; }
		}
		public class FXSprite
		{
			public float m_currenttime;
			public float m_lifetime;
			public Vector2 m_position;
			public Vector2 m_velocity;
			public Vector2 m_size;
			public float m_alpha;
			public float m_rotation;
			public float m_angularvelocity;
			public float m_speed;
			public Vector2 m_LineStart;
			public Vector2 m_LineEnd;
			public Vector2 m_LineCentre;
			public Vector2 m_LineNormal;
			public Vector2 m_LineTangent;
		}
		public FXSprite[] m_FXSprites;
		UIVertex[]		quadverts;
		private float 	m_incrementalspawntime = 0;
		private bool 	m_finished;
		private bool 	m_finishedNotified;
		private float	basetime = Mathf.Infinity;
		[SerializeField] private float 		m_WibbleOffset;
		[Range(0.0f, 720.0f), SerializeField] private float 		m_WibbleAmount = 360;
		[SerializeField] private bool 		m_UseWibbleCurve;
		[SerializeField] private AnimationCurve m_WibbleCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		[SerializeField] private bool 		m_UseScatter;
		[Range(0.0f, 100.0f), SerializeField] private float 		m_SourceScatterDist = 20.0f;
		[Range(0.0f, 100.0f), SerializeField] private float 		m_DestScatterDist = 10.0f;
		[SerializeField] private SplineType m_SplineType;
		[Range(1.0f, 128.0f), SerializeField] private int		m_Divisions = 2;
		[SerializeField] private float 		m_LifetimeMin = 2.0f;// per particle lifetime in seconds
		[SerializeField] private float 		m_LifetimeMax = 2.0f;// per particle lifetime in seconds
		[Range(-1024.0f, 1024.0f), SerializeField] private float 		m_SpeedMin = 50.0f;
		[Range(-1024.0f, 1024.0f), SerializeField] private float 		m_SpeedMax = 50.0f;
		[Range(0.0f, 10.0f), SerializeField] private float 		m_SpawnDelayMin = 1.0f;
		[Range(0.0f, 10.0f), SerializeField] private float 		m_SpawnDelayMax = 1.0f;
		[SerializeField] public RectTransform 	SourcePos;
		[SerializeField] public RectTransform 	DestPos;
		[SerializeField] private Sprite 	m_Sprite;
		[NonSerialized] private Sprite 	m_OverrideSprite;
		[SerializeField] private UISpline 	m_SplinePath;
		[Range(-2.0f, 2.0f), SerializeField] private float 		m_IncrementalSpawnDelay;
		[SerializeField] private bool 		m_UseAlphaCurve;
		[SerializeField] private bool 		m_UseSpeedCurve;
		[SerializeField] private bool 		m_UseRotationCurve;
		[SerializeField] private bool 		m_UseSizeCurve;
		[SerializeField] private AnimationCurve m_AlphaCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		[SerializeField] private AnimationCurve m_SpeedCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		[SerializeField] private AnimationCurve m_RotationCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		[SerializeField] private AnimationCurve m_SizeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
		[SerializeField] private bool 		m_ScaleX = true;
		[SerializeField] private bool 		m_ScaleY = true;
		[Range(0.0f, 360.0f), SerializeField] private float 		m_RotationMin;
		[Range(0.0f, 360.0f), SerializeField] private float 		m_RotationMax;
		[SerializeField] private Vector2 	m_SpriteSize = new Vector2(16, 16);
		[Range(0.0f, 1.0f), SerializeField] private float 		m_SplineStart;
		[Range(0.0f, 1.0f), SerializeField] private float 		m_SplineEnd = 1.0f;
		[SerializeField] private bool 		m_DisableRender;
		[SerializeField] private DirectionType 	m_DirectionType;
		[Range(0.0f, 360.0f), SerializeField] private float 		m_DirectionAngle;
		[Range(-360.0f, 360.0f), SerializeField] private float 		m_AngleOffsetMin;
		[Range(-360.0f, 360.0f), SerializeField] private float 		m_AngleOffsetMax;
		[SerializeField] private SpawnType 	m_SpawnType;
		[SerializeField] private int 		m_RandomDivisions = 8192;
		[SerializeField] private bool 		m_Prewarm;
		[Range(1.0f, 60.0f), SerializeField] private int		m_PrewarmIterations = 10;
		[SerializeField] private bool 		m_Oneshot;
		[SerializeField] private bool 		m_AutoSwitchOff = true;
		[SerializeField] private bool 		m_Looping;
		[SerializeField] private bool 		m_attachtoobject;
		[SerializeField] public RectTransform 	AttachPos;

		#if UNITY_EDITOR
		protected override void OnValidate()
		{

			if (isActiveAndEnabled)
			{
				SetSplineDirty();
				if ( Application.isPlaying == false )
				{
					InitParticles();
				}
		    	UnityEditor.EditorUtility.SetDirty(this);
			}
		}
		#endif // if UNITY_EDITOR
		protected override void Awake()
		{
			base.Awake();
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			InitParticles();
		}
		protected override void Start()
		{
			base.Start();
		}
			
		public void Update()
		{
			if ( m_finished == false)
			{
				if ( m_attachtoobject == true )
				{
					rectTransform.position = AttachPos.TransformPoint(AttachPos.rect.center);
				}
				UpdateSprites (Time.deltaTime);
				SetVerticesDirty();
			}
			else if ( m_finishedNotified == false )
			{
				m_finishedNotified = true;
				if ( m_AutoSwitchOff == true )
				{
					InitParticles();
					gameObject.SetActive( false );
				}
				onFinished.Invoke();
			}
		}

		public void SetSplineDirty()
		{
			SetVerticesDirty ();
		}

		protected override void OnPopulateMesh (VertexHelper toFill)
		{
			toFill.Clear();
			if ( m_DisableRender == true )
			{
				return;
			}
			if (m_SplineType == SplineType.Splinepath)
			{
				if (m_SplinePath == null)
				{
					return;
				}
				if (m_SplinePath.IsInitialised () == false)
				{
					m_SplinePath.InitSpline ();
				}
			}

			// Allocate our vertex data if it's not the correct size/allocated
			if (quadverts == null)
			{
				quadverts = new UIVertex[4];
				quadverts[0] = UIVertex.simpleVert;
				quadverts[1] = UIVertex.simpleVert;
				quadverts[2] = UIVertex.simpleVert;
				quadverts[3] = UIVertex.simpleVert;
			}

			// Allocate our particles if need be!
			if (m_FXSprites == null || m_FXSprites.Length != m_Divisions)
			{
				AllocateParticles();
				InitParticles();
			}
			AddSpritesToVertixList(toFill);
		}
		public void AllocateParticles()
		{
			// Allocate our particle data
			m_FXSprites = new FXSprite[m_Divisions];
			// Allocate this particle
			for (int loop = 0; loop < m_Divisions; loop++)
			{
				m_FXSprites[loop] = new FXSprite ();
			}
		}

		public void SetLifetimeBasedOnDistance ( float mintime, float maxtime )
		{
			if ( basetime == Mathf.Infinity )
			{
				// Make a copy of the initial lifetime
				basetime = m_LifetimeMin;
			}
			Vector2 LineStart = rectTransform.InverseTransformPoint (SourcePos.TransformPoint (Vector3.zero));
			Vector2 LineEnd = rectTransform.InverseTransformPoint (DestPos.TransformPoint (Vector3.zero));
			float dist = Mathf.Clamp ( Vector2.Distance (LineStart, LineEnd), 0.01f, 3000.0f );

			m_LifetimeMin = m_LifetimeMax = UIHelpers.Remap (dist, 0.0f, 1000.0f, mintime, maxtime ) * basetime;
		}

		public void InitParticles()
		{
			if (m_FXSprites == null)
			{
				AllocateParticles ();
			}
			m_finished = false;
			m_finishedNotified = false;

			m_incrementalspawntime = 0.0f;
			// Spawn all the particles
			for (int loop = 0; loop < m_FXSprites.Length; loop++)
			{
				if (m_SplineType == SplineType.Anchors)
				{
					m_FXSprites[loop].m_LineStart = rectTransform.InverseTransformPoint (SourcePos.TransformPoint (Vector3.zero));
					m_FXSprites[loop].m_LineEnd = rectTransform.InverseTransformPoint (DestPos.TransformPoint (Vector3.zero));
					if (m_UseScatter == true)
					{
						m_FXSprites[loop].m_LineStart += GetScatterOffset (m_SourceScatterDist);
						m_FXSprites[loop].m_LineEnd += GetScatterOffset (m_DestScatterDist);
					}
					m_FXSprites[loop].m_LineCentre = Vector2.Lerp (m_FXSprites[loop].m_LineStart, m_FXSprites[loop].m_LineEnd, 0.5f);
					m_FXSprites[loop].m_LineTangent = (m_FXSprites[loop].m_LineEnd - m_FXSprites[loop].m_LineStart).normalized;
					// Get the 2D normal of the line
					m_FXSprites [loop].m_LineNormal.x = -m_FXSprites [loop].m_LineTangent.y;
					m_FXSprites [loop].m_LineNormal.y = m_FXSprites [loop].m_LineTangent.x;

				}

				SpawnParticle (m_FXSprites [loop], loop, true);
			}
			if (m_Prewarm == true)
			{
				for (int loop = 0; loop < m_PrewarmIterations; loop++)
				{
					UpdateSprites ( 1.0f / 60.0f);
				}
			}
		}

		// Scatting is useful when the lines start and end at the same point, but you still want an arc in the middle.
		public Vector2 GetScatterOffset( float distance )
		{
			Vector2 offset = new Vector2 (distance, distance);
			return RotPoint (offset, UnityEngine.Random.Range (0.0f, 360.0f));
		}

		// Gets the identity position on the spline
		Vector2 GetSplinePosition(float t, int index)
		{
			if (m_SplineType == SplineType.Anchors)
			{
				return Vector2.Lerp (m_FXSprites[index].m_LineStart, m_FXSprites [index].m_LineEnd, t);
			}
			else
			{
				Vector2 pos = (Vector2)m_SplinePath.GetPosition (t);
				return pos;
			}
		}
		Vector2 GetSplineNormal(float t, int index)
		{
			if (m_SplineType == SplineType.Anchors)
			{
				return m_FXSprites[index].m_LineNormal;
			}
			{
				Vector2 normal = (Vector2)m_SplinePath.GetNormal2D(t);
				return normal;
			}
		}
		Vector2 GetSplineTangent(float t, int index)
		{
			if (m_SplineType == SplineType.Anchors)
			{
				return m_FXSprites[index].m_LineTangent;
			}
			else
			{
				Vector2 tangent = (Vector2)m_SplinePath.GetTangent (t);
				return tangent;
			}
		}
		Vector2 GetSplineCentre(int index)
		{
			if (m_SplineType == SplineType.Anchors)
			{
				return m_FXSprites[index].m_LineCentre;
			}
			else
			{
				Vector2 centre = (Vector2)m_SplinePath.GetSplineCentre ();
				return centre;
			}
		}

		public void SpawnParticle(FXSprite spr, int index, bool bInitialSpawn)
		{
			float time = 0;
			if (m_SpawnType ==  SpawnType.RandomSplineDistance)
			{
				int randindex = UnityEngine.Random.Range (0, m_RandomDivisions);
				time = (float)randindex/(float)m_RandomDivisions;
			}
			else
			{
				// The t value for the line slerping
				time = 1.0f / m_Divisions * index;
			}
			time = UIHelpers.Remap (time, 0.0f, 1.0f, m_SplineStart, m_SplineEnd);

			// Pick an initial position on the quad
			spr.m_position = GetSplinePosition (time, index);
			// Get the initial direction from the base m_position of the quad, based on our settings
			Vector2 direction = Vector2.up;
			if (m_DirectionType == DirectionType.FixedAngle)
			{						
				direction = RotPoint (direction, m_DirectionAngle);
			}
			else if (m_DirectionType == DirectionType.SplineNormal)
			{
				direction = GetSplineNormal (time, index);
			}
			else if (m_DirectionType == DirectionType.SplineTangent)
			{
				direction = GetSplineTangent (time, index);
			}
			else if (m_DirectionType == DirectionType.RandomAngle)
			{
				direction = RotPoint (direction, UnityEngine.Random.Range (0.0f, 360.0f));
			}
			else if (m_DirectionType == DirectionType.SplineCentre)
			{
				Vector2 line_centre = GetSplineCentre (index);				
				direction = (spr.m_position - line_centre).normalized;
			}

			// Do we apply an angle offset?
			if (m_AngleOffsetMin != 0.0f || m_AngleOffsetMax != 0.0f)
			{
				direction = RotPoint (direction, UnityEngine.Random.Range (m_AngleOffsetMin, m_AngleOffsetMax));
			}
			spr.m_velocity = direction.normalized;

			// Assign a spawn delay
			if ( bInitialSpawn == true)
			{
				// Spawn anywhere between -spawndelaymax and -spawndelaymin
				spr.m_currenttime = -UnityEngine.Random.Range (m_SpawnDelayMin, m_SpawnDelayMax);
				spr.m_currenttime -= m_incrementalspawntime;
				m_incrementalspawntime += m_IncrementalSpawnDelay;
			}
			else
			{
				spr.m_currenttime -= spr.m_lifetime;
				spr.m_currenttime -= UnityEngine.Random.Range (m_SpawnDelayMin, m_SpawnDelayMax);
			}

			// Assign every other property
			spr.m_angularvelocity = UnityEngine.Random.Range (m_RotationMin, m_RotationMax);
			spr.m_speed = UnityEngine.Random.Range (m_SpeedMin, m_SpeedMax);
			spr.m_alpha = 0; // don't want to show on first frame
			spr.m_lifetime = UnityEngine.Random.Range (m_LifetimeMin, m_LifetimeMax);

			// Start off facing the direction we're moving
			float rot = 360-Mathf.Atan2 (spr.m_velocity.x, spr.m_velocity.y) * Mathf.Rad2Deg;

			spr.m_rotation = rot;

			float x = m_SpriteSize.x;
			float y = m_SpriteSize.y;
			spr.m_size.x = x;
			spr.m_size.y = y;
		}

		Vector2 RotPoint( Vector2 pos, float angle )
		{
			Vector2 ret = Vector2.zero;
			float rotrad = Mathf.Deg2Rad * angle;
			float sinx = Mathf.Sin (rotrad);
			float cosx = Mathf.Cos (rotrad);
			ret.x = pos.x * cosx - pos.y  * sinx;
			ret.y = pos.x * sinx + pos.y  * cosx;
			return ret;
		}

		// Advances the particle system by the specified time
		private void UpdateSprites( float deltatime )
		{
			if (m_FXSprites == null)
			{
				return;
			}
			if (deltatime > (1.0f / 15.0f) )
			{
				deltatime = 1.0f / 15.0f;
			}

			float final_deltatime = deltatime;
			int numfinished = 0;
			// Advance all the particles
			for (int loop = 0; loop < m_FXSprites.Length; loop++)
			{
				// one shot?				
				if (m_FXSprites[loop].m_currenttime >= m_FXSprites[loop].m_lifetime )
				{	
					if (m_Oneshot == false && m_Looping == false)
					{
						SpawnParticle( m_FXSprites[loop], loop, false );
					}
					else
					{
						numfinished++;
					}
				}

				if ( m_FXSprites[loop].m_currenttime < 0)
				{
					m_FXSprites[loop].m_alpha = 0.0f;
					m_FXSprites[loop].m_currenttime += final_deltatime;// Add deltatime else we can miss the initial first quad!
				}
				if (m_FXSprites[loop].m_currenttime >= 0.0f)
				{
					// Advance the position and rotation
					float uilifetime = m_FXSprites[loop].m_currenttime / m_FXSprites[loop].m_lifetime;
					uilifetime = Mathf.Clamp01 (uilifetime);

					float angvel = m_FXSprites[loop].m_angularvelocity;
					float alpha = color.a;

					if (m_UseAlphaCurve == true)
					{
						alpha *= m_AlphaCurve.Evaluate (uilifetime);
					}
					if (m_UseRotationCurve == true)
					{
						angvel *= m_RotationCurve.Evaluate (uilifetime);
					}

					// Size can be pre-calculated here
					if (m_UseSizeCurve == true)
					{
						float x = m_SpriteSize.x;
						float y = m_SpriteSize.y;
						float size = m_SizeCurve.Evaluate (uilifetime);
						if (m_ScaleX == true)
						{
							m_FXSprites[loop].m_size.x = x * size;
						}
						if (m_ScaleY == true)
						{
							m_FXSprites[loop].m_size.y = y * size;
						}
					}

					// if lifetime controls the position then we can jump straight to calculating the rotation and position accordingly....
					if (m_SpawnType == SpawnType.LifetimeAsSplinePosition)
					{
						float time = UIHelpers.Remap (uilifetime, 0.0f, 1.0f, m_SplineStart, m_SplineEnd);
						m_FXSprites [loop].m_position = GetSplinePosition (time, loop);

						if (m_SplineType == SplineType.Anchors)
						{
							// Special case for Anchors mode, as we only support some of the movement types, ie. straight lines, so we need a special path for direction
							if (m_UseWibbleCurve == true)
							{
								Vector2 direction = GetSplineTangent(time, loop);
								Vector2 position = m_FXSprites [loop].m_position;
								Vector3 axis = Vector3.forward;
								float angle = Mathf.Rad2Deg * Mathf.Atan2 (direction.x, -direction.y) - 90;
								Quaternion quat = Quaternion.AngleAxis (angle, axis);
								Vector3 pos = position;
								float lifetime = uilifetime;
								pos.y += m_WibbleOffset * (m_WibbleCurve.Evaluate (uilifetime) * Mathf.Sin(lifetime*m_WibbleAmount*Mathf.Deg2Rad) );
								// Rotate the wobble offset so it follows the line direction
								pos = Framework.Vector3Ext.RotateAround (pos, (Vector3)position, quat);
								m_FXSprites[loop].m_position = pos;
							}
						}

						// The rotation follows the direction type
						if (m_DirectionType == DirectionType.SplineNormal)
						{
							Vector2 normal = GetSplineNormal(time, loop);
							m_FXSprites[loop].m_rotation = 360-Mathf.Atan2 (normal.x, normal.y) * Mathf.Rad2Deg;
						}
						else if (m_DirectionType == DirectionType.SplineTangent)
						{
							Vector2 twden = GetSplineTangent (time, loop);
							m_FXSprites[loop].m_rotation = 360-Mathf.Atan2 (twden.x, twden.y) * Mathf.Rad2Deg;
						}
						else if (m_DirectionType == DirectionType.SplineCentre)
						{
							Vector2 cent = GetSplineCentre (loop);
							// Direction from the centre
							Vector2 dir = (m_FXSprites[loop].m_position - cent).normalized;
							m_FXSprites[loop].m_rotation = 360-Mathf.Atan2 (dir.x, dir.y) * Mathf.Rad2Deg;
						}
						else
						{
							// Update the rotational direction physically
							m_FXSprites[loop].m_rotation += angvel * deltatime;
						}
					}
					else
					{
						// Advance the position if we're not lifetime controlled
						float speed = m_FXSprites[loop].m_speed;
						if (m_UseSpeedCurve == true)
						{
							speed = m_FXSprites[loop].m_speed * m_SpeedCurve.Evaluate (uilifetime);
						}
						// Update the position based on the direction vector
						m_FXSprites[loop].m_position += m_FXSprites[loop].m_velocity * (speed * deltatime);
						// Update the rotational direction physically
						m_FXSprites[loop].m_rotation += angvel * deltatime;
					}

					// Output our resultant alpha value for the fader
					m_FXSprites[loop].m_alpha = alpha;
					// Update the lifetime, however you want to calculate it
					m_FXSprites[loop].m_currenttime += final_deltatime;
				}
			}

			// Finished?
			if (m_Oneshot == true)
			{
				if (numfinished == divisions)
				{
					m_finished = true;
				}
			}
			if (m_Looping == true)
			{
				if (numfinished == divisions)
				{
					InitParticles();
				}
			}
		}

		private void AddSpritesToVertixList(VertexHelper toFill)
		{
			toFill.Clear ();

			Vector2 quadpos = new Vector2 (0.0f,0.0f);

			Vector4 outer;
			if (overrideSprite != null)
			{
				outer = DataUtility.GetOuterUV (overrideSprite);
			}
			else
			{
				outer = Vector4.zero;
			}
			var uvMin = new Vector2(outer.x, outer.y);
			var uvMax = new Vector2(outer.z, outer.w);

			Color spritecolor = color;

			// Write the quads into the vertext buffer
			for (int loop = 0; loop < m_Divisions; loop++)
			{
				spritecolor.a = m_FXSprites[loop].m_alpha;

				if (spritecolor.a > 0.0f)
				{
					// Make a quad and rotate it accordingly
					float rotRadians = (m_FXSprites[loop].m_rotation * Mathf.Deg2Rad);

					float rotRadiansNormal = rotRadians + (Mathf.PI * 0.5f);

					quadpos = m_FXSprites[loop].m_position;
					Vector2 corLT = new Vector2 (Mathf.Cos( rotRadians ), Mathf.Sin(rotRadians)) * m_FXSprites[loop].m_size.x;
					Vector2 corTL = new Vector2 (Mathf.Cos( rotRadiansNormal ), Mathf.Sin(rotRadiansNormal)) * m_FXSprites[loop].m_size.y;
					// Write the vertex data
					quadverts[0].position = quadpos - corLT - corTL;
					quadverts[0].uv0.x = uvMin.x;
					quadverts[0].uv0.y = uvMin.y;
					quadverts[0].color = spritecolor;

					quadverts[1].position = quadpos - corLT + corTL;
					quadverts[1].uv0.x = uvMin.x;
					quadverts[1].uv0.y = uvMax.y;
					quadverts[1].color = spritecolor;

					quadverts[2].position = quadpos + corLT + corTL;
					quadverts[2].uv0.x = uvMax.x;
					quadverts[2].uv0.y = uvMax.y;
					quadverts[2].color = spritecolor;

					quadverts[3].position = quadpos + corLT - corTL;
					quadverts[3].uv0.x = uvMax.x;
					quadverts[3].uv0.y = uvMin.y;
					quadverts[3].color = spritecolor;

					toFill.AddUIVertexQuad(quadverts);
				}
			}
		}

	}
}
