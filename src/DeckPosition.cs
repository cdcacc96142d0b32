/*
 * Identifies a deck slot by deck id and instrument, with value equality and a JSON round trip
 * through SimpleJSON that stores the instrument as its integer value.
 */
using UnityEngine;
using SimpleJSON;

[SerializeAll]
public class DeckPosition
{
    private int deckId;
    private MusicalInstrument type;

    protected DeckPosition() { }

    public DeckPosition(int deckId, MusicalInstrument type)
    {
        this.deckId = deckId;
        this.type = type;
    }

    public int DeckId
    {
        get { return deckId; }
    }

    public MusicalInstrument Type
    {
        get { return type; }
    }

    public override int GetHashCode()
    {
        // Mixes the same two fields that Equals compares, so equal positions hash alike.
        return Hash.HashObject(Hash.HashValue(17, deckId), type);
    }

    public override bool Equals(object obj)
    {
        if (obj != null && obj is DeckPosition)
        {
            DeckPosition o = (DeckPosition) obj;
            return o.DeckId == DeckId && o.Type.Equals(Type);
        }
        return false;
    }

    public static DeckPosition FromJson(string json)
    {
        JSONNode node = JSON.Parse(json);
        // Reads the instrument back from the integer that ToJson writes, so the enum's numeric
        // values must stay the same between writing and reading.
        return new DeckPosition(node["deckId"].AsInt,
                                (MusicalInstrument) node["type"].AsInt);
    }

    public string ToJson()
    {
        JSONNode node = JSON.Parse("{}");
        node.Add("deckId", new JSONData(deckId));
        node.Add("type", new JSONData((int) type));
        return node.ToString();
    }
}
