/*
 * Mirrors this object's world position, Euler rotation and local scale into editable float fields
 * and writes edits back. OnDrawGizmos copies the transform into the fields whenever gizmos are
 * drawn, and OnValidate rebuilds the transform from the fields after each inspector change.
 */
using UnityEngine;

public class SnapNScale : MonoBehaviour
{
	//These numbers correspond to automatic snapping values; which can be select in the script's dropdown menu
	[HideInInspector]
	public float[] unitFloats = new float[] { 0.1f, 0.25f, 0.5f, 1.0f, 2.0f, 5.0f, 10.0f };
	[HideInInspector]
	public float[] rotFloats = new float[] { 5.0f, 15.0f, 30.0f, 45.0f, 90.0f, 180.0f };

	[Header("Position Snap Values")]
	[Incrementor("unitFloats", "X Position", false)]
	public float xPos;
	
	[Incrementor("unitFloats", "Y Position", false)]
	public float yPos;
	
	[Incrementor("unitFloats", "Z Position", false)]
	public float zPos;

	[Header("Rotation Snap Values")]
	[Incrementor("rotFloats", "X Rotation", true)]
	public float xRot;
	
	[Incrementor("rotFloats", "Y Rotation", true)]
	public float yRot;
	
	[Incrementor("rotFloats", "Z Rotation", true)]
	public float zRot;
	
	[Header("Scale Snap Values")]
	[Incrementor("unitFloats", "X Scale", false)]
	public float xScale = 1f;
	
	[Incrementor("unitFloats", "Y Scale", false)]
	public float yScale = 1f;
	
	[Incrementor("unitFloats", "Z Scale", false)]
	public float zScale = 1f;
	
	[Incrementor("unitFloats", "Uniform Scale", false)]
	public float uniformScale = 1f;
	[Header("Uniform Scale Values")]
	public bool scaleWholeObject;

	//Sets the position, rotation, and scale data to the inspector
	void OnDrawGizmos()
	{
		xPos = transform.position.x;
		yPos = transform.position.y;
		zPos = transform.position.z;
		xRot = transform.eulerAngles.x;
		yRot = transform.eulerAngles.y;
		zRot = transform.eulerAngles.z;
		xScale = transform.localScale.x;
		yScale = transform.localScale.y;
		zScale = transform.localScale.z;
		// uniformScale is the mean of the three axes; a scale of (1, 2, 3) gives 2.
		uniformScale = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3f;
	}

	private void OnValidate()
	{
		transform.position = new Vector3 (xPos, yPos, zPos);
		// Euler angles read back from the transform may differ from those typed in, since one
		// rotation has several Euler forms.
		transform.eulerAngles = new Vector3 (xRot, yRot, zRot);

		// With scaleWholeObject on, any inspector edit flattens all axes to uniformScale, so (1,
		// 2, 3) becomes (2, 2, 2) and the per-axis values are dropped.
		if (scaleWholeObject)
		{
			transform.localScale = new Vector3 (uniformScale, uniformScale, uniformScale);
		}
		else
		{
			transform.localScale = new Vector3 (xScale, yScale, zScale);
		}
		
	}
}
