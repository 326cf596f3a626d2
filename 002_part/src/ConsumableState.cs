/*
 * Pairs an entity id with a count in a JsonDictionary record, built empty or from both values.
 */
using LitJson;


public class ConsumableState : JsonDictionary<ConsumableState> {
	
	public string ent_id;
	public int count;
	
	
	public ConsumableState(string id, int count) {
		this.ent_id = id;
		this.count = count;
	}
	
	public ConsumableState() {
	}
}
