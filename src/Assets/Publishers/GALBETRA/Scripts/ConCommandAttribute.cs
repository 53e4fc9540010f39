/// <summary>
/// Attaches a console command's name and help text to the element it marks.
/// </summary>
public class ConCommandAttribute : ConCommandBaseAttribute
{
    public string Name;
    public string Description;

    public ConCommandAttribute(string name, string description)
    {
        Name = name;
        Description = description;
    }
}
