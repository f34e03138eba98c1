/*
 * Holds a wood and meat cost; Affordable is true when both given amounts meet it.
 */
using System;
using System.Numerics;

[Serializable]
public struct Price
{
    public int Woods;
    public int Meats;

    public string GetReadableString()
    {
        return $"{Woods}木 {Meats}肉";
    }

    public bool Affordable(int woods, int meats)
    {
        return woods >= Woods && meats >= Meats;
    }
}
