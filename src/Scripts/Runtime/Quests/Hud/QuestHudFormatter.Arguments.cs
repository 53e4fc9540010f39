/*
 * Maps an argument index from 0 to 3 onto the matching field of the ArgumentList; any other index
 * throws.
 */
using System;

public static partial class QuestHudFormatter
{
    private static TaskActionArgument GetArgument(in ArgumentList list, int index)
    {
        switch (index)
        {
            case 0: return list.Arg0;
            case 1: return list.Arg1;
            case 2: return list.Arg2;
            case 3: return list.Arg3;
            default: throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
