using System;

/// <summary>
/// The data that applies while its flag is active.
/// </summary>
[Serializable]
public class FlagDataCouple<T>
{
    public Flag flag;
    public T data;
}
