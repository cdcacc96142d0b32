/*
 * XML-serializable scene description holding a list of prefab entries under Prefabs.
 */
using System.Xml.Serialization;
using System.Collections;

[XmlRoot("Scene")]
public class SceneConfig {
    [XmlArray("Prefabs"), XmlArrayItem("Prefab")]
    public ArrayList prefabs;
}
