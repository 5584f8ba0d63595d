/// <summary>
/// A local effect choice: display name and Resources path (empty path = no effect).
/// </summary>
public class Effect
{
    public string name;
    public string path;

    public Effect(string name, string path)
    {
        this.name = name;
        this.path = path;
    }
}
