// Stand-in for Unity Serializer's UnitySerializer JSON calls: any object graph to a JSON string that keeps the
// runtime types, and back (own format, see ObjectGraph.cs).
namespace Serialization
{
	public static class UnitySerializer
	{
		public static string JSONSerialize(object item)
		{
			System.Text.Json.Nodes.JsonNode node = new GraphWriter().Write(item, typeof(object));
			return node == null ? "null" : node.ToJsonString(GraphWriter.Deep);
		}

		/// <summary>A new object graph; Deserialized() hooks are left to the caller.</summary>
		public static object JSONDeserialize(string json)
		{
			return new GraphReader().Read(GraphReader.Parse(json), typeof(object));
		}

		public static T JSONDeserialize<T>(string json)
		{
			return (T)new GraphReader().Read(GraphReader.Parse(json), typeof(T));
		}
	}
}
