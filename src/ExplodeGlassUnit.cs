using UnityEngine;

/// <summary>
/// One shard of an ExplodeGlass effect: where its four corners start and where they fly to, and
/// where its vertices sit in the effect's mesh.
/// </summary>
public struct ExplodeGlassUnit
{
	public int topLeftIndex;		// first of the shard's four vertices in the mesh
	public int index;

	public Vector3 startTopLeftPos;
	public Vector3 startTopRightPos;
	public Vector3 startBotLeftPos;
	public Vector3 startBotRightPos;

	public Vector3 targetTopLeftPos;
	public Vector3 targetTopRightPos;
	public Vector3 targetBotLeftPos;
	public Vector3 targetBotRightPos;

	public float targetPercentTravelTime;
}
