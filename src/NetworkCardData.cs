/*
 * Carries a card's numeric stats and enum types as a value struct so that Netcode for GameObjects
 * can send it in RPCs or network variables. It is built from a CardData and compared field by
 * field.
 */
using Unity.Netcode;
using System;

[Serializable]
public struct NetworkCardData : INetworkSerializable, IEquatable<NetworkCardData>
{
    public int cardId;
    public int cost;
    public int ad;
    public int ap;
    public int dp;
    public int heal;
    public int armor;
    public int magicResist;
    public CardType cardType;
    public TargetType targetType;
    public DamageType damageType;

    /// <summary>
    /// Copies every stat from the CardData. When cardData is null it yields cardId -1 with zero
    /// stats and fixed default enums, so callers get a well-defined value instead of an exception.
    /// </summary>
    public NetworkCardData(CardData cardData)
    {
        if (cardData == null)
        {
            cardId = -1;
            cost = 0;
            ad = 0;
            ap = 0;
            dp = 0;
            heal = 0;
            armor = 0;
            magicResist = 0;
            cardType = CardType.Function;
            targetType = TargetType.None;
            damageType = DamageType.Physical;
        }
        else
        {
            cardId = cardData.cardID;
            cost = cardData.cost;
            ad = cardData.ad;
            ap = cardData.ap;
            dp = cardData.dp;
            heal = cardData.heal;
            armor = cardData.armor;
            magicResist = cardData.magicResist;
            cardType = cardData.cardType;
            targetType = cardData.targetType;
            damageType = cardData.damageType;
        }
    }

    /// <summary>
    /// Netcode uses this one method both to write and to read, so the field order is the wire
    /// format. Reordering, adding or removing a field breaks any peer whose build still uses the
    /// old order.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref cardId);
        serializer.SerializeValue(ref cost);
        serializer.SerializeValue(ref ad);
        serializer.SerializeValue(ref ap);
        serializer.SerializeValue(ref dp);
        serializer.SerializeValue(ref heal);
        serializer.SerializeValue(ref armor);
        serializer.SerializeValue(ref magicResist);
        serializer.SerializeValue(ref cardType);
        serializer.SerializeValue(ref targetType);
        serializer.SerializeValue(ref damageType);
    }

    /// <summary>
    /// Compares all eleven fields, so two cards with the same cardId but different stats are
    /// unequal.
    /// </summary>
    public bool Equals(NetworkCardData other)
    {
        return cardId == other.cardId &&
               cost == other.cost &&
               ad == other.ad &&
               ap == other.ap &&
               dp == other.dp &&
               heal == other.heal &&
               armor == other.armor &&
               magicResist == other.magicResist &&
               cardType == other.cardType &&
               targetType == other.targetType &&
               damageType == other.damageType;
    }

    public override bool Equals(object obj)
    {
        return obj is NetworkCardData other && Equals(other);
    }

    public override int GetHashCode()
    {
        // HashCode.Combine accepts at most eight values, so the first six fields are combined
        // first and that result is folded in with the enums. Armor and magicResist are left out;
        // equal values still hash alike, only collisions become more likely.
        return HashCode.Combine(HashCode.Combine(cardId, cost, ad, ap, dp, heal), cardType, targetType, damageType);
    }

    public static bool operator ==(NetworkCardData left, NetworkCardData right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(NetworkCardData left, NetworkCardData right)
    {
        return !left.Equals(right);
    }
}
