/// <summary>Base of the data classes written to and read from saved games.</summary>
public abstract class Data { }
