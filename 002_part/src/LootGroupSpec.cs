/// <summary>
/// Weighted item entry whose GetId joins id and item, giving "a,b".
/// </summary>
public class LootGroupSpec : DefinitionBase {
    public string item;
    public float weight;
    public LootGroupSpec() {}

    public override string GetId(){
        return string.Join(",", new string[] { id, item });
    }

 
}
