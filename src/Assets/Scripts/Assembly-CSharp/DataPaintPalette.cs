/*
 * Data component holding a list of paint patterns, starting empty.
 */
using System.Collections.Generic;

public class DataPaintPalette : DataComponent
{
    public List<DataPaintPattern> Patterns = new();
}
