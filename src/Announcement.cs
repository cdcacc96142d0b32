/*
 * Holds an announcement's title, message and image URL, which are set once in the constructor and
 * exposed only through read-only properties.
 */
using UnityEngine;

public class Announcement
{
	private string title;
	private string message;
	private string imageUrl;

	public Announcement(string title, string message, string imageUrl)
	{
		this.title = title;
		this.message = message;
		this.imageUrl = imageUrl;
	}

	public string Title { get { return this.title; } }
	public string Message { get { return this.message; } }
	public string ImageUrl { get { return this.imageUrl; } }
}
