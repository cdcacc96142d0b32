/// <summary>
/// A damage record exposed only through getters. The constructor clamps negative values to 0 and
/// keeps the other fields as passed, defaulting to one hit, no direct damage, no stone type and the
/// first stone level. Implicit conversions let it stand in for an int, yielding the value, and turn
/// an int into Genre.None damage, so -5 becomes 0.
/// </summary>
public struct Damage {
	private int value;
	private bool isCritical;
	private Genre genre;
	private int hit;
	private bool directDamage;
	private StoneType stoneType;
	private StoneLevel stoneLevel;

	public Damage(int value, Genre genre, bool isCritical = false, int hit = 1, bool directDamage = false, StoneType stoneType = StoneType.None, StoneLevel stoneLevel = StoneLevel.First) {
		this.value = value > 0 ? value : 0;
		this.isCritical = isCritical;
		this.genre = genre;
		this.hit = hit;
		this.directDamage = directDamage;
		this.stoneType = stoneType;
		this.stoneLevel = stoneLevel;
	}

	public StoneLevel StoneLevel {
		get {
			return stoneLevel;
		}
	}

	public StoneType StoneType {
		get {
			return stoneType;
		}
	}
	
	public bool DirectDamage {
		get {
			return directDamage;
		}
	}

	public int Hit {
		get {
			return hit;
		}
	}

	public int Value {
		get {
			return this.value;
		}
	}

	public bool IsCritical {
		get {
			return this.isCritical;
		}
	}

	public Genre Genre {
		get {
			return this.genre;
		}
	}

    public static implicit operator int(Damage d) {
		return d.value;
	}

	public static implicit operator Damage(int d) {
		return new Damage (d, Genre.None);
	}
}
