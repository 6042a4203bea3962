/// <summary>
/// Wraps a WebObject whose public data describes an online game: organizer details, buy-in and the
/// network address and port to connect to. Each property reads or writes one named entry through
/// PubDataGet/PubDataSet, and both constructors set the base ObjectType to "OnlineGame".
/// </summary>
public class OnlineGameWebObject : ElriNex.WebObject
{
    public static readonly string ObjectType = "OnlineGame";


    public OnlineGameWebObject() { base.ObjectType = ObjectType; }

    /// <summary>
    /// ObjectType is assigned after SetState, so "OnlineGame" is the final value whatever state was
    /// copied in.
    /// </summary>
    public OnlineGameWebObject(ElriNex.WebObject obj) { SetState(obj); base.ObjectType = ObjectType; }

    public string OrganizerId
    {
        get { return PubDataGetString("OrganizerId"); }
        set { PubDataSet("OrganizerId", value); }
    }

    public string OrganizerName
    {
        get { return PubDataGetString("OrganizerName"); }
        set { PubDataSet("OrganizerName", value); }
    }

    public string OrganizerCountry
    {
        get { return PubDataGetString("OrganizerCountry"); }
        set { PubDataSet("OrganizerCountry", value); }
    }
    public int BuyIn {
        // Unlike Port, a missing BuyIn entry gets no default; reading .Value on an empty nullable
        // int throws InvalidOperationException.
        get { return PubDataGetInt("BuyIn").Value; }
        set { PubDataSet("BuyIn", value); }
    }

    public string NetAddress
    {
        get { return PubDataGetString("NetAddress"); }
        set { PubDataSet("NetAddress", value); }
    }

    public int Port
    {
        // A missing Port entry reads as 0.
        get { return PubDataGetInt("Port")??0; }
        set { PubDataSet("Port", value); }
    }

    public override string ToString()
    {
        return "[OnlineGameWebObject OrganizerId=" + OrganizerId + " NetAddress=" + NetAddress + " Port=" + Port + "]";
    }
}
