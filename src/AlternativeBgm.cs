/*
 * Describes a selectable background-music theme whose only persisted member is Id; after
 * deserialization it refills its names from the repository, and it loads a sample clip from a
 * Resources prefab found through Resource.
 */
using UnityEngine;

public class AlternativeBgm : IDeserialized, System.IEquatable<AlternativeBgm>
{
	[DoNotSerialize]
	string resource = null;


	public int Id{ get; set; }

	[DoNotSerialize]
	public string DefaultName{ get; set; }

	[DoNotSerialize]
	public string Name{ get; set; }

	[DoNotSerialize]
	public string Resource 
	{
		// Returns the path set explicitly when there is one, otherwise "Themes/" plus DefaultName,
		// e.g. DefaultName "Forest" gives "Themes/Forest".
		get 
		{ 
			if (!string.IsNullOrEmpty(resource))
			{
				return resource;
			}

			return "Themes/" + DefaultName; 
		} 
		set 
		{ 
			resource = value; 
		} 
	}

	public AudioClip LoadSampleBgm()
	{
		var go = Resources.Load<GameObject>(Resource);

		if (go != null)
		{
			var themeSource = go.GetComponent<ThemeSource>();
			if (themeSource != null)
			{
				// Takes the last clip in the ThemeSource's bgms array; null comes back when the
				// prefab or its ThemeSource is missing.
				return themeSource.bgms[themeSource.bgms.Length - 1];
			}
		}

		return null;
	}

	public override int GetHashCode()
	{
		return Hash.HashObject(Hash.HashObject(17, Id), DefaultName);
	}

	public bool Equals(AlternativeBgm other)
	{
		if (other == null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		// Two instances with the same Id are equal whatever their names.
		return this.Id == other.Id;
	}

	public void Deserialized()
	{
		// Looks up the stored record by the deserialized Id and copies its names, then closes the
		// repository.
		var repository = AlternativeBgmRepositoryFactory.Get();
		var bgm = repository.FindById(Id);

		Name = bgm.Name;
		DefaultName = bgm.DefaultName;

		repository.Close();
	}
}
