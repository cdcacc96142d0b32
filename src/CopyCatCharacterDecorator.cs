
/// <summary>
/// A Character whose id, genre and combat stats are fixed values given at construction instead of
/// being interpolated by level, while name, class and other details-driven properties still come
/// from the supplied details through the base class. It uses the protected parameterless base
/// constructor, so no skill or inventory buff is loaded.
/// </summary>
public class CopyCatCharacterDecorator : Character {
	private Genre genre;

	private int atk;
	private int rec;
	private float critical;
	private int hp;
	private int id;

	public CopyCatCharacterDecorator(CharacterDetails details, Genre genre, int atk, int rec, float critical, int hp, int id)
	{
		this.details = details;
		this.genre = genre;
		this.atk = atk;
		this.rec = rec;
		this.critical = critical;
		this.hp = hp;
		this.id = id;
	}

	public override int Id {
		get { return id; }
	}

	public override Genre Genre {
		set { genre = value; }
		get { return genre; }
	}

	public override int Atk {
		get { return atk; }
	}
	
	public override int Hp {
		get { return hp; }
	}
	
	public override int Rec {
		get { return rec; }
	}
	
	public override float Critical {
		get { return critical; }
	}
}
