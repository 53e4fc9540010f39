/// <summary>Saved state of the player component in saves of earlier versions: the id the player was saved under.</summary>
public class DataPlayer : DataComponent
{
    /// <summary>
    /// The id the saved player state belongs to.
    /// </summary>
    public string Id;
}
