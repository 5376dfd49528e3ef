/*
 * Draws every particle of a legacy emitter as a copy of particleMesh, all packed into one combined
 * mesh on the MeshFilter. SetupSystem sizes that mesh for the most particles the emitter can have
 * and fills per-copy UVs, colors and offset triangles once; a worker thread then rewrites vertex
 * positions on each pass. Update and the worker trade the shared arrays through threadProcessing:
 * Update uploads the last pass and snapshots particles and transform only while it is false, and
 * the worker computes only while it is true, so the mesh shows results one pass behind. Unity
 * object access stays on the main thread.
 */
using UnityEngine;
using System.Threading;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(ParticleEmitter))]
[RequireComponent(typeof(ParticleAnimator))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
[AddComponentMenu("Particles/Mesh Particle Renderer (MT)")]
public class MeshParticleRendererMT : MonoBehaviour {
	
	MeshFilter filt;
	
	ParticleEmitter emit;
	ParticleAnimator particleAnim;
	Transform xForm;
	
	public Mesh particleMesh;
	
	public bool calcNormalsAndTans = false;
	public Vector3 rotateAroundAxis = Vector3.one.normalized;
	/// <summary>
	/// Worker sleep in milliseconds while idle, so a new snapshot can wait up to this long before
	/// processing starts.
	/// </summary>
	public int threadedUpdateFrequencyMilliseconds = 30;

	/// <summary>
	/// Combined-mesh arrays written by the worker; copy i occupies indices i*stride to
	/// (i+1)*stride-1, where stride is the source mesh's count.
	/// </summary>
	Vector3[] verts;
	
	Color[] cols;
	Vector3[] norms;
	Vector4[] tans;
	
	Vector3[] meshVerts;
	Vector3[] meshNorms;
	Vector4[] meshTans;

	Matrix4x4 transformMatrix;
	
	Mesh previousParticleMesh = null;
	
	float emitMinEnergy, emitMaxEnergy, emitMinEmission, emitMaxEmission, emitMaxSize;
	
	float partAnimGrow;
	bool hasParticleAnim;
	
	Mesh threadMesh;
	Particle[] threadParts;
	int threadNumParts;
	int prevNumParticles;
	
	int maxParticles;
	float meshRadius;
	Bounds roughBounds = new Bounds(Vector3.zero, Vector3.one);
	Vector3 previousPosition = Vector3.zero;
	Quaternion previousRotation = Quaternion.identity;
	Vector3 previousScale = Vector3.zero;
	Vector3 rotationAxis = Vector3.forward;
	
	System.Threading.Thread thread = null;
	bool threadStarted = false;
	/// <summary>
	/// Handoff flag: true means the worker owns the shared arrays, false means Update may read and
	/// replace them.
	/// </summary>
	bool threadProcessing = false;
	bool stopThread = false;
	
#region Standard Unity Function Calls
	void OnEnable ()
	{
		// Ends any worker left from a previous enable before the flags are reset.
		if (!(thread == null))
		{
			stopThread = true;
			thread.Abort();
		}
		thread = null;
		threadStarted = false;
		threadProcessing = false;
		stopThread = false;
		
		
		xForm = this.transform;
		
		emit = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));		
		particleAnim = (ParticleAnimator)GetComponent(typeof(ParticleAnimator));	
		filt = (MeshFilter)GetComponent(typeof(MeshFilter));
		
		if (filt.sharedMesh != null)
		{
		}											
		filt.sharedMesh = new Mesh();
		
		previousParticleMesh = null;
		SetupSystem();
	}
	void OnDisable ()
	{
		
		// Signals the worker to leave its loop first, then frees the mesh and arrays, and only
		// then aborts whatever thread remains.
		if (!(thread == null))
		{
			stopThread = true;
		}
		
		CleanUpMesh();
		Thread.Sleep(1);
		if (!(thread == null))
		{
			thread.Abort();
		}
		thread = null;
		
		emit = null;
		particleAnim = null;
		xForm = null;
		
		System.GC.Collect();		
	}	
	void Awake ()
	{
	}
	void Start ()
	{
	}	
	
	void Update ()
	{
		// Rebuilds only while the worker is idle, since SetupSystem replaces the arrays it writes;
		// the cached values are read after SetupSystem clamps maxEmission, so the clamp does not
		// retrigger a rebuild.
		if (!threadProcessing && (previousParticleMesh != particleMesh
		    || emitMinEnergy != emit.minEnergy
		    || emitMaxEnergy != emit.maxEnergy
		    || emitMinEmission != emit.minEmission
		    || emitMaxEmission != emit.maxEmission
		    ))
		{
			SetupSystem();
		}
		
		// Unity's null check also treats destroyed objects as missing; with no particleMesh,
		// threadMesh is null and nothing runs.
		if (!emit || !threadMesh || !filt || !particleMesh)
		{
			return;
		}
		
		if (!threadStarted)
		{
			threadStarted = true;
			thread = new System.Threading.Thread(ThreadUpdate);
			
			thread.Start();
		}
		
		if (!threadProcessing)
		{			
			// The world-to-local matrix and local rotation axis are refreshed only when the
			// transform moved, rotated or rescaled.
			if (previousPosition != xForm.position
			    || previousRotation != xForm.rotation
			    || previousScale != xForm.lossyScale
			    )
			{
				previousPosition = xForm.position;
				previousRotation = xForm.rotation;
				previousScale = xForm.lossyScale;
				
				transformMatrix = xForm.worldToLocalMatrix;
				rotationAxis = xForm.InverseTransformDirection(rotateAroundAxis);
			}
			emitMaxSize = emit.maxSize;
			if (particleAnim)
			{
				partAnimGrow = particleAnim.sizeGrow;
				hasParticleAnim = true;
			}
			else
			{
				hasParticleAnim = false;
			}
			
			
			// Last pass's count is kept before it is replaced, so the worker can collapse copies
			// of particles that died; clamping to maxParticles keeps writes inside verts.
			prevNumParticles = threadNumParts;
			threadParts = emit.particles;
			threadNumParts = Mathf.Min(threadParts.Length, maxParticles);
			
			// Uploads what the worker finished last pass; bounds come from particle extents, not
			// from the vertex data.
			threadMesh.vertices = verts;						
			if (calcNormalsAndTans)
			{
				threadMesh.normals = norms;
				threadMesh.tangents = tans;
			}
			threadMesh.bounds = roughBounds;		
			
			threadProcessing = true;
		}		
	}
	
	
#endregion
	
#region Multi-threading calcualations
	
	void ThreadUpdate()
	{
		while (!stopThread)
		{
			if (threadProcessing)
			{
				// calculate bounds to the rough bounds of the source mesh + transform + (particleRadius * maxSize)
				float minX = Mathf.Infinity;
				float minY = Mathf.Infinity;
				float minZ = Mathf.Infinity;
				float maxX = -Mathf.Infinity;
				float maxY = -Mathf.Infinity;
				float maxZ = -Mathf.Infinity;
				
				Vector3 zeroVec = Vector3.zero;
				Vector3 oneVec = Vector3.one;
				Vector3 tempVec3 = zeroVec;
				Vector4 tempVec4 = Vector4.zero;
				
				
				int i = 0;
				for (i = 0; i < threadNumParts; i++)
				{
					Particle p = threadParts[i];
					Vector3 pos = p.position;
					float size = p.size;
					
					// Calcualte a rough bounds
					Vector3 roughBoundsPoint = transformMatrix.MultiplyPoint3x4(pos);
					if (roughBoundsPoint.x > maxX)	maxX = roughBoundsPoint.x;
					if (roughBoundsPoint.x < minX) 	minX = roughBoundsPoint.x;
					if (roughBoundsPoint.y > maxY) 	maxY = roughBoundsPoint.y;
					if (roughBoundsPoint.y < minY) 	minY = roughBoundsPoint.y;
					if (roughBoundsPoint.z > maxZ) 	maxZ = roughBoundsPoint.z;
					if (roughBoundsPoint.z < minZ) 	minZ = roughBoundsPoint.z;
					
					
					
					// p.rotation is in degrees around rotationAxis; the copy is then placed at the
					// local position and scaled uniformly by particle size.
					Quaternion particleRotation = Quaternion.AngleAxis(p.rotation, rotationAxis);
					Matrix4x4 pTransform = Matrix4x4.TRS(roughBoundsPoint, particleRotation, new Vector3(size, size, size));
					Matrix4x4 normTransform = new Matrix4x4();
					
					
					
					
					if (calcNormalsAndTans)
					{
						normTransform = Matrix4x4.TRS(zeroVec, particleRotation, oneVec);
					}
					
					// transform each vertex of the original mesh
					for (int j = 0; j < meshVerts.Length; j++)
					{
						Vector3 newVert = pTransform.MultiplyPoint3x4(meshVerts[j]);
						// Copy i fills its own vertex block, matching the triangle offsets written
						// in SetupSystem.
						verts[j + i*meshVerts.Length] = newVert;
					}
					
					// Normals and tangents are only rotated, never moved or scaled, and stay as
					// they were when the particle has zero rotation or the option is off.
					if (calcNormalsAndTans && p.rotation != 0)
					{
						// transform each normal of the original mesh
						for (int j = 0; j < meshNorms.Length; j++)
						{
							Vector3 newNorm = normTransform.MultiplyPoint3x4(meshNorms[j]);
							norms[j + i*meshNorms.Length] = newNorm;
						}
						
						// transform each tangent of the original mesh
						for (int j = 0; j < meshTans.Length; j++)
						{
							tempVec3.x = meshTans[j].x;
							tempVec3.y = meshTans[j].y;
							tempVec3.z = meshTans[j].z;
							
							Vector3 newTan = normTransform.MultiplyPoint3x4(tempVec3);
							tempVec4.x = newTan.x;
							tempVec4.y = newTan.y;
							tempVec4.z = newTan.z;
							tempVec4.w = meshTans[j].w;
							tans[j + i*meshTans.Length] = tempVec4;
						}
					}					
				}
				
				
				// move any remaining particles into the abyss (0,0,0 vector)
				if (i < prevNumParticles)
				{
					// Example: 40 particles last pass and 30 now moves copies 30 to 39 to the
					// origin, where their triangles have no area.
					for (int vertInd = i*meshVerts.Length; vertInd < prevNumParticles*meshVerts.Length; vertInd++)
					{
						verts[vertInd] = zeroVec;
					}
				}
				
				
				if (i > 0)
				{
					
					// calculate the new bounds 
					
					float boundsRadiusExtra = emitMaxSize;
					if (hasParticleAnim)
					{
						boundsRadiusExtra += partAnimGrow * emitMaxEnergy;
					}
					
					// Particle centers are padded by the mesh radius times the largest particle
					// size; e.g. meshRadius 0.866, maxSize 2, sizeGrow 0.5 and maxEnergy 3 give
					// 0.866 × 3.5 ≈ 3.03 on each side.
					float extraRadius = meshRadius * boundsRadiusExtra;
					Vector3 minBounds = new Vector3(
						minX - extraRadius, minY - extraRadius, minZ - extraRadius);
					
					Vector3 maxBounds = new Vector3(
						maxX + extraRadius, maxY + extraRadius, maxZ + extraRadius);
					
					Vector3 avrg = (maxBounds + minBounds) * 0.5f;
					roughBounds = new Bounds(avrg, maxBounds - minBounds);
					
				}
				
				threadProcessing = false;
			} else
			{
				Thread.Sleep(threadedUpdateFrequencyMilliseconds);
			}
		}
	}
	
	
#endregion
	
	
	
#region Particle System Management
	
	/// <summary>
	/// Rebuilds the combined mesh for the current particleMesh and emitter, sizing every array for
	/// maxParticles copies.
	/// </summary>
	void SetupSystem ()
	{
		previousParticleMesh = particleMesh;

		if (particleMesh == null)
		{
			if (filt.sharedMesh != null)
			{
				CleanUpMesh();
			}
			return;
		}

		if (filt.sharedMesh == null)
		{
			filt.sharedMesh = new Mesh();
		}
								
		// clear and reset storage variables
		prevNumParticles = 0;
		threadNumParts = 0;
		
		meshVerts = particleMesh.vertices;
		meshNorms = particleMesh.normals;
		meshTans = particleMesh.tangents;
		
		Color[] meshCols = particleMesh.colors;
		Vector2[] meshUVs = particleMesh.uv;
		int[] meshTris = particleMesh.triangles;
		
		bool hasNormals = meshNorms.Length > 0 ? true : false;
		bool hasTangents = meshTans.Length > 0 ? true : false;
		
		// Caps the combined vertex count at 65000; a 24-vertex mesh allows floor(65000/24) = 2708
		// copies.
		int maxMeshParticles = Mathf.FloorToInt(65000f / meshVerts.Length);
		
		// Live particles are estimated as maxEnergy × maxEmission, e.g. 2 × 50 = 100; if the
		// vertex cap is smaller, maxEmission is lowered to floor((cap-1)/maxEnergy) and
		// minEmission is kept at or below it.
		maxParticles = Mathf.Min(Mathf.CeilToInt(emit.maxEnergy * emit.maxEmission), maxMeshParticles);
		if (maxParticles == maxMeshParticles)
		{
			emit.maxEmission = Mathf.Floor((maxMeshParticles-1) / emit.maxEnergy);
			if (emit.minEmission > emit.maxEmission) emit.minEmission = emit.maxEmission;
			if (emit.minEmission > emit.maxEmission) emit.minEmission = emit.maxEmission;
		}
		emitMinEnergy = emit.minEnergy;
		emitMaxEnergy = emit.maxEnergy;
		emitMinEmission = emit.minEmission;
		emitMaxEmission = emit.maxEmission;
		
		verts = new Vector3[meshVerts.Length * maxParticles];
		
		Vector2[] uvs = new Vector2[particleMesh.uv.Length * maxParticles];
		cols = new Color[particleMesh.colors.Length * maxParticles];
		norms = new Vector3[meshNorms.Length * maxParticles];
		tans = new Vector4[meshTans.Length * maxParticles];
		int[] tri = new int[meshTris.Length * maxParticles];
		
		float minX = Mathf.Infinity;
		float minY = Mathf.Infinity;
		float minZ = Mathf.Infinity;
		float maxX = -Mathf.Infinity;
		float maxY = -Mathf.Infinity;
		float maxZ = -Mathf.Infinity;
		
		for (int i = 0; i < meshVerts.Length; i++)
		{
			if (meshVerts[i].x > maxX)
				maxX = meshVerts[i].x;
			if (meshVerts[i].x < minX)
				minX = meshVerts[i].x;
			
			if (meshVerts[i].y > maxY)
				maxY = meshVerts[i].y;
			if (meshVerts[i].y < minY)
				minY = meshVerts[i].y;
			
			if (meshVerts[i].z > maxZ)
				maxZ = meshVerts[i].z;
			if (meshVerts[i].z < minZ)
				minZ = meshVerts[i].z;
		}
		
		// meshRadius is half the diagonal of the source mesh's box; a unit cube gives 1.732 × 0.5
		// = 0.866.
		Vector3 meshBounds = new Vector3(minX, minY, minZ) - new Vector3(maxX, maxY, maxZ);
		meshRadius = meshBounds.magnitude * 0.5f;
		
		
		for (int i = 0; i < maxParticles; i++)
		{
			int vertOffset = i * meshVerts.Length;
			System.Array.Copy(meshUVs, 0, uvs, vertOffset, meshUVs.Length);
			if (hasNormals)
			{
				System.Array.Copy(meshNorms, 0, norms, vertOffset, meshNorms.Length);
			}
			if (hasTangents)
			{
				System.Array.Copy(meshTans, 0, tans, vertOffset, meshTans.Length);
			}			
			int colOffset = i * meshCols.Length;
			System.Array.Copy(meshCols, 0, cols, colOffset, meshCols.Length);
			int triOffset = i * meshTris.Length;
			for (int j = 0; j < meshTris.Length; j++)
				{
					// Triangle indices are shifted by the copy's vertex offset; with 24 vertices,
					// index 5 of copy 2 becomes 53.
					tri[j + triOffset] = meshTris[j] + vertOffset;
				}
			}			
			threadMesh = filt.sharedMesh;
			// Vertices are assigned before triangles so every index already points at an existing
			// vertex; the normals and tangents set here are unrotated source copies.
			threadMesh.Clear();
			threadMesh.vertices = verts;
			threadMesh.uv = uvs;
			threadMesh.colors = cols;
			threadMesh.normals = norms;
			threadMesh.tangents = tans;
			threadMesh.triangles = tri;
			
		}

	/// <summary>
	/// Destroys only the combined mesh, not particleMesh, and drops the arrays; Update does nothing
	/// until SetupSystem builds them again.
	/// </summary>
	void CleanUpMesh()
	{
		Destroy(filt.sharedMesh);
		filt.sharedMesh = null;
		
		threadMesh = null;	
		verts = null;
		norms = null;
		tans = null;
		meshVerts = null;
		meshNorms = null;
		meshTans = null;
	}
	#endregion
}
