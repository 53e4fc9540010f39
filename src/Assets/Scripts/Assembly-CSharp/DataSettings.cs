/// <summary>Settings saved with a game (see <see cref="DataSceneBase.Settings"/>).</summary>
public abstract class DataSettings : Data { }
