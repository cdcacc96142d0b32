/*
 * Models one board stone: its type and level, its obstacle flags, and the set of stones it is
 * grouped with. connectings holds every other member of the stone's group, so linking two stones
 * merges both groups, and ConnectingsCount adds one for the stone itself. Only stones of equal
 * type and level that are neither destroyed nor hard-locked can link. The gum, rubbish, lock and
 * unpass methods set isNotNormal and isUnChange along with their own flag. Their hard variants
 * also cut the stone out of its group.
 */
using System;
using System.Collections.Generic;

[SerializeAll]
public class Stone : IDeserialized, Combinable, IComparable<Stone> {
	
	private StoneType type;
	private StoneLevel level;
	
	/// <summary>
	/// This set is not serialized; Deserialized calls Init to recreate it empty, and also creates a
	/// default combinable if none was restored.
	/// </summary>
	[DoNotSerialize]
	private HashSet<Stone> connectings;
	private Combinable combinable;
	private bool isDestroyed;

	public int RowIndex {
		get; set;
	}
	
	public int ColumnIndex {
		get; set;
	}

	private bool justFall = true;

	public bool JustFall {
		get {
			return justFall;
		}
		set {
			justFall = value;
		}
	}

	private bool isMasked;

	public bool IsMasked {
		get {
			return isMasked;
		}
		set {
			isMasked = value;
		}
	}

	private bool isNotNormal;

	public bool IsNotNormal {
		get {
			return isNotNormal;
		}
		set {
			isNotNormal = value;
		}
	}

	private bool isUnChange;

	public bool IsUnChange {
		get {
			return isUnChange;
		}
		set {
			isUnChange = value;
		}
	}

	private bool isGum;

    public bool IsGum {
		get {
			return isGum;
		}
	}
	
	private bool isLocked;

    public bool IsLocked {
		get {
			return isLocked;
		}
	}
	
	private bool isRubbish;

    public bool IsRubbish {
		get {
			return isRubbish;
		}
	}

    private bool isUnPass;

    public bool IsUnPass {
        get {
            return isUnPass;
        }
    }

    public void createUnPass() {
        isUnPass = true;
        isNotNormal = true;
        isUnChange = false;
    }

    public void destroyUnPass() {
        isUnPass = false;
        isNotNormal = false;
        isUnChange = false;
    }
	
	private bool isHardLocked;
	
	public void CreateGum(bool hard) {
		
		isGum = true;
		isNotNormal = true;
		isUnChange = false;
		isHardLocked = hard;
		
		if(hard)
			Disconnect();
	}
	
	public void DestroyGum() {
		isGum = false;
		isNotNormal = false;
		isHardLocked = false;
		isUnChange = false;
	}
	
	public void CreateRubbish(bool hard) {
		
		isRubbish = true;
		isNotNormal = true;
		isUnChange = true;
		isHardLocked = hard;
		
		if(hard)
			Disconnect();
	}
	
	public void DestroyRubbish() {
		isRubbish = false;
		isNotNormal = false;
		isHardLocked = false;
		isUnChange = false;
	}
	
	public void Lock(bool hard) {
		
		isLocked = true;
		isNotNormal = true;
		isUnChange = true;
		isHardLocked = hard;
		
		if(hard)
			Disconnect();
	}
	
	public void UnLock() {
		isLocked = false;
		isNotNormal = false;
		isHardLocked = false;
		isUnChange = false;
	}
	
	public bool IsDestoryed {
		get {
			return isDestroyed;
		}
	}
	
	/// <summary>
	/// Disconnect runs first so the group no longer lists this stone; the flag then makes
	/// CanConnect refuse any new link.
	/// </summary>
	public void Destroy() {
		
		Disconnect();
		isDestroyed = true;
	}
	
	public bool CanCombine() {
		
		return combinable.CanCombine();
	}
	
	public StoneLevel Level {
		get {
			return level;
		}
	}

	public StoneType Type {
		get {
			return type;
		}
	}
	
	protected Stone() {
		
	}
	
	public Stone(StoneType type, StoneLevel level = StoneLevel.First, Combinable combinable = null){
		
		this.type = type;
		this.level = level;
		this.combinable = combinable;
		Init();
	}
	
	/// <summary>
	/// Orders by type, then by level, using the difference of the enum values; a result of zero
	/// means the two stones can share a group.
	/// </summary>
	public int CompareTo(Stone other) {
		
		if(type != other.type)
			return (int) type - (int) other.type;
		else
			return (int) level - (int) other.level;
	}
	
	private void Init() {
		
		connectings = new HashSet<Stone>();
		if(combinable == null)
			combinable = new DefaultCombinable(type);
		
	}
	
	public void Deserialized () {
		
		Init();
	}
	
	public Stone[] Connectings {
		get {
			Stone[] result = new Stone[connectings.Count];
			connectings.CopyTo(result);
			return result;
		}
	}
	
	public int ConnectingsCount {
		get {
			// The count includes the stone itself, so a lone stone reports 1.
			return connectings.Count + 1;
		}
	}
	
	public void Disconnect() {
		
		// Iterates a copy taken from Connectings while the other stones' sets change. The
		// remaining stones stay linked to each other: removing A from an A-B-C group leaves B and
		// C each with a count of 2.
		foreach(Stone connect in Connectings) {
			connect.connectings.Remove(this);
		}
		
		connectings.Clear();
	}
	
	public bool Connect(Stone other) {

		if(CanConnect(other)) {
			
			Stone.Connect(this, other);
			Stone.Connect(other, this);
			return true;
		} else {
			
			return false;
		}
	}
	
	public bool CanConnect(Stone other) {
		
		return !isHardLocked && !other.isHardLocked && !isDestroyed && !other.isDestroyed && CompareTo(other) == 0 && !IsConnected(other);
	}
	
	/// <summary>
	/// Adds target and target's group to source, then adds them to every stone already linked to
	/// source. The method is called in both directions: if A-B and C-D link through A and C, each
	/// of the four ends up holding the other three.
	/// </summary>
	private static void Connect(Stone source, Stone target) {
		
		if(source == target)
			return;
		
		source.connectings.Add(target);
		foreach(Stone connectTarget in target.connectings) {
			
			if(connectTarget != source)
				source.connectings.Add(connectTarget);
		}
		
		foreach(Stone connectSource in source.Connectings) {
			if(connectSource != target) {
				
				connectSource.connectings.Add(target);
				foreach(Stone connectTarget in target.connectings) {
					
					if(connectSource != connectTarget)
						connectSource.connectings.Add(connectTarget);
				}
			}
		}
	}
	
	public bool IsConnected(Stone node) {
		
		return connectings.Contains(node);
	}

	public override string ToString ()
	{
		return ConnectingsCount.ToString();
	}
}
