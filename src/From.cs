/// <summary>
/// Holds a name and an id as settable string properties.
/// </summary>
public class From
{
    public string name { get; set; }
    public string id { get; set; }
}
