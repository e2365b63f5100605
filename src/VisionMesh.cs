/*
 * Draws a sweeping vision cone as a fan mesh and locks onto Players it sees. Start creates the
 * child Vision object with its MeshFilter and renderer, so it must run before Update. Within 30
 * units of the main camera, Update turns the facing through updateAngle and rebuilds the mesh in
 * updateMesh by raycasting across the arc; rays or box corners reaching the Players layer call
 * setCurrentTarget. A lock starts a Timeout countdown, after which the target is kept only while
 * in range and in sight. Locks and losses are announced through OnVisionLocked and OnVisionLost
 * messages.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VisionMesh : MonoBehaviour 
{

	private GameObject _cone, _currentTarget, _camera;
	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;

	private List<Vector2> _vertex;

	private Vector3[] _vArray;
	private int[] _tris;
	private Vector2[] _uvs;

	/// <summary>
	/// Sweep rate in degrees per second; its sign flips when the facing leaves the Min/Max limits.
	/// </summary>
	public float Speed = 30;
	public float Arc = 20;
	public float Range = 8;

	private float _facing;
	/// <summary>
	/// Seconds _curTime is set to on a lock; while it counts down the cone is cleared, the facing
	/// holds and new locks are ignored.
	/// </summary>
	public float Timeout = 2;
	private float _curTime;

	public float StartAngle = 0;
	/// <summary>
	/// A value of -1 in either limit leaves the sweep unbounded.
	/// </summary>
	public float MinAngle = -1;
	public float MaxAngle = -1;

	/// <summary>
	/// Cleared by EntityOnDeath so the mesh is no longer rebuilt.
	/// </summary>
	private bool _willUpdate = true;

	public Material VisionMat;

	void Awake () 
	{

	}

	protected void Start() {
		_cone = new GameObject();
		_cone.name = "Vision";
		_cone.transform.SetParent(gameObject.transform);
		_cone.transform.localPosition = new Vector3();

		Mesh m = new Mesh();
		updateMesh(m);

		_meshFilter = _cone.AddComponent<MeshFilter>();
		_meshRenderer = _cone.AddComponent<MeshRenderer>();
		_meshFilter.mesh = m;
		_meshRenderer.material = VisionMat;
		_meshRenderer.material.color = new Color(1,0,0,0.5f);
		_meshRenderer.receiveShadows = false;
		_meshRenderer.useLightProbes = false;
		_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		_meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

		Color m_color = _cone.GetComponent<Renderer>().material.color;
		_cone.GetComponent<Renderer>().material.color = m_color;
		
		_facing = StartAngle;
		
		_cone.GetComponent<Renderer>().sortingLayerName = "Characters";
		_cone.GetComponent<Renderer>().sortingOrder = -1;
	
		_camera = GameObject.FindGameObjectWithTag("MainCamera");
	}

	/// <summary>
	/// Compares the xy lengths of two points: (3,4) and (0,5.1) have lengths 5 and 5.1, so it
	/// returns true.
	/// </summary>
	private bool approxPoint(Vector3 v1, Vector3 v2) 
	{
		float G1 = Mathf.Sqrt(Mathf.Pow(v1.y, 2) + Mathf.Pow(v1.x, 2));
		float G2 = Mathf.Sqrt(Mathf.Pow(v2.y, 2) + Mathf.Pow(v2.x, 2));
		return Mathf.Abs(G1 - G2) < 0.2f;
	}

	void updateMesh(Mesh mesh)
	{
		mesh.Clear();

		_vertex = new List<Vector2>();

		int mask = 1 << LayerMask.NameToLayer("Obstacles");
		mask |= 1 << LayerMask.NameToLayer("Cover");
		mask |= 1 << LayerMask.NameToLayer("Players");
		Vector2 source = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
		float D = Range;
		float A = Arc;

		// Only one collider in range is taken; if it is a box, its corners are probed after the
		// fan rays.
		Collider2D parentCollider = Physics2D.OverlapCircle(source, Range, mask);

		// One ray per 5 degrees plus one: Arc 20 gives rayStep 4 and five rays at -10, -5, 0, 5
		// and 10 degrees from the facing.
		float rayStep = Mathf.Ceil(A / 5);
		for (int i = 0; i <= rayStep; i++) 
		{
			// Offsets run evenly over the arc, so the rays span A/2 either side of the facing.
			float angle = A / rayStep * i;
			
			Vector2 raydir = new Vector2(Mathf.Cos((_facing + angle - A/2) * Mathf.Deg2Rad) * D, Mathf.Sin((_facing + angle - A/2) * Mathf.Deg2Rad) * D);
			
			RaycastHit2D hit = Physics2D.Raycast(source, raydir, D, mask);
			if(hit.collider != null) 
			{
				_vertex.Add((Vector2)transform.InverseTransformPoint(hit.point));
				

				if(hit.collider && hit.collider.gameObject.layer == LayerMask.NameToLayer("Players"))
				{
					if(_currentTarget == null)
					{
						setCurrentTarget(hit.collider.gameObject);
					}					
				}
			}
			else
			{
				// On a miss the full-length ray vector itself is stored as the vertex.
				_vertex.Add(raydir);
			}
		}

		Collider2D c = parentCollider;
		if(c != null && c is BoxCollider2D)
		{				
			Vector3 v = c.gameObject.transform.position;
			float angle = Mathf.Atan2(v.y - gameObject.transform.position.y, v.x - gameObject.transform.position.x);
			angle *= Mathf.Rad2Deg;

			// Atan2 gives -180 to 180 degrees; shifting to 0 to 360 puts it in the range _facing
			// is wrapped into.
			if(angle < 0)
				angle = angle + 360;

			// The box counts only when its bearing lies within A - 6 degrees of the facing, e.g.
			// 14 degrees for Arc 20.
			bool within = Mathf.Abs(angle - _facing) <  (A - 6);
			if(within)
			{
				// Corners are inset by 0.05 and, converted to local space, passed as ray
				// directions; a corner point is added only when its ray strikes this same
				// collider.
				Vector3 v1 = transform.InverseTransformPoint(new Vector2(c.bounds.min.x + 0.05f, c.bounds.min.y + 0.05f));
				Vector3 v2 = transform.InverseTransformPoint(new Vector2(c.bounds.min.x + 0.05f, c.bounds.max.y - 0.05f));
				Vector3 v3 = transform.InverseTransformPoint(new Vector2(c.bounds.max.x - 0.05f, c.bounds.min.y + 0.05f));
				Vector3 v4 = transform.InverseTransformPoint(new Vector2(c.bounds.max.x - 0.05f, c.bounds.max.y - 0.05f));
				
				RaycastHit2D hitv1 = Physics2D.Raycast(source, v1, D, mask);
				RaycastHit2D hitv2 = Physics2D.Raycast(source, v2, D, mask);
				RaycastHit2D hitv3 = Physics2D.Raycast(source, v3, D, mask);
				RaycastHit2D hitv4 = Physics2D.Raycast(source, v4, D, mask);

				if(hitv1.collider == c) 
				{
					_vertex.Add((Vector2)transform.InverseTransformPoint(hitv1.point));
				}
				if(hitv2.collider == c) 
				{
					_vertex.Add((Vector2)transform.InverseTransformPoint(hitv2.point));
				}
				if(hitv3.collider == c) 
				{
					_vertex.Add((Vector2)transform.InverseTransformPoint(hitv3.point));
				}
				if(hitv4.collider == c) 
				{
					_vertex.Add((Vector2)transform.InverseTransformPoint(hitv4.point));
				}

				if(hitv1.collider == c || hitv2.collider == c || hitv3.collider == c || hitv4.collider == c)
				{
					if(c.gameObject.layer == LayerMask.NameToLayer("Players")){
						if(_currentTarget == null)
						{
							setCurrentTarget(c.gameObject);
						}
					}
				}
			}
		}

		// Vertex 0 is the fan centre at the object's origin; the rest follow in insertion order,
		// rays first and box corners after.
		_vertex.Insert(0, new Vector3(0,0,0));

		_vArray = new Vector3[_vertex.Count];
		
		for(int i=0; i < _vArray.Length; i++)
		{
			_vArray[i] = new Vector3(_vertex[i].x, _vertex[i].y, 0);
		}
		
		mesh.vertices = _vArray;
		
		// A fan over n vertices has n - 2 triangles sharing vertex 0: 6 vertices give (0,1,2),
		// (0,2,3), (0,3,4), (0,4,5).
		int amtTriangles = 3*(_vArray.Length - 2);
		_tris = new int[amtTriangles];

		for (int i = 0, n = 0, v1 = 0, v2 = 1, v3 = 2; i < amtTriangles; i += 3)
		{
			_tris[n] = v1;
			n++;
			_tris[n] = v2;
			n++;
			_tris[n] = v3;
			n++;

			Debug.DrawLine(transform.TransformPoint(_vArray[v1]), transform.TransformPoint(_vArray[v2]));
			Debug.DrawLine(transform.TransformPoint(_vArray[v2]), transform.TransformPoint(_vArray[v3]));
			Debug.DrawLine(transform.TransformPoint(_vArray[v3]), transform.TransformPoint(_vArray[v1]));
			v2++;
			v3++;
		}
		mesh.triangles = _tris;
		
		_uvs = new Vector2[_vertex.Count];
		for (int i=0; i<_vertex.Count; i++) 
		{
			// UVs alternate between (0,0) and (1,1) by vertex index.
			if (i%2==0) 
			{
				_uvs[i] = new Vector2(0,0);
			} 
			else 
			{
				_uvs[i] = new Vector2(1,1);
			}
		}
		
		mesh.uv = _uvs;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
	}

	/// <summary>
	/// Orders points clockwise around the origin from the positive y axis: x &gt;= 0 comes before x
	/// &lt; 0, otherwise the cross product's sign decides, and collinear points put the farther
	/// first. Example: (0,1) before (1,0) gives true.
	/// </summary>
	private bool clockLess(Vector2 a, Vector2 b)
	{
	   Vector2 O = Vector2.zero;

              if (a.x - O.x >= 0 && b.x - O.x < 0)
                return true;
              if (a.x - O.x < 0 && b.x - O.x >= 0)
                return false;
              if (a.x - O.x == 0 && b.x - O.x == 0) {
                if (a.y - O.y >= 0 || b.y - O.y >= 0)
                  return a.y > b.y;
                return b.y > a.y;
              }

           
              var det = (a.x - O.x) * (b.y - O.y) - (b.x - O.x) * (a.y - O.y);
              if (det < 0)
                return true;
              if (det > 0)
                return false;

             
              var d1 = (a.x - O.x) * (a.x - O.x) + (a.y - O.y) * (a.y - O.y);
              var d2 = (b.x - O.x) * (b.x - O.x) + (b.y - O.y) * (b.y - O.y);
             return d1 > d2;
	}

	// Update is called once per frame
	protected void Update () 
	{		
		// Clamping keeps _curTime at exactly zero once the countdown ends, so the == 0 tests below
		// hold.
		_curTime = Mathf.Max (0, _curTime - Time.deltaTime);
		if (gameObject.getDistanceTo (_camera) <= 30) {
									if (_curTime == 0) {
											updateAngle ();
											if (_willUpdate) {
													updateMesh (_meshFilter.mesh);
											}
									} else {
											_meshFilter.mesh.Clear ();
									}
						} else {
							_meshFilter.mesh.Clear();
						}

		// After the countdown the target is dropped if it is farther than Range + 0.5 or
		// checkLineOfSight fails.
		if(_currentTarget && _curTime == 0)
		{
			float angle = gameObject.getAngleTo(_currentTarget);
			bool losCheck = gameObject.checkLineOfSight(_currentTarget.GetComponent<BoxCollider2D>(), gameObject.getGlobalPos(), angle, Range);
			bool angleCheck = Mathf.Abs(angle - _facing) < Arc;
			
			bool rangeCheck = gameObject.getDistanceTo(_currentTarget) < Range + 0.5f;
			
			if(!rangeCheck || !losCheck)
			{
				_currentTarget = null;
				gameObject.SendMessage("OnVisionLost", null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void updateAngle() {
		if(_currentTarget == null)
		{
			// The facing moves only while nothing is held; it wraps past 360 and reverses outside
			// the limits, e.g. Min 30, Max 90, Speed 30 becomes -30 once the facing passes 90.
			_facing += Speed * Time.deltaTime;
			if(_facing > 360) {
				_facing -= 360;
			}
			
			if(MinAngle != -1 && MaxAngle != -1) {
				if(_facing < MinAngle || _facing > MaxAngle) {
					Speed *= -1;
				}
			}
		}
	}

	/// <summary>
	/// Update may still clear the mesh afterwards but no longer refills it.
	/// </summary>
	void EntityOnDeath() {
		_willUpdate = false;
		_meshFilter.mesh.Clear();
	}

	void setCurrentTarget(GameObject go) {
		// Returns early during a running countdown, so an active lock is not replaced.
		if(_curTime != 0) {
			return;
		}

		_curTime = Timeout;
		_currentTarget = go;

		GameObject lockFlash = GameObject.Instantiate(AssetManager.Instance.Load("YellowExplosion"), gameObject.transform.position, gameObject.transform.rotation) as GameObject;
		ParticleSystem ps = lockFlash.GetComponent<ParticleSystem>();
		ps.Play();
		ps.GetComponent<Renderer>().sortingLayerName = "Animations";
		lockFlash.AddComponent<ParticleAutoDestroy>();


		// The flash is parented to the target so it follows it.
		ps.transform.SetParent(_currentTarget.transform);
		ps.transform.localPosition = Vector3.zero;
		gameObject.SendMessage("OnVisionLocked", _currentTarget, SendMessageOptions.DontRequireReceiver);
	}

}
