/*
 * Holds an id, a name and an item id, which are set once by the constructor and only readable from
 * outside.
 */
using UnityEngine;

public class FixedBatonBox {
	public int Id { get; private set; }
	public int ItemId { get; private set; }
	public string Name { get; private set; }
	public FixedBatonBox(int id, string name, int itemId) {
		this.Id = id;
		this.Name = name;
		this.ItemId = itemId;
	}
}
