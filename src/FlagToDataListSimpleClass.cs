using System;
using System.Collections.Generic;

/// <summary>
/// Default data plus flag couples. CurrentData is a copy of the first couple whose flag is active,
/// else of the default, so edits to it leave the sources alone.
/// </summary>
[Serializable]
public class FlagToDataListSimpleClass<TData, TCouple> where TData : class, ICloneable, new() where TCouple : FlagDataCouple<TData>
{
    public TData defaultData = new TData();
    public List<TCouple> couples = new List<TCouple>();

    public TData CurrentData { get; private set; }

    public void DefaultDataChanged()
    {
        CurrentData = (TData)defaultData.Clone();
    }

    public void RefreshCurrentDataFromFlags(List<Flag> activeFlags)
    {
        foreach (var couple in couples)
        {
            if (activeFlags.Contains(couple.flag))
            {
                CurrentData = (TData)couple.data.Clone();
                return;
            }
        }

        DefaultDataChanged();
    }
}
