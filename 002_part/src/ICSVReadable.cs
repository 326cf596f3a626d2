/// <summary>
/// Contract under which each implementer returns its id and its name as strings.
/// </summary>
public interface ICSVReadable
{
    string GetId();

    string GetName();
}
