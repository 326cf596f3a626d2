/*
 * Loot group whose parallel weights and itemDropTypes lists are handed to a weighted selection
 * that picks one item type.
 */
using System.Collections.Generic;

public class LootGroup {
	public string id;
	public List<string> itemDropTypes = new List<string>();
	public List<float> weights = new List<float>();
	
	public LootGroup(string id) {
		this.id = id;	
	}
	
    public string GetWeightedGroupItem() {
        return ComplexGuiUtilities.GetWeightedSelection<string>(weights, itemDropTypes);
    }
	
}
