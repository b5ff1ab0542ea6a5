/*
 * Maps a coin type to its name: Hard gives "HardCoin", any other type gives "SoftCoin".
 */
using UnityEngine;

public class Coin
{
    public Coin()
    {
    }

    static public string GetCoinName(CoinType type)
    {
        if (type == CoinType.Hard) return "HardCoin";
        return "SoftCoin";
    }
}
