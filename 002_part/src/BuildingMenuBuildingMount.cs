using UnityEngine;

public class BuildingMenuBuildingMount : MonoBehaviour
{
	Vector3 targetBoundingBoxSize;
	
	/// <summary>
	/// Clones the building onto the HUD layer and scales it against this mount's collider
	/// footprint, lying 90 degrees about X.
	/// </summary>
	public void setBuilding(Building buildingInWorld)
	{ 
		GameObject clonedBuilding = Instantiate(buildingInWorld.gameObject) as GameObject;
		ComplexGuiUtilities.SetLayerRecursively(clonedBuilding, LayerMask.NameToLayer("HUD"), true);
		
		Transform buildingTransform = clonedBuilding.transform;
		
		buildingTransform.parent = transform;
		buildingTransform.localPosition = Vector3.zero;
		buildingTransform.localEulerAngles = new Vector3(90f, 0f, 0f);

		// Starting at zero means the bounds always include the origin, not only the renderers.
		Bounds totalBounds = new Bounds(Vector3.zero, Vector3.zero);
		Renderer[] renderers = clonedBuilding.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer r in renderers)
			totalBounds.Encapsulate(r.bounds);

		Vector3 targetSize = collider.bounds.size;
		Vector3 renderSize = totalBounds.size;
		// Each axis factor is target size over render size, or 1 when the target is larger.
		// Example: render X 20 and target X 10 give 0.5, and with Z at 1 the smaller value, 0.5, is
		// used.
		float scaleZ = (targetSize.z > renderSize.z) ? 1f : targetSize.z / renderSize.z;
		float scaleX = (targetSize.x > renderSize.x) ? 1f : targetSize.x / renderSize.x;
		float scaleFactor = (scaleZ > scaleX) ? (scaleX) : (scaleZ);
		
		buildingTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
	}
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, 1.0f);
	}
}
