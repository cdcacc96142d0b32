/// <summary>
/// Player identity holding an id, a name and a friend flag that defaults to false; all three are
/// set once in the constructor and exposed through read-only getters.
/// </summary>
public class User {
    private int id;
    private string name;
    private bool isFriend;

    public User(int id, string name, bool isFriend = false) {
        this.id = id;
        this.name = name;
        this.isFriend = isFriend;
    }

    public int Id {
        get {
            return id;
        }
    }

    public string Name {
        get {
            return name;
        }
    }

    public bool IsFriend {
        get {
            return isFriend;
        }
    }

}
