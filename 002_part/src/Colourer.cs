/*
 * Maps a DISTRICT_COLOUR value to one of six assigned materials and applies that material to each
 * non-null renderer in renderersToColourize.
 */
using UnityEngine;

public class Colourer : MonoBehaviour
{
	public Material greenMaterial;
	public Material blueMaterial;
	public Material brownMaterial;
	public Material yellowMaterial;
	public Material whiteMaterial;
	public Material purpleMaterial;
	
	public Renderer[] renderersToColourize;
	
	public void Colourize(DISTRICT_COLOUR newColour)
	{
		Material matToChange;
		
		switch( newColour )
		{
		case DISTRICT_COLOUR.BLUE:
			matToChange = blueMaterial;
			break;
		case DISTRICT_COLOUR.BROWN:
			matToChange = brownMaterial;
			break;
		case DISTRICT_COLOUR.GREEN:
			matToChange = greenMaterial;
			break;
		case DISTRICT_COLOUR.PURPLE:
			matToChange = purpleMaterial;
			break;
		case DISTRICT_COLOUR.WHITE:
			matToChange = whiteMaterial;
			break;
		case DISTRICT_COLOUR.YELLOW:
			matToChange = yellowMaterial;
			break;
		// Any value outside the six handled cases, such as an integer cast to the enum, logs an
		// error and leaves the renderers unchanged.
		default:
			Debug.LogError("Colourer given invalid colour: " + newColour);
			return;
		}
		
		// An unassigned material slot leaves the renderers as they are rather than clearing them.
		if(matToChange == null)
		{
			return;
		}
		
		foreach(Renderer r in renderersToColourize)
		{
			if(r != null)
			{
				r.material =  matToChange;
			}
		}
	}
}
