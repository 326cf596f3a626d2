/*
 * Holds collection rows and a grouping of collection type names with float weights, which are
 * passed together to a weighted selection helper.
 */
using System.Collections.Generic;

public class Collections : DefinitionBase {

	public string collectionID;
	public string iconOrder;
	public string characterID;
	public float weight;
	public string iconIdentifier;

	/// <summary>
	/// The key joins id and characterID, so "c1" and "k2" give "c1,k2"; null parts become empty, so
	/// the key is never empty.
	/// </summary>
	public override string GetId() {
		return string.Join(",", new string[] {id, characterID});
	}
}

public class CollectionData {

	public string id;
	public List<string> collectionTypes = new List<string>();
	public List<float> weights = new List<float>();

	public CollectionData(string id) {
		this.id = id;
	}

	public string GetWeightedGroupItem() {
		return ComplexGuiUtilities.GetWeightedSelection(weights, collectionTypes);
	}
}
