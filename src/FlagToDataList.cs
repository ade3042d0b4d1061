using System;
using System.Collections.Generic;

/// <summary>
/// Couples of flag and data; every couple whose flag is active contributes its data.
/// </summary>
[Serializable]
public class FlagToDataList<TData, TCouple> where TCouple : FlagDataCouple<TData>
{
    public List<TCouple> couples = new List<TCouple>();

    public List<TData> GetAllDataDependingOnFlags(List<Flag> activeFlags)
    {
        var result = new List<TData>();
        foreach (var couple in couples)
        {
            if (activeFlags.Contains(couple.flag))
            {
                result.Add(couple.data);
            }
        }

        return result;
    }
}
