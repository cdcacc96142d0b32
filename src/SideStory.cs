/// <summary>
/// Serializable side-story record of id, name and config resource; IsNew is a runtime flag kept out
/// of serialization.
/// </summary>
[SerializeAll]
public class SideStory {
    protected SideStory() {}

    public SideStory(int id, string name, string configResource) {
        Id = id;
        Name = name;
        ConfigResource = configResource;
    }

    public int Id { get; private set; }

    public string Name { get; private set;}

    public string ConfigResource { get; private set; }

    [DoNotSerialize]
    public bool IsNew { get; set; }
}
