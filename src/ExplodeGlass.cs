/*
 * Builds one mesh out of a grid of textured quads and animates them flying apart, so a sprite
 * region appears to shatter and fade. Initialize creates the GameObject, mesh and hidden renderer.
 * Setup cuts the grid from shapeData, fills the vertex, UV and triangle arrays, picks a random
 * target for each quad and shows the renderer. While isActive is set, each DoUpdate call eases
 * every quad from its start toward its target and fades alpha near the end of lifeTime. Cleanup
 * destroys the GameObject, after which DoUpdate returns without doing anything.
 */
using UnityEngine;

public class ExplodeGlass : MonoBehaviour
{
	[HideInInspector]
	public bool isActive = false;

	public GameObject explosionGO;
	public Mesh explosionMesh;

	[HideInInspector]
	public Vector3[] verts;
	[HideInInspector]
	public Vector2[] uvs;
	[HideInInspector]
	public Vector2[] uvs2;
	[HideInInspector]
	public ExplodeGlassUnit[] explosionUnits;

	public Vector3 posCenter;

	[HideInInspector]
	public int numUnitsTotal = 1;
	[HideInInspector]
	public int numUnitsWide = 1;
	[HideInInspector]
	public int numUnitsHigh = 1;

	public float zInCamera = 10.0f;
	public float texelsPerUnit = 10.0f;
	public float width = 10.0f;
	public float height = 10.0f;
	public float lifeTime = 1.0f;
	public float lifeTimePercentToBeginFading = 0.85f;
	public float shineContribution = 1.0f;

	[HideInInspector]
	public int[] tris;
	[HideInInspector]
	public float timeSinceStart = 0.0f;

	[HideInInspector]
	public Rect btnUV;

	[HideInInspector]
	public Sprite theSprite;
	[HideInInspector]
	public Sprite theSpriteHighlight;
	public Material renderMaterial;

	public int layer;
	public Vector3 position;

	[HideInInspector]
	public Color particleColor;
	[HideInInspector]
	private MeshRenderer myRenderer;

	public void Cleanup()
	{
		explosionMesh = null;
		if( explosionGO != null )
		{
			Destroy(explosionGO);
		}
		explosionGO = null;
	}

	public void Initialize()
	{
		explosionMesh = new Mesh();
		explosionGO = new GameObject("ExplodeGlassUnit");
		MeshFilter mf = explosionGO.AddComponent<MeshFilter>();
		mf.mesh = explosionMesh;
		myRenderer = explosionGO.AddComponent<MeshRenderer>();
		// Hidden so the empty mesh does not draw before Setup fills it.
		myRenderer.enabled = false;
	}

	/// <summary>
	/// shapeData is indexed [row, column] and needs at least (inNumUnitsHigh + 1) by
	/// (inNumUnitsWide + 1) corner points, given as 0..1 fractions of the area. theSprite and
	/// theSpriteHighlight must be assigned before this call, because their textures are read at the
	/// end.
	/// </summary>
	public void Setup(int inNumUnitsWide, int inNumUnitsHigh, Vector2[,]shapeData )
	{
		numUnitsWide = inNumUnitsWide;
		numUnitsHigh = inNumUnitsHigh;
		numUnitsTotal = numUnitsHigh * numUnitsWide;

		timeSinceStart = 0.0f;
		explosionUnits = new ExplodeGlassUnit[numUnitsTotal];
		verts = new Vector3[4 * numUnitsTotal];
		uvs = new Vector2[4 * numUnitsTotal];
		uvs2= new Vector2[4 * numUnitsTotal];
		tris = new int[6 * numUnitsTotal];

		float halfWidth = width/2;
		float halfHeight = height/2;

		int ti = 0;
		int tvi = 0;
		int tli = 0;

		// tlUv is the area's top-left corner pushed zInCamera forward. With width = height = 10,
		// posCenter at zero and zInCamera = 10 it is (-5, 5, 10), and a corner at (0.5, 0.5) lands
		// at (0, 0, 10) because units.y is negative.
		Vector3 uv = -Vector3.right * halfWidth + Vector3.up * halfHeight + posCenter;
		Vector3 units = new Vector3( width, -height, width);
		Vector3 off = new Vector3(0.0f, 0.0f, zInCamera);
		Vector3 tlUv = off + uv;
		Vector2 btnTL= new Vector2(btnUV.xMin, btnUV.yMax);

		for(int w=0; w<numUnitsWide; w++)
		{
			for(int h=0; h<numUnitsHigh; h++)
			{
				tvi = ti * 4; 
				tli = ti * 6;
				explosionUnits[ti].topLeftIndex = tvi;
				explosionUnits[ti].index = ti;
				Vector2 tl = shapeData[h+0,w+0];
				Vector2 tr = shapeData[h+0,w+1];
				Vector2 bl = shapeData[h+1,w+0];
				Vector2 br = shapeData[h+1,w+1];

				verts[tvi+0] = tlUv + new Vector3( units.x * tl.x, units.y * tl.y, 0.0f);
				verts[tvi+1] = tlUv + new Vector3( units.x * tr.x, units.y * tr.y, 0.0f);
				verts[tvi+2] = tlUv + new Vector3( units.x * bl.x, units.y * bl.y, 0.0f);
				verts[tvi+3] = tlUv + new Vector3( units.x * br.x, units.y * br.y, 0.0f);
				explosionUnits[ti].startTopLeftPos = verts[tvi+0];
				explosionUnits[ti].startTopRightPos = verts[tvi+1];
				explosionUnits[ti].startBotLeftPos = verts[tvi+2];
				explosionUnits[ti].startBotRightPos = verts[tvi+3];

				// V is subtracted from the top edge of btnUV, so larger y moves down the texture.
				// With btnUV (0, 0, 1, 1), a corner at (0.5, 0.25) gets UV (0.5, 0.75).
				uvs[tvi+0] = btnTL + new Vector2( btnUV.width * tl.x, -btnUV.height * tl.y);
				uvs[tvi+1] = btnTL + new Vector2( btnUV.width * tr.x, -btnUV.height * tr.y);
				uvs[tvi+2] = btnTL + new Vector2( btnUV.width * bl.x, -btnUV.height * bl.y);
				uvs[tvi+3] = btnTL + new Vector2( btnUV.width * br.x, -btnUV.height * br.y);

				// Every quad gets the same second UV set, covering 0..0.5 on both axes.
				uvs2[tvi+0] = new Vector2( 0.0f, 0.5f);
				uvs2[tvi+1] = new Vector2( 0.5f, 0.5f);
				uvs2[tvi+2] = new Vector2( 0.0f, 0.0f);
				uvs2[tvi+3] = new Vector2( 0.5f, 0.0f);

				// Two triangles per quad share the tr-bl diagonal.
				tris[tli+0] = tvi;   // tl
				tris[tli+1] = tvi+1; // tr
				tris[tli+2] = tvi+2; // bl
				tris[tli+3] = tvi+2; // bl
				tris[tli+4] = tvi+1; // tr
				tris[tli+5] = tvi+3; // br

				// All four corners get one shared offset, so the quad moves without changing
				// shape. The offset spans ±2·width in x, ±0.66·height in y and 0 in z.
				Vector3 randomOffset = new Vector3( Random.Range(-1.0f*(width*2.0f), 1.0f*(width*2.0f)), Random.Range(-0.66f*height, 0.66f*height), 0.0f );
				explosionUnits[ti].targetTopLeftPos = explosionUnits[ti].startTopLeftPos + randomOffset;
				explosionUnits[ti].targetTopRightPos = explosionUnits[ti].startTopRightPos + randomOffset;
				explosionUnits[ti].targetBotLeftPos = explosionUnits[ti].startBotLeftPos + randomOffset;
				explosionUnits[ti].targetBotRightPos = explosionUnits[ti].startBotRightPos + randomOffset;
				explosionUnits[ti].targetPercentTravelTime = 1.0f;

				ti++;
			}
		}

		explosionMesh.vertices = verts;
		explosionMesh.triangles = tris;
		explosionMesh.uv = uvs;
		explosionMesh.uv2 = uvs2;

		explosionMesh.RecalculateNormals();

		explosionGO.layer = layer;
		explosionGO.transform.position = position;
		myRenderer.enabled = true;
		myRenderer.material = renderMaterial;
		myRenderer.material.mainTexture = theSprite.texture;
		myRenderer.material.SetTexture("_MaskTex", theSpriteHighlight.texture );
		myRenderer.material.SetColor("_Color", particleColor);
		myRenderer.material.SetFloat("_FinalAlpha", 1.0f );
		myRenderer.material.SetFloat("_ColorWeight", 1.0f );
		myRenderer.material.SetFloat("_ShineWeight", shineContribution );
	}

	public void DoUpdate(float deltaTime)
	{
		if(!isActive || explosionMesh == null || explosionGO == null )
		{
			return;
		}

		// timeSinceStart is reset only by Setup. percentActive is not clamped, so on the last
		// frame it can pass 1.
		timeSinceStart += deltaTime;
		float percentActive = timeSinceStart / lifeTime;
		float explodeStep = GardavioEasing.EaseOut( percentActive, MeEasingType.Quadratic);
		explosionGO.renderer.material.SetFloat("_ColorWeight", 1.0f );

		if( percentActive > lifeTimePercentToBeginFading )
		{
			// Alpha maps 1 down to 0 over the fading span. With lifeTime 1 and a fade start of
			// 0.85, percentActive 0.925 gives 1 − 0.075 / 0.15 = 0.5 before easing.
			float alphaBlend = 1.0f - (percentActive - lifeTimePercentToBeginFading) / ( 1.0f - lifeTimePercentToBeginFading);

			alphaBlend = GardavioEasing.EaseIn( alphaBlend, MeEasingType.Quadratic);
			explosionGO.renderer.material.SetFloat("_FinalAlpha", alphaBlend);
		}

		int vi = 0;
		float step = 0.0f;
		for(int i=0; i<numUnitsTotal; i++)
		{
			vi = explosionUnits[i].topLeftIndex;

			step = explodeStep;

			verts[vi+0] = Vector3.Lerp(explosionUnits[i].startTopLeftPos, explosionUnits[i].targetTopLeftPos, step);
			verts[vi+1] = Vector3.Lerp(explosionUnits[i].startTopRightPos, explosionUnits[i].targetTopRightPos, step);
			verts[vi+2] = Vector3.Lerp(explosionUnits[i].startBotLeftPos, explosionUnits[i].targetBotLeftPos, step);
			verts[vi+3] = Vector3.Lerp(explosionUnits[i].startBotRightPos, explosionUnits[i].targetBotRightPos, step);
		}

		// The whole vertex array is pushed back to the mesh each frame.
		explosionMesh.vertices = verts;

		// Once the life time has run out, the quad stays hidden until isActive is set again.
		if( timeSinceStart >= lifeTime )
		{
			isActive = false;
			myRenderer.enabled = false;
		}
	}
}
